// Stand-in for the licensing client and the licence server behind it. The server always refuses:
// no entitlement is found, no recovery or activation is granted, and no licence file is accepted.
// What runs on this machine is real: the host id is read from a network adapter, and
// IsServerAvailable sends a real HTTP request through the proxy settings.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using PELRAVEL;
using Pritatro.Common.CustomException;

namespace MSI
{
    [Serializable]
    public class FeatureInfo
    {
        public string featureName;
    }
}

namespace PELRAVEL
{
    [Serializable]
    public class FeatureInfoCount : MSI.FeatureInfo
    {
        public int featureCount;
        public int featureAvailableCount;
    }

    public class ProxyInfo
    {
        public bool proxyRequired;
        public bool authRequired;
        public string proxyServerURL;
        public string proxyPort;
        public string userName;
        public string password;
        public string authType;
    }
}

namespace commonLicensing
{
    public class EntitlementList
    {
        public List<EntitlementResponseItem> entitlementItems;
    }

    public class EntitlementResponseItem
    {
        public string productName;
        public string activationId;
        public string expirationDate;
        public int availableCount;
        public int totalCount;
        public bool isPermanent;
    }

    public class FeatureList
    {
        public List<FeatureItem> features = new List<FeatureItem>();
    }

    public class FeatureItem
    {
        public string featureName;
        public string expirationDate;
        public string vendorString;
        public bool isPermanent;
        public int featureCount;
    }

    /// <summary>
    /// A request to the licence server for one device.
    /// </summary>
    public class SendDeviceRequest
    {
        public string deviceId;
        public List<ActivationInformation> activations;
    }

    public class DeviceCapabilityResponse
    {
        public byte[] binaryResponse;
        public int binaryResponseSize;
        public DeviceInfo deviceInfo;
    }

    public class DeviceInfo
    {
        public string deviceId;
        public string deviceAlias;
        public string deviceType;
    }

    public class ActivationInformation
    {
        public string ID;
        public int Count;
    }

    public static class ReturnCode
    {
        public const CommonErrorCode LICENSE_CLLI_SERVER_NOT_ACCESSIBLE = CommonErrorCode.LICENSE_CLLI_SERVER_NOT_ACCESSIBLE;
        public const CommonErrorCode LICENSE_CLLI_SERVER_URL_FORBIDDEN = CommonErrorCode.LICENSE_CLLI_SERVER_URL_FORBIDDEN;
        public const CommonErrorCode LICENSE_CLLI_DECRYPT_FILE_FAILURE = CommonErrorCode.LICENSE_CLLI_DECRYPT_FILE_FAILURE;
    }

    public static class HostID
    {
        /// <summary>
        /// This machine's host id: the physical address of its first non-loopback network adapter
        /// that has one, in hex; the machine name where none has one.
        /// </summary>
        public static string getNewHostID(string product)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] address = adapter.GetPhysicalAddress().GetAddressBytes();
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && Array.Exists(address, b => b != 0))
                {
                    return BitConverter.ToString(address).Replace("-", string.Empty);
                }
            }

            return Environment.MachineName.ToUpperInvariant();
        }
    }

    public class CommonLicenseInterface : IDisposable
    {
        private readonly ProxyInfo _proxy;
        private readonly string _serverUrl;

        public CommonLicenseInterface(ProxyInfo proxy, string serverUrl)
        {
            _proxy = proxy;
            _serverUrl = serverUrl;
        }

        public static int MaxRetryTime
        {
            get { return 3; }
        }

        /// <summary>
        /// Sends an HTTP request to the server URL through the proxy settings: true when any HTTP
        /// answer comes back, false when there is no URL or no connection.
        /// </summary>
        public bool IsServerAvailable()
        {
            if (string.IsNullOrEmpty(_serverUrl))
            {
                return false;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_serverUrl);
            request.Timeout = 10000;
            request.Proxy = CreateProxy();
            try
            {
                request.GetResponse().Close();
                return true;
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    return false;
                }

                ex.Response.Close();
                return true;
            }
        }

        /// <summary>
        /// The system proxy's address for the server URL (the URL itself where no proxy is used).
        /// </summary>
        public Uri GetSystemProxy()
        {
            return WebRequest.GetSystemWebProxy().GetProxy(new Uri(_serverUrl));
        }

        public EntitlementList GetEntitlementDetails(string entitlementId)
        {
            bool isCloned;
            return GetEntitlementDetails(entitlementId, out isCloned);
        }

        /// <summary>
        /// Refused: the licence server stand-in finds no entitlement.
        /// </summary>
        public EntitlementList GetEntitlementDetails(string entitlementId, out bool isCloned)
        {
            isCloned = false;
            throw new CommonException(CommonErrorCode.LM_ENTITLEMENT_NOT_FOUND);
        }

        public SendDeviceRequest CreateRecoverRequest(string deviceId)
        {
            return new SendDeviceRequest { deviceId = deviceId, activations = new List<ActivationInformation>() };
        }

        public SendDeviceRequest CreateActivationRequest(string deviceId, List<ActivationInformation> activations)
        {
            return new SendDeviceRequest { deviceId = deviceId, activations = activations };
        }

        /// <summary>
        /// Refused: the licence server stand-in grants no licence.
        /// </summary>
        public byte[] SendRequestToServer(SendDeviceRequest request)
        {
            throw new CommonException(CommonErrorCode.Cll_No_License_Available);
        }

        /// <summary>
        /// Accepts no licence: no response can be verified, so none is read.
        /// </summary>
        public FeatureList QueryFeaturesFromResponse(byte[] response, string deviceId, string reserved1, string reserved2)
        {
            throw new CommonException(CommonErrorCode.LICENSE_CLLI_DECRYPT_FILE_FAILURE);
        }

        /// <summary>
        /// Reads no id from a file it cannot verify: the caller then takes it from the file name.
        /// </summary>
        public string GetDeviceIDFromFile(string path, bool verify)
        {
            return string.Empty;
        }

        /// <summary>
        /// No proxy without proxy info; the system proxy where no proxy server is named.
        /// </summary>
        private IWebProxy CreateProxy()
        {
            if (_proxy == null || !_proxy.proxyRequired)
            {
                return null;
            }

            IWebProxy proxy = string.IsNullOrEmpty(_proxy.proxyServerURL) ? WebRequest.GetSystemWebProxy()
                : string.IsNullOrEmpty(_proxy.proxyPort) ? new WebProxy(_proxy.proxyServerURL)
                : new WebProxy(_proxy.proxyServerURL, int.Parse(_proxy.proxyPort));
            if (_proxy.authRequired)
            {
                proxy.Credentials = new NetworkCredential(_proxy.userName, _proxy.password);
            }

            return proxy;
        }

        public void Dispose()
        {
            // The client holds nothing that needs releasing: each request closes its own response.
        }
    }
}
