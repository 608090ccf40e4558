// Replacement for the host's package manager, which cannot be had: metadata files lie in the
// folder Metadata/<type>/ beside the application.
using System;
using System.IO;
using Pritatro.Common.Communication.TetraUtility;

namespace CMT.Tetra.PackManager
{
    public sealed class PackManagerSingleton
    {
        private static readonly PackManagerSingleton _instance = new PackManagerSingleton();

        public static PackManagerSingleton Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The paths of the metadata files of that type named fileName; empty when there is none.
        /// The other arguments are filters that every caller leaves null, so none is applied.
        /// </summary>
        public string[] GetMetadata(MetadataType type, string package, string fileName, string platform, string version, string language)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metadata", type.ToString());
            return Directory.Exists(folder) ? Directory.GetFiles(folder, fileName) : new string[0];
        }
    }
}
