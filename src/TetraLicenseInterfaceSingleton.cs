using System.Collections.Generic;
using commonLicensing;
using Pritatro.Common.Communication.TetraUtility;

namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Singleton class of TETRA licensing functions
    /// </summary>
    public static class TetraLicenseInterfaceSingleton
    {
        /// <summary>
        /// One lock guards both lazy creation and reset, so a reset cannot interleave with the
        /// building of a new client.
        /// </summary>
        private static object lockObj = new object();

        private static CommonLicenseInterface instance = null;

        /// <summary>
        /// These are the entitlements cached for the current client. ResetCLLInstance clears them
        /// together with the client.
        /// </summary>
        public static List<EntitlementResponseItem> CacheAvailableEntitlement { get; set; }

        /// <summary>
        /// Gets the single instance of CommonLicensing interface
        /// </summary>
        public static CommonLicenseInterface SingleInstance
        {
            get
            {
                // Creating the client inside the lock makes concurrent first callers share one
                // client, built from the options as they stood at that moment.
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = CreateCommonLicenseInterface();
                    }

                    return instance;
                }
            }
        }
        /// <summary>
        /// set new CLL instance instead of an old one. Make the new instance take effect
        /// </summary>
        public static void ResetCLLInstance()
        {
            lock (lockObj)
            {
                // The cache is cleared only when a client existed. The next SingleInstance read
                // builds a client from the current options, so changed proxy or server settings
                // take effect only after this call.
                if (instance != null)
                {
                    instance = null;

                    CacheAvailableEntitlement = null;
                }
            }
        }
        /// <summary>
        /// Initialize CLL interface
        /// </summary>
        private static CommonLicenseInterface CreateCommonLicenseInterface()
        {
            NetworkSettings originalProxyObj = GetProxySettings();

            if (originalProxyObj.IsUseProxy)
            {
                // Proxy info is passed only when the proxy option is on. Otherwise the client gets
                // null proxy info.
                return new CommonLicenseInterface(TetraLicenseUtil.ComposeProxyInfo(originalProxyObj), originalProxyObj.LicenseServerAddr);
            }

            return new CommonLicenseInterface(null, originalProxyObj.LicenseServerAddr);
        }
        /// <summary>
        /// Is use proxy server to connect to the server
        /// </summary>
        private static bool IsUseProxyServer
        {
            get
            {
                string tempStr = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_USE_PROXY");
                // An unset option defaults to using the proxy. Only the exact string "True"
                // enables it, because the comparison is case-sensitive.
                if (string.IsNullOrEmpty(tempStr))
                {
                    tempStr = true.ToString();
                }

                return tempStr == true.ToString();
            }
        }

        /// <summary>
        /// Gets the proxy type used to connect to the server
        /// </summary>
        private static ProxyType ProxyType
        {
            get
            {
                string tempStr = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_PROXY_TYPE");
                int proxyTypeValue;
                if (string.IsNullOrEmpty(tempStr))
                {
                    proxyTypeValue = (int)ProxyType.SystemProxy;
                }

                // An empty or non-numeric value falls back to SystemProxy. Any integer is cast to
                // ProxyType without a range check.
                if (!int.TryParse(tempStr, out proxyTypeValue))
                {
                    proxyTypeValue = (int)ProxyType.SystemProxy;
                }

                return (ProxyType)proxyTypeValue;
            }
        }

        /// <summary>
        /// Get proxy settings info from options.db, which will be invoked when create CLL object instance.
        /// </summary>
        /// <returns>Proxy setting information</returns>
        private static NetworkSettings GetProxySettings()
        {
            // Each call reads every value fresh from the options database.
            return new NetworkSettings()
            {
                IsUseProxy = IsUseProxyServer,
                ProxyAdress = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_PROXY_ADDRESS"),
                ProxyPort = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_PROXY_PORT"),
                ProxyUserName = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_PROXY_USERNAME"),
                ProxyPassword = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_PROXY_PASSWORD"),
                ProxyType = ProxyType,
                LicenseServerAddr = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_SERVER_URL")
            };
        }
    }
}
