using System;
using System.IO;
using System.Reflection;
using CMT.Base;
using CMT.DL.Interface;
using commonLicensing;
using Pritatro.Common.CustomException;
using Pritatro.Common.LogUtility;

namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Tetra license interface helper
    /// </summary>
    public static class TetraLicenseUtil
    {
        /// <summary>
        /// Computed on the first GetLicenseFolder call. Empty means it has not been computed yet.
        /// </summary>
        private static string _licenseRootFolderPath = string.Empty;

        /// <summary>
        /// Compose proxy settings
        /// </summary>
        /// <returns>Proxy settings</returns>
        public static PELRAVEL.ProxyInfo ComposeProxyInfo(NetworkSettings proxyObject)
        {
            // Every field is filled from the settings; only the server URL depends on the type.
            // The proxy server URL is set only for SelfDefinedProxy and is empty otherwise.
            // Authentication is requested exactly when a user name is given.
            return new PELRAVEL.ProxyInfo()
            {
                proxyRequired = true,
                proxyServerURL = proxyObject.ProxyType == ProxyType.SelfDefinedProxy ? proxyObject.ProxyAdress : string.Empty,
                proxyPort = proxyObject.ProxyPort,
                userName = proxyObject.ProxyUserName,
                password = proxyObject.ProxyPassword,
                authRequired = !string.IsNullOrEmpty(proxyObject.ProxyUserName),
                authType = "Basic"
            };
        }

        /// <summary>
        /// Is proxy work
        /// </summary>
        /// <param name="proxyObject">Proxy setting information</param>
        /// <returns>If successful</returns>
        public static bool IsProxyWork(NetworkSettings proxyObject)
        {
            bool result = false;
            try
            {
                // A throwaway client is built from the given settings rather than the shared one,
                // so the test uses these settings and not the stored options. It is disposed after
                // the check.
                using (CommonLicenseInterface clLicenseInterface = new CommonLicenseInterface(
                    proxyObject.IsUseProxy ? ComposeProxyInfo(proxyObject) : null, proxyObject.LicenseServerAddr))
                {
                    return clLicenseInterface.IsServerAvailable();
                }
            }
            catch (CommonException ex)
            {
                // These two codes give false without logging. Other CommonException codes also end
                // in false, unlogged. Any other exception is logged and gives false.
                if (ex.ErrorCode == ReturnCode.LICENSE_CLLI_SERVER_NOT_ACCESSIBLE ||
                    ex.ErrorCode == ReturnCode.LICENSE_CLLI_SERVER_URL_FORBIDDEN)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("Exp_Logger").Error(ex, "Test Proxy failed!");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Get system proxy settings
        /// </summary>
        /// <returns>System proxy settings</returns>
        public static Uri GetSystemProxy()
        {
            // Uses the shared client, which is created from the stored options on first use.
            return TetraLicenseInterfaceSingleton.SingleInstance.GetSystemProxy();
        }

        /// <summary>
        /// Does the radio have pending features
        /// </summary>
        /// <param name="radioTei">Radio TEI</param>
        /// <returns>State of whether the radio has pending features</returns>
        public static bool IsRadioHavePendingFeatures(string radioTei)
        {
            // Non-Admin roles always see no pending features, even when the file exists.
            if (!TetraCPSRolesManagerSingleton.IsInRole("Admin"))
            {
                return false;
            }

            return File.Exists(GetPendingFeatureLicenseFile(radioTei));
        }
        /// <summary>
        /// Reset the status of pending features
        /// </summary>
        /// <param name="radioTei">Radio TEI</param>
        public static void ResetPendingFeatureStatus(string radioTei)
        {
            // If no cache exists, the pending file becomes the cache. Otherwise it replaces the
            // cache only when it has more features. The pending file is then deleted either way.
            // Failures are logged and swallowed, and a failure before the delete leaves the
            // pending file in place.
            string importedCpsLicenseFile = GetPendingFeatureLicenseFile(radioTei);
            string licenseCacheFile = GetCachedLicenseFile(radioTei);
            try
            {
                if (File.Exists(importedCpsLicenseFile))
                {
                    if (!File.Exists(licenseCacheFile))
                    {
                        File.Copy(importedCpsLicenseFile, licenseCacheFile, true);
                    }
                    else
                    {
                        // A read-only destination would make the overwriting File.Copy throw
                        // UnauthorizedAccessException.
                        File.SetAttributes(licenseCacheFile, FileAttributes.Normal);

                        // If there are newer features, then update the license cache file.
                        if (IsPendingLicenseNewer(importedCpsLicenseFile, licenseCacheFile, radioTei))
                        {
                            // Clears a read-only flag on the pending file, which would otherwise
                            // make the later File.Delete throw.
                            File.SetAttributes(importedCpsLicenseFile, FileAttributes.Normal);
                            File.Copy(importedCpsLicenseFile, licenseCacheFile, true);
                        }
                    }

                    File.Delete(importedCpsLicenseFile);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("Exp_Logger").Error(ex, "Reset Pending Feature failed!");
            }
        }
        /// <summary>
        /// Get pending feature license file path
        /// </summary>
        /// <returns>Pending file path</returns>
        public static string GetPendingFeatureLicenseFile(string deviceID)
        {
            return TetraLicenseAdapter.CombineRadioFeatureLinceseFilePath(LicenseFileType.PendingFeatures, deviceID);
        }

        /// <summary>
        /// Get cached license file path
        /// </summary>
        /// <param name="radioTei">Radio TEI</param>
        /// <returns>Cached file file</returns>
        public static string GetCachedLicenseFile(string radioTei)
        {
            return TetraLicenseAdapter.CombineRadioFeatureLinceseFilePath(LicenseFileType.LicenseCache, radioTei);
        }

        /// <summary>
        /// Are the two files equal byte by byte
        /// </summary>
        /// <param name="file1">The first file path</param>
        /// <param name="file2">The second file path</param>
        /// <returns>State of whether the two files are equal</returns>
        private static bool IsFileEqual(string file1, string file2)
        {
            // Identical path strings count as equal without reading the files. A missing file is
            // never equal to anything.
            if (file1 == file2)
            {
                return true;
            }

            if (!File.Exists(file1) || !File.Exists(file2))
            {
                return false;
            }

            int file1byte = 0;
            int file2byte = 0;

            using (FileStream fs1 = new FileStream(file1, FileMode.Open))
            {
                using (FileStream fs2 = new FileStream(file2, FileMode.Open))
                {
                    // Files of different length are unequal, and no bytes are read.
                    if (fs1.Length != fs2.Length)
                    {
                        fs1.Close();
                        fs2.Close();
                        return false;
                    }

                    // Equal lengths mean both streams return -1 on the same pass, which ends the
                    // loop.
                    do
                    {
                        file1byte = fs1.ReadByte();
                        file2byte = fs2.ReadByte();
                        if (file1byte != file2byte)
                        {
                            return false;
                        }
                    }
                    while (file1byte != -1);

                    fs1.Close();
                    fs2.Close();

                    return true;
                }
            }
        }

        /// <summary>
        /// Get the license root folder path
        /// </summary>
        /// <param name="licenseFileType">License file type</param>
        /// <returns>Root folder of license related managed folders</returns>
        public static string GetLicenseFolder(LicenseFileType licenseFileType)
        {
            if (string.IsNullOrEmpty(_licenseRootFolderPath))
            {
                // The License folder sits beside the folder holding this assembly. For example, an
                // assembly in C:\App\Bin gives C:\App\License.
                _licenseRootFolderPath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "License");
            }

            // Each LicenseFileType gets its own subfolder, named after the enum value and created
            // on demand.
            string folderPath = Path.Combine(_licenseRootFolderPath, licenseFileType.ToString());
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Get TEI from the fieldName, for example pelravel_87256_cpd
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>Get TEI</returns>
        public static string GetTEIFromFileName(string fileName)
        {
            // "pelravel_87256_cpd" splits into ["pelravel", "87256", "cpd"] and yields "87256". The
            // prefix is matched ignoring case. Fewer than two parts, or any other prefix, gives an
            // empty string.
            string[] fileNames = fileName.Split('_');
            if (fileNames.Length < 2)
            {
                return string.Empty;
            }

            if (!fileNames[0].Equals("pelravel", StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }

            return fileNames[1];
        }

        /// <summary>
        /// Check the pending license is newer or not.
        /// </summary>
        /// <param name="importedCpsLicenseFile">Pending Feature file path</param>
        /// <param name="licenseCacheFile">License Cache file path</param>
        /// <param name="radioTei">Radio TEI</param>
        /// <returns>Pending license is newer or not</returns>
        public static bool IsPendingLicenseNewer(string importedCpsLicenseFile, string licenseCacheFile, string radioTei)
        {
            FeatureList pendingFeatureList = null;
            FeatureList cacheFeatureList = null;

            // Both files are parsed only when the cache file exists. Otherwise both lists stay
            // null and the result is true. A file that fails decryption is deleted and treated as
            // having no features. Other CommonException codes also leave its list null. Other
            // exception types propagate.
            if (File.Exists(licenseCacheFile))
            {
                File.SetAttributes(licenseCacheFile, FileAttributes.Normal);
                try
                {
                    pendingFeatureList = TetraLicenseAdapter.GetFeatureListFromLicenseFile(importedCpsLicenseFile, radioTei);
                }
                catch (CommonException ex)
                {
                    if (ex.ErrorCode == ReturnCode.LICENSE_CLLI_DECRYPT_FILE_FAILURE)
                    {
                        File.Delete(importedCpsLicenseFile);
                    }
                }

                try
                {
                    cacheFeatureList = TetraLicenseAdapter.GetFeatureListFromLicenseFile(licenseCacheFile, radioTei);
                }
                catch (CommonException ex)
                {
                    if (ex.ErrorCode == ReturnCode.LICENSE_CLLI_DECRYPT_FILE_FAILURE)
                    {
                        File.Delete(licenseCacheFile);
                    }
                }
            }

            return IsPendingLicenseNewer(pendingFeatureList, cacheFeatureList);
        }
        
        /// <summary>
        /// Check the pending license is newer or not.
        /// </summary>
        /// <param name="pendingFeatureList">Pending FeatureList</param>
        /// <param name="cacheFeatureList">Cache FeatureList</param>
        /// <returns>Pending license is newer or not</returns>
        public static bool IsPendingLicenseNewer(FeatureList pendingFeatureList, FeatureList cacheFeatureList)
        {
            // The order matters. An empty or missing cache is checked first, so the result is true
            // even when the pending list is also empty.
            if (cacheFeatureList == null || cacheFeatureList.features == null || cacheFeatureList.features.Count == 0)
            {
                return true;
            }

            if (pendingFeatureList == null || pendingFeatureList.features == null || pendingFeatureList.features.Count == 0)
            {
                return false;
            }

            // Newer means strictly more features. For example, 6 pending against 5 cached gives
            // true, while 5 against 5 keeps the cache.
            return pendingFeatureList.features.Count > cacheFeatureList.features.Count;
        }

        public static int SplitFlexeraFeatureIDByName(string featureName)
        {
            // Spaces take precedence, and underscores are used only when there is no space.
            // "Feature 12" and "FEAT_12" both give 12. A last part that is not a number gives 0.
            string[] items = featureName.Split(' ');
            if (items.Length == 1)
            {
                items = featureName.Split('_');
            }

            int id = 0;

            if (!int.TryParse(items[items.Length - 1], out id))
            {
                id = 0;
            }

            return id;
        }

        public static string GetDeviceID(IDLDocument doc)
        {
            string result = string.Empty;
            // A missing node, or a missing or non-string field, gives an empty ID.
            INode root = doc.Root.GetNode("/cp_all_t/cp_root_block/root_data");
            if (root == null)
            {
                return string.Empty;
            }

            IStrField field = root.GetField("tetra_equip_id") as IStrField;
            if (field != null)
            {
                result = field.Value;
            }
            return result;
        }

        /// <summary>
        /// In automatic mode the cache is reset when any loaded entitlement is absent from the
        /// automatic list, or when the last load was not automatic. In manual mode it is reset only
        /// when the last load was automatic, so a switch of mode always clears it.
        /// </summary>
        public static void CheckClearEntilementCache(FlexeraFeatureRepository featureRepository, bool isCurrentAutomaticMode, System.Collections.Generic.List<string> automaticEntitlementList)
        {
            if (isCurrentAutomaticMode)
            {
                if (IsLoadedEntitlementRemoved(featureRepository.LoadedEntitlementList, automaticEntitlementList) || !featureRepository.IsLastAutomaticLoadedEntitlements)
                {
                    featureRepository.ResetLoadedEntitlement();
                }
            }
            else if (featureRepository.IsLastAutomaticLoadedEntitlements)
            {
                featureRepository.ResetLoadedEntitlement();
            }
        }

        private static bool IsLoadedEntitlementRemoved(System.Collections.Generic.List<string> loadedEids, System.Collections.Generic.List<string> automaticEntitlementList)
        {
            // An empty loaded list never counts as removed.
            foreach (var item in loadedEids)
            {
                if (!automaticEntitlementList.Contains(item))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
