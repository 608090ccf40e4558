/*
 * Covers the licence utility helpers that need no licence files: the cached licence client and its
 * reset, proxy settings turned into proxy info, a proxy or server check against a local TCP
 * listener, case-insensitive equality of network settings, parsing ids out of feature and file
 * names, and reading the device id from a codeplug document. The nested Document, Node, Field and
 * StrField types form a minimal document tree that answers only the one node path and the one
 * field name these tests use.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CMT.DL.Interface;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Tetra.FeatureRepository.Tests
{
    public class LicenseUtilTests
    {
        [Fact]
        public void ClientIsBuiltFromTheOptionsUntilReset()
        {
            // The expected proxy URI is the licence server URL read from the options store, so the
            // test follows whatever the options hold.
            string serverUrl = OptionsDatabaseSingleton.Instance.GetValue("OPTIONS_LICENSE_SECTION", "OPT_LICENSE_SERVER_URL");
            commonLicensing.CommonLicenseInterface client = TetraLicenseInterfaceSingleton.SingleInstance;
            // An empty entitlement list is set so the reset below has a cache to clear.
            TetraLicenseInterfaceSingleton.CacheAvailableEntitlement = new System.Collections.Generic.List<commonLicensing.EntitlementResponseItem>();

            Assert.Equal(new Uri(serverUrl), TetraLicenseUtil.GetSystemProxy());
            Assert.Same(client, TetraLicenseInterfaceSingleton.SingleInstance);
            Assert.True(TetraLicenseAdapter.IsFNOServerDown());

            // The reset drops both the client and the entitlement cache; the next read of
            // SingleInstance builds a new client rather than handing back the old one.
            TetraLicenseInterfaceSingleton.ResetCLLInstance();
            Assert.Null(TetraLicenseInterfaceSingleton.CacheAvailableEntitlement);
            Assert.NotSame(client, TetraLicenseInterfaceSingleton.SingleInstance);
        }

        [Fact]
        public void ProxyInfoFollowsTheProxyTypeAndUserName()
        {
            NetworkSettings settings = new NetworkSettings
            {
                ProxyType = ProxyType.SelfDefinedProxy, ProxyAdress = "proxy.local", ProxyPort = "8080", ProxyUserName = "user", ProxyPassword = "secret"
            };

            // The self-defined proxy copies address, port and password and requires auth when a
            // user name is set.
            PELRAVEL.ProxyInfo selfDefined = TetraLicenseUtil.ComposeProxyInfo(settings);
            // The same settings object is changed and passed again, so the two calls differ only
            // in proxy type and user name; the system proxy then gives an empty server URL and no
            // auth.
            settings.ProxyType = ProxyType.SystemProxy;
            settings.ProxyUserName = null;
            PELRAVEL.ProxyInfo system = TetraLicenseUtil.ComposeProxyInfo(settings);

            Assert.True(selfDefined.proxyRequired);
            Assert.Equal("proxy.local", selfDefined.proxyServerURL);
            Assert.Equal("8080", selfDefined.proxyPort);
            Assert.True(selfDefined.authRequired);
            Assert.Equal("secret", selfDefined.password);
            Assert.Equal(string.Empty, system.proxyServerURL);
            Assert.False(system.authRequired);
        }

        [Fact]
        public void ProxyWorksOnlyWhenAServerAnswers()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task server = Task.Run(() =>
            {
                // Two connections are served: one direct request to the listener, and one through
                // it as a proxy for a host under the reserved .invalid domain, which cannot
                // resolve, so only the proxy path can answer.
                for (int i = 0; i < 2; i++)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        // The request is read but not inspected; every request gets the same 404,
                        // showing that any HTTP answer, even an error status, counts as working.
                        stream.Read(new byte[4096], 0, 4096);
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            });

            try
            {
                Assert.True(TetraLicenseUtil.IsProxyWork(new NetworkSettings { LicenseServerAddr = "http://127.0.0.1:" + port + "/" }));
                Assert.True(TetraLicenseUtil.IsProxyWork(new NetworkSettings
                {
                    IsUseProxy = true, ProxyType = ProxyType.SelfDefinedProxy, ProxyAdress = "127.0.0.1", ProxyPort = port.ToString(),
                    LicenseServerAddr = "http://licence-server.invalid/"
                }));
                // Waiting on the server task confirms both connections really reached the
                // listener.
                Assert.True(server.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Stopping in finally frees the port even if an assert failed, and leaves the port
                // closed for the checks below.
                listener.Stop();
            }

            // With the listener stopped, the direct request fails; a non-numeric proxy port also
            // gives false rather than an exception.
            Assert.False(TetraLicenseUtil.IsProxyWork(new NetworkSettings { LicenseServerAddr = "http://127.0.0.1:" + port + "/" }));
            Assert.False(TetraLicenseUtil.IsProxyWork(new NetworkSettings { IsUseProxy = true, ProxyAdress = "127.0.0.1", ProxyPort = "not a port", LicenseServerAddr = "http://127.0.0.1:" + port + "/" }));
        }

        [Fact]
        public void NetworkSettingsEqualityIgnoresCase()
        {
            NetworkSettings a = new NetworkSettings { IsUseProxy = true, ProxyAdress = "Proxy.Local", ProxyPassword = "Secret", LicenseServerAddr = "HTTP://127.0.0.1/" };
            NetworkSettings b = new NetworkSettings { IsUseProxy = true, ProxyAdress = "proxy.local", ProxyPassword = "secret", LicenseServerAddr = "http://127.0.0.1/" };
            // NetworkSettings behaves as a value type here: c is a copy, so changing its proxy
            // type leaves b alone, and a still equals b while differing from c.
            NetworkSettings c = b;
            c.ProxyType = ProxyType.SystemProxy;

            // Address, password and server URL differ only in case, and the settings still compare
            // equal.
            Assert.True(a == b);
            Assert.True(a != c);
            // Equals against null or against another type gives false rather than throwing.
            Assert.False(a.Equals(null));
            Assert.False(a.Equals("Proxy.Local"));
        }

        [Fact]
        public void FeatureIdIsTheLastPartOfTheName()
        {
            // The cases fix the rule: with a space, the text after it is parsed; otherwise the
            // text after the underscore. "Feature 12_7" leaves "12_7", which does not parse, so
            // the result is 0.
            Assert.Equal(12, TetraLicenseUtil.SplitFlexeraFeatureIDByName("Feature 12"));
            Assert.Equal(12, TetraLicenseUtil.SplitFlexeraFeatureIDByName("FEAT_12"));
            Assert.Equal(7, TetraLicenseUtil.SplitFlexeraFeatureIDByName("FEAT_12 7"));
            Assert.Equal(0, TetraLicenseUtil.SplitFlexeraFeatureIDByName("Feature 12_7"));
        }

        [Fact]
        public void TeiComesFromAPelravelFileName()
        {
            // Only names starting with PELRAVEL_ give their middle part; another prefix, or a name
            // with no parts, gives an empty string.
            Assert.Equal("87256", TetraLicenseUtil.GetTEIFromFileName("PELRAVEL_87256_cpd"));
            Assert.Equal(string.Empty, TetraLicenseUtil.GetTEIFromFileName("other_87256_cpd"));
            Assert.Equal(string.Empty, TetraLicenseUtil.GetTEIFromFileName("pelravel"));
        }

        [Fact]
        public void DeviceIdIsReadFromTheCodeplug()
        {
            // The id is read from the tetra_equip_id string field under root_data; a field that is
            // not a string field, or a missing root_data node, gives an empty string.
            Assert.Equal("2040", TetraLicenseUtil.GetDeviceID(new Document(new Node(new StrField("2040")))));
            Assert.Equal(string.Empty, TetraLicenseUtil.GetDeviceID(new Document(new Node(new Field()))));
            Assert.Equal(string.Empty, TetraLicenseUtil.GetDeviceID(new Document(null)));
        }

        [Fact]
        public void RadioLicenceFilesLieInTheirTypeFolder()
        {
            // The folder is cleared first, so the directory check below shows that the call itself
            // creates the type folder.
            TestSupport.ClearLicenseFolder();

            string path = TetraLicenseAdapter.CombineRadioFeatureLinceseFilePath(LicenseFileType.PendingFeatures, "42");

            Assert.Equal(Path.Combine(TestSupport.LicenseRoot, "PendingFeatures", "MSI_42.bin"), path);
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
        }

        private sealed class Document : IDLDocument
        {
            private readonly INode _rootData;

            internal Document(INode rootData)
            {
                _rootData = rootData;
            }

            public INode Root
            {
                // Root wraps the given node as the child of a fresh node, so the device id is only
                // found by going from the root down the root_data path.
                get { return new Node(null) { Child = _rootData }; }
            }
        }

        private sealed class Node : INode
        {
            private readonly IField _equipmentId;

            internal Node(IField equipmentId)
            {
                _equipmentId = equipmentId;
            }

            internal INode Child { get; set; }

            public INode GetNode(string path)
            {
                // Only the exact root_data path resolves; any other path gives null, as does a
                // Document built with null.
                return path == "/cp_all_t/cp_root_block/root_data" ? Child : null;
            }

            public IField GetField(string name)
            {
                return name == "tetra_equip_id" ? _equipmentId : null;
            }
        }

        /// <summary>
        /// Implements IField but not IStrField, to show that a field of another kind is not read as
        /// the device id.
        /// </summary>
        private class Field : IField
        {
        }

        private sealed class StrField : Field, IStrField
        {
            internal StrField(string value)
            {
                Value = value;
            }

            public string Value { get; private set; }
        }
    }
}
