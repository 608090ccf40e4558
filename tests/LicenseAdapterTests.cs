/*
 * Exercises the licence adapter and utility against the shared License folder beside the library:
 * feature and CPS activation refused when no licence is available, import of single licence files
 * and zip packs into the pending folder, promotion of a pending file to the cache, and the mapping
 * of error codes to localized messages. Each test gets its own temporary work folder and starts
 * and ends with the License folder removed, so files written by one test cannot be seen by the
 * next. The helpers build the expected paths in that folder and write plain files or zip packs
 * into the work folder for the import calls to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CMT.Base;
using CMT.ResourceManager;
using commonLicensing;
using ICSharpCode.SharpZipLib.Zip;
using Pritatro.Common.CustomException;
using Xunit;

namespace Tetra.FeatureRepository.Tests
{
    public class LicenseAdapterTests : IDisposable
    {
        /// <summary>
        /// A GUID with no dashes gives each test instance its own input folder, kept apart from
        /// every other instance's.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), "tetra-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; the License
        /// folder goes first so no pending or cached file from an earlier test decides the outcome.
        /// </summary>
        public LicenseAdapterTests()
        {
            TestSupport.ClearLicenseFolder();
            Directory.CreateDirectory(_work);
        }

        /// <summary>
        /// The recursive delete removes the work folder with every file and pack written into it;
        /// the License folder is cleared again so later test classes also start empty.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_work, true);
            TestSupport.ClearLicenseFolder();
        }

        /// <summary>
        /// Expected pending licence for a device: MSI_&lt;id&gt;.bin under PendingFeatures, so id
        /// 1111 gives License/PendingFeatures/MSI_1111.bin. The tests build this path themselves
        /// rather than asking the library, so a change in the naming scheme shows up as a failure.
        /// </summary>
        private string Pending(string deviceId)
        {
            return Path.Combine(TestSupport.LicenseRoot, "PendingFeatures", "MSI_" + deviceId + ".bin");
        }

        /// <summary>
        /// Expected CPS cache file; the folder is not created here, so a test that writes the file
        /// must create the directory first.
        /// </summary>
        private string CpsCache
        {
            get { return Path.Combine(TestSupport.LicenseRoot, "LicenseCache", "CPSLicenseCache.bin"); }
        }

        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(_work, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Each entry holds the ASCII text "licence for " plus its own name, so an imported file's
        /// content shows which entry it came from. Leaving the using block disposes the stream,
        /// which finishes the zip before the path is handed to the import call.
        /// </summary>
        private string WritePack(string name, params string[] entryNames)
        {
            string path = Path.Combine(_work, name);
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                foreach (string entryName in entryNames)
                {
                    zip.PutNextEntry(new ZipEntry(entryName));
                    byte[] content = System.Text.Encoding.ASCII.GetBytes("licence for " + entryName);
                    zip.Write(content, 0, content.Length);
                }
            }

            return path;
        }

        [Fact]
        public void ActivationIsRefusedForEveryFeature()
        {
            string cachePath = Path.Combine(_work, "cache.bin");

            ActivationResult result = TetraLicenseAdapter.ActivateFeatures(
                new List<string> { "0f1e2d3c-4b5a-6978-8a9b-acbdcedf0011" }, new List<int> { 101, 102 }, "1234", cachePath, true);
            ActivationResult cps = TetraLicenseAdapter.ActivateCPS("0f1e2d3c-4b5a-6978-8a9b-acbdcedf0011", TetraLicenseAdapter.GetHostId(), cachePath);

            // Keys are sorted first so the check holds whatever order the table enumerates in.
            Assert.Equal(new[] { 101, 102 }, result.FeatureActivationTable.Keys.OrderBy(k => k));
            Assert.All(result.FeatureActivationTable.Values, Assert.False);
            // Each refused feature carries a CommonException with Cll_No_License_Available, not
            // just a false status.
            Assert.All(new[] { 101, 102 }, id => Assert.Equal(CommonErrorCode.Cll_No_License_Available,
                Assert.IsType<CommonException>(result.FeatureActivationExceptionTable[id]).ErrorCode));
            Assert.False(cps.GetFeatureActivatStatus(TetraLicenseAdapter.CPSAppFeatureId));
            Assert.IsType<CommonException>(cps.FeatureActivationExceptionTable[TetraLicenseAdapter.CPSAppFeatureId]);
            // 999 was never requested; asking its status still answers false rather than throwing.
            Assert.False(cps.GetFeatureActivatStatus(999));
            // A refused activation writes no cache file at the given path.
            Assert.False(File.Exists(cachePath));
        }

        [Fact]
        public void ActivationNeedsFeaturesAndADevice()
        {
            List<string> entitlements = new List<string> { "0f1e2d3c-4b5a-6978-8a9b-acbdcedf0011" };

            // An empty feature list or an empty device id is rejected with a thrown
            // InputParameterIsInvalid rather than with entries in a result table.
            Assert.Equal(CommonErrorCode.InputParameterIsInvalid, Assert.Throws<CommonException>(
                () => TetraLicenseAdapter.ActivateFeatures(entitlements, new List<int>(), "1234", null, true)).ErrorCode);
            Assert.Equal(CommonErrorCode.InputParameterIsInvalid, Assert.Throws<CommonException>(
                () => TetraLicenseAdapter.ActivateFeatures(entitlements, new List<int> { 101 }, string.Empty, null, true)).ErrorCode);
        }

        [Fact]
        public void CpsIsNotActivatedAndNoLicenceFileIsAccepted()
        {
            Assert.False(TetraLicenseAdapter.IsCPSActivated());
            // With no licence the status call throws a CCustomException whose message is the
            // localized text of that resource key, so the check follows the loaded language
            // resources.
            CCustomException status = Assert.Throws<CCustomException>(() => TetraLicenseAdapter.GetCPSLicenseStatus());
            Assert.Equal(TestSupport.Text("__Functional_SellingFeature_ActiveCPSForm_FailedToGetLicenseStatus"), status.Message);

            // A licence file that cannot be verified is kept but not accepted.
            Directory.CreateDirectory(Path.GetDirectoryName(CpsCache));
            File.WriteAllText(CpsCache, "not a licence");
            // A pending file named after this machine's host id is also present and still does not
            // make CPS count as activated.
            File.WriteAllText(Pending(TetraLicenseAdapter.GetHostId()), "not a licence either");
            Assert.False(TetraLicenseAdapter.IsCPSActivated());
            Assert.True(File.Exists(CpsCache));

            // An empty one is broken, and is deleted.
            File.WriteAllText(CpsCache, string.Empty);
            Assert.False(TetraLicenseAdapter.IsCPSActivated());
            Assert.False(File.Exists(CpsCache));
        }

        [Fact]
        public void PackGivesOnePendingFilePerDevice()
        {
            // Only entries named MSI_<id>.bin become pending files; readme.txt is skipped without
            // producing an error, so the error dictionary stays empty.
            string pack = WritePack("radios.licx", "MSI_1111.bin", "MSI_2222.bin", "readme.txt");

            Dictionary<string, Exception> errors = TetraLicenseAdapter.ImportSellingFeatureLicenseFiles(pack);

            Assert.Empty(errors);
            Assert.Equal("licence for MSI_1111.bin", File.ReadAllText(Pending("1111")));
            Assert.Equal("licence for MSI_2222.bin", File.ReadAllText(Pending("2222")));
            // A pack with no licence entries gives null rather than an empty dictionary, so
            // callers can tell "nothing imported" from "imported without errors".
            Assert.Null(TetraLicenseAdapter.ImportSellingFeatureLicenseFiles(WritePack("empty.licx", "readme.txt")));
        }

        [Fact]
        public void FileWithoutDeviceIdGivesAnError()
        {
            string good = WriteFile("MSI_3333.bin", "licence");
            string nameless = WriteFile("licence.bin", "licence");
            string empty = WriteFile("MSI_4444.bin", string.Empty);

            // Files are imported one by one: the good one reaches the pending folder while errors
            // collects one entry per failing path.
            Dictionary<string, Exception> errors = TetraLicenseAdapter.ImportSellingFeatureLicenseFiles(new List<string> { good, nameless, empty });

            // Error keys are the full input paths, in input order. A name with no MSI_ device id
            // gives CPSApp_IncorrectLicenseFile, and an empty file also fails and leaves no
            // pending file.
            Assert.Equal(new[] { nameless, empty }, errors.Keys);
            Assert.Equal(CommonErrorCode.CPSApp_IncorrectLicenseFile, Assert.IsType<CommonException>(errors[nameless]).ErrorCode);
            Assert.True(File.Exists(Pending("3333")));
            Assert.False(File.Exists(Pending("4444")));
        }

        [Fact]
        public void CpsLicenceFileIsRefusedAndPackGoesToPending()
        {
            string bin = WriteFile("MSI_" + TetraLicenseAdapter.GetHostId() + ".bin", "licence");

            // A bare .bin named for this host's id is rejected with an exception and does not
            // become the CPS cache.
            Assert.Throws<CommonException>(() => TetraLicenseAdapter.ImportCPSLicenseFiles(bin));
            Assert.False(File.Exists(CpsCache));

            // A zip pack passed to the same call is unpacked into the pending folder, as for
            // selling features, and still leaves no CPS cache.
            TetraLicenseAdapter.ImportCPSLicenseFiles(WritePack("cps.licx", "MSI_5555.bin"));
            Assert.True(File.Exists(Pending("5555")));
            Assert.False(File.Exists(CpsCache));
        }

        [Fact]
        public void PendingFeaturesNeedAdminAndBecomeTheCache()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Pending("6666")));
            File.WriteAllText(Pending("6666"), "pending");

            // Pending features are reported only while the Admin role is present; the role is
            // removed in finally because the role set is static and shared with later tests.
            Assert.False(TetraLicenseUtil.IsRadioHavePendingFeatures("6666"));
            TetraCPSRolesManagerSingleton.Roles.Add("Admin");
            try
            {
                Assert.True(TetraLicenseUtil.IsRadioHavePendingFeatures("6666"));
            }
            finally
            {
                TetraCPSRolesManagerSingleton.Roles.Remove("Admin");
            }

            // Resetting moves the file: it leaves PendingFeatures and its content shows up at the
            // cached licence path for the same device.
            TetraLicenseUtil.ResetPendingFeatureStatus("6666");
            Assert.False(File.Exists(Pending("6666")));
            Assert.Equal("pending", File.ReadAllText(TetraLicenseUtil.GetCachedLicenseFile("6666")));
        }

        [Fact]
        public void PendingLicenceIsNewerOnlyWithMoreFeatures()
        {
            FeatureList none = new FeatureList();
            FeatureList one = new FeatureList { features = { new FeatureItem() } };
            FeatureList two = new FeatureList { features = { new FeatureItem(), new FeatureItem() } };

            // These cases pin the comparison: a pending list against a null cache, or two empty
            // lists, counts as newer; a null pending list, or two equal non-empty lists, does not;
            // two features over one does.
            Assert.True(TetraLicenseUtil.IsPendingLicenseNewer(none, null));
            Assert.True(TetraLicenseUtil.IsPendingLicenseNewer(none, none));
            Assert.False(TetraLicenseUtil.IsPendingLicenseNewer(null, one));
            Assert.False(TetraLicenseUtil.IsPendingLicenseNewer(one, one));
            Assert.True(TetraLicenseUtil.IsPendingLicenseNewer(two, one));
        }

        [Fact]
        public void ErrorCodesHaveTheirMessages()
        {
            Dictionary<CommonErrorCode, string> expected = new Dictionary<CommonErrorCode, string>
            {
                { CommonErrorCode.Cll_No_License_Available, "ERR_OUT_OF_LICENSE" },
                { CommonErrorCode.FNO_Wrong_Number_Of_License_Files, "ERR_LICENSE_FILE_NOT_EXIST" },
                { CommonErrorCode.CPSApp_LicenseNotExist, "ERR_CPSA_NOT_ACTIVATED" },
                { CommonErrorCode.CPSApp_IncorrectLicenseFile, "ERR_CPSA_NOT_ACTIVATED" },
                { CommonErrorCode.UsageInformationTimeOut, "ERR_SERVER_NOT_AVAILABLE" },
                { CommonErrorCode.CPSApp_License_Expired, "ERR_CPSALICENSE_EXPIRED" },
                { CommonErrorCode.FNO_Server_Internal_Error, "ERR_UNSUCCESSFUL_L2_REQUEST" }
            };

            foreach (KeyValuePair<CommonErrorCode, string> pair in expected)
            {
                // The NotEqual check first makes sure the key resolves to real text, so the
                // equality below cannot pass just because both sides echo the key.
                Assert.NotEqual(pair.Value, TestSupport.Text(pair.Value));
                Assert.Equal(TestSupport.Text(pair.Value), TetraLicenseAdapter.GetErrMsg(pair.Key));
            }

            // A code outside the mapping gives null rather than a general message.
            Assert.Null(TetraLicenseAdapter.GetErrMsg(CommonErrorCode.InputParameterIsInvalid));
        }
    }
}
