// Replacement for the maker's common libraries (error codes, logging, metadata and options
// reading), which cannot be had. Each member does the real work that its callers rely on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Pritatro.Common.CustomException
{
    /// <summary>
    /// Error codes carried by CommonException.
    /// </summary>
    public enum CommonErrorCode
    {
        Cll_No_License_Available,
        FNO_Wrong_Number_Of_License_Files,
        CPSApp_LicenseNotExist,
        CPSApp_IncorrectLicenseFile,
        UsageInformationTimeOut,
        CPSApp_License_Expired,
        FNO_Server_Internal_Error,
        InputParameterIsInvalid,
        FeatureRepository_LicenseFileBroken,
        FeatureRepository_Couldn_t_Connect_To_Server,
        FeatureRepository_Invalid_File,
        LM_ENTITLEMENT_NOT_FOUND,
        LICENSE_CLLI_SERVER_NOT_ACCESSIBLE,
        LICENSE_CLLI_SERVER_URL_FORBIDDEN,
        LICENSE_CLLI_DECRYPT_FILE_FAILURE
    }

    /// <summary>
    /// An exception that names its error code.
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException(CommonErrorCode errorCode)
            : base("Error code: " + errorCode)
        {
            ErrorCode = errorCode;
        }

        public CommonErrorCode ErrorCode { get; private set; }
    }
}

namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// Hands out loggers that write to standard error.
    /// </summary>
    public static class LogManager
    {
        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }
    }

    /// <summary>
    /// Writes one line per entry: time, logger name, level, text and exception.
    /// </summary>
    public class Logger
    {
        private readonly string _name;

        internal Logger(string name)
        {
            _name = name;
        }

        public void Error(Exception exception, string message)
        {
            Write("ERROR", message, exception);
        }

        public void Error(string message)
        {
            Write("ERROR", message, null);
        }

        public void UserOperation(string format, params object[] args)
        {
            Write("USER", string.Format(format, args), null);
        }

        private void Write(string level, string text, Exception exception)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", DateTime.Now, _name, level, text,
                exception == null ? string.Empty : " (" + exception.GetType().FullName + ": " + exception.Message + ")");
        }
    }
}

namespace Pritatro.Common.Communication.TetraUtility
{
    public enum MetadataType
    {
        License
    }

    public static class CryptAndZipUtilty
    {
        /// <summary>
        /// Loads the file as plain XML, the debug branch. Nothing is unmixed or decompressed, so a
        /// file that is not plain XML throws.
        /// </summary>
        public static XmlDocument LoadXmlWhenDebugOrUnmixDecompressXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }
    }

    /// <summary>
    /// Reads the options file (options.ini beside the application): [SECTION] lines, then
    /// KEY=value lines; lines starting with ';' are comments.
    /// </summary>
    public sealed class OptionsDatabaseSingleton
    {
        private static readonly OptionsDatabaseSingleton _instance = new OptionsDatabaseSingleton();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        private OptionsDatabaseSingleton()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "options.ini");
            string section = string.Empty;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith(";") && equals > 0)
                {
                    _values[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public static OptionsDatabaseSingleton Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The value of key in section, or null where it is unset.
        /// </summary>
        public string GetValue(string section, string key)
        {
            string value;
            return _values.TryGetValue(section + "/" + key, out value) ? value : null;
        }
    }
}
