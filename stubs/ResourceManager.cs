// Replacement for the host's language resources, which cannot be had: the strings come from the
// plain file Language/en-US.txt beside the application (KEY=text lines; '#' starts a comment).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace CMT.ResourceManager
{
    public interface IResourceService
    {
        string GetString(string key);
    }

    public static class ResourceServiceSingleton
    {
        private const string Language = "en-US";
        private static readonly Lazy<IResourceService> _languageResource = new Lazy<IResourceService>(
            () => new FileResourceService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", Language + ".txt")));

        public static IResourceService LanguageResource()
        {
            return _languageResource.Value;
        }

        /// <summary>
        /// Sets the current thread's culture and UI culture to the language of the strings file.
        /// </summary>
        public static void ResetCurrentThreadCulture()
        {
            CultureInfo culture = new CultureInfo(Language);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        private sealed class FileResourceService : IResourceService
        {
            private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

            internal FileResourceService(string path)
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int equals = line.IndexOf('=');
                    if (!line.StartsWith("#") && equals > 0)
                    {
                        _strings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }

            /// <summary>
            /// The text for key; an unknown key gives the key itself.
            /// </summary>
            public string GetString(string key)
            {
                string text;
                return _strings.TryGetValue(key, out text) ? text : key;
            }
        }
    }

    /// <summary>
    /// An exception whose message is the language text for its resource key where there is one.
    /// </summary>
    public class CCustomException : Exception
    {
        public CCustomException()
        {
        }

        public CCustomException(string resourceKey, string message)
            : base(ResolveMessage(resourceKey, message))
        {
        }

        private static string ResolveMessage(string resourceKey, string message)
        {
            string text = ResourceServiceSingleton.LanguageResource().GetString(resourceKey);
            return text == resourceKey ? message : text;
        }
    }
}
