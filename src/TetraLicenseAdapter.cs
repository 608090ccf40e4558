/*
 * Activates, checks and imports licenses for the CPS application and for radio selling features,
 * using the license server reached through TetraLicenseInterfaceSingleton and license files kept
 * in local folders. Feature activation first asks the server what the device already holds, then
 * fills in missing features from the given entitlements, one untried activation id per feature per
 * pass. The outcome is recorded in one ActivationResult, which carries the per-feature success
 * table, the error table and the latest license binary. The CPS check tries the depot dongle
 * first, then the pending and cached license files, and only then the server. Static fields hold
 * the dongle result, the last valid CPS license bytes and the last server response for the life of
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

using commonLicensing;
using MSI;

using Pritatro.Common.LogUtility;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.TetraUtility;
using CMT.ResourceManager;
using Tetra.Functional.Constants;
using CMT.Gui;
using CMT.Base;
using System.ComponentModel;
using Tetra.Depot.Security;



// Get license information from local license file.
// Cache license file from server.
namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Stateless apart from its static caches: every public entry point talks to the shared license
    /// interface singleton and the license folders, so callers on different paths see the same
    /// cached CPS and server data.
    /// </summary>
    public static class TetraLicenseAdapter
    {
        /// <summary>
        /// Extension of a license pack, a zip of license files. Import routines send files with it
        /// to the zip overload of ImportSellingFeatureLicenseFiles instead of validating them as
        /// single license files.
        /// </summary>
        public const string LicensePackFileExtension = ".licx";
        /// <summary>
        /// Name of the activated CPS license file inside the LicenseCache folder;
        /// CombineCPSLicenseFilePath and ImportCPSLicenseFiles both build their path from it.
        /// </summary>
        private const string cpsLicenseFileName = "CPSLicenseCache.bin";
        /// <summary>
        /// Bytes of the last CPS license file that passed validation. IsCpsActivatedFormFile and
        /// GetCPSLicenseStatus read them in place of the file whenever they are set, so any code
        /// that replaces the file on disk must reset this to null.
        /// </summary>
        private static byte[] localCPSLicenseCacheByte = null;
        /// <summary>
        /// Last recover response from the server for the local host id. It is stored whether or not
        /// it validates, so after the first server round trip GetCPSActivatedStatus never asks the
        /// server again during this process.
        /// </summary>
        private static byte[] serverCache = null;
        /// <summary>
        /// Feature id that marks the CPS application license; entries in a license response are
        /// matched to it through the number taken from their feature name.
        /// </summary>
        public static int CPSAppFeatureId
        {
            get
            {
                return 300;
            }
        }

        public static string CPSAppFeatureName
        {
            get
            {
                return "CPS License 300";
            }
        }

        /// <summary>
        /// Dongle result, filled the first time IsDepotDongleReady runs and reused afterwards.
        /// </summary>
        private static bool isActivatedByDepotDongle = false;
        /// <summary>
        /// Set once the dongle has been queried, so the checker runs at most once per process no
        /// matter how often the CPS status is asked for.
        /// </summary>
        private static bool isDepotDongleCheckedBefore = false;
        private static DepotDongleChecker checker = new DepotDongleChecker();
        #region Public
        /// <summary>
        /// Host id of this machine under the "TETRA_CPS" key. CPS licenses are requested for it and
        /// validated against it, so a license made for another host fails ValidateResponse here.
        /// </summary>
        public static string GetHostId()
        {
            return commonLicensing.HostID.getNewHostID("TETRA_CPS");
        }

        public static EntitlementList GetEntitlementDetails(string entitlementId)
        {
            return TetraLicenseInterfaceSingleton.SingleInstance.GetEntitlementDetails(entitlementId);
        }

        /// <summary>
        /// Returns an empty FeatureList when the file is missing, so callers can read
        /// features.Count without a null check. When the file exists it is read through
        /// CreateDeviceCapabilityResponseOffline and the features are filtered by radioTei.
        /// </summary>
        public static commonLicensing.FeatureList GetFeatureListFromLicenseFile(string licenseFile, string radioTei)
        {
            if (!File.Exists(licenseFile))
            {
                return new FeatureList();
            }
            return TetraLicenseInterfaceSingleton.SingleInstance.QueryFeaturesFromResponse(GetLicenseBinaryFromFile(licenseFile), radioTei, string.Empty, string.Empty);
        }

        /// <summary>
        /// Maps a CommonErrorCode to a localized message. The two CPSApp license codes share one
        /// message, and any code not listed gets null, so callers must handle null for unmapped
        /// errors.
        /// </summary>
        public static string GetErrMsg(CommonErrorCode errorCode)
        {
            string errMsg = null;

            switch (errorCode)
            {
                case Pritatro.Common.CustomException.CommonErrorCode.Cll_No_License_Available:
                    errMsg = ResourceServiceSingleton.LanguageResource().GetString(TetraLicenseErrCode.ERR_OUT_OF_LICENSE.ToString());
                    break;

                case Pritatro.Common.CustomException.CommonErrorCode.FNO_Wrong_Number_Of_License_Files:
                    errMsg = ResourceServiceSingleton.LanguageResource().GetString(TetraLicenseErrCode.ERR_LICENSE_FILE_NOT_EXIST.ToString());
                    break;

                case Pritatro.Common.CustomException.CommonErrorCode.CPSApp_LicenseNotExist:
                case Pritatro.Common.CustomException.CommonErrorCode.CPSApp_IncorrectLicenseFile:
                    errMsg = ResourceServiceSingleton.LanguageResource().GetString(TetraLicenseErrCode.ERR_CPSA_NOT_ACTIVATED.ToString());
                    break;

                case Pritatro.Common.CustomException.CommonErrorCode.UsageInformationTimeOut:
                    errMsg = ResourceServiceSingleton.LanguageResource().GetString(TetraLicenseErrCode.ERR_SERVER_NOT_AVAILABLE.ToString());
                    break;

                case Pritatro.Common.CustomException.CommonErrorCode.CPSApp_License_Expired:
                    errMsg = ResourceServiceSingleton.LanguageResource().GetString(TetraLicenseErrCode.ERR_CPSALICENSE_EXPIRED.ToString());
                    break;

                case Pritatro.Common.CustomException.CommonErrorCode.FNO_Server_Internal_Error:
                    errMsg = ResourceServiceSingleton.LanguageResource().GetString(TetraLicenseErrCode.ERR_UNSUCCESSFUL_L2_REQUEST.ToString());
                    break;
                default:
                    break;
            }

            return errMsg;
        }

        // DESCRIPTION
        //   feature ID one-off implementation:
        //   caller indicates which feature is granted.
        //   featureId list is parameter input.
        public static ActivationResult ActivateFeatures(List<string> entitlementIdList, List<int> featureList, string deviceId, string licenseCachePath, bool isOnOffFeatures)
        {
            ActivationResult activationResult = null;

            for (int i = 0; i < CommonLicenseInterface.MaxRetryTime; i++)
            {
                activationResult = ActivateFeaturesDoWork(entitlementIdList, featureList, deviceId, isOnOffFeatures);
                //save license file to cache
                if (!String.IsNullOrEmpty(licenseCachePath) && activationResult.LicenseBinary != null)
                {
                    FeatureList allFeatureList = TetraLicenseInterfaceSingleton.SingleInstance.QueryFeaturesFromResponse(activationResult.LicenseBinary,
                            deviceId, string.Empty, String.Empty);
                    if (allFeatureList != null && allFeatureList.features.Count > 0)
                    {
                        if (File.Exists(licenseCachePath))
                        {
                            // Clears attributes such as read-only first, because
                            // File.WriteAllBytes fails on a read-only file.
                            File.SetAttributes(licenseCachePath, FileAttributes.Normal);
                        }

                        File.WriteAllBytes(licenseCachePath, activationResult.LicenseBinary);
                    }
                }

                if (!IsNeedRetryCLLOperation(activationResult))
                {
                    break;
                }

                LogManager.GetLogger("Exp_Logger").UserOperation("ActivateFeatures failed,retry {0}", i);
                Thread.Sleep(10000);
            }

            return activationResult;
        }

        /// <summary>
        /// Decides whether another activation attempt is worthwhile. It returns true only if some
        /// feature's recorded error is a CommonException with UsageInformationTimeOut. Every other
        /// error, or an empty error table, ends the retry loop.
        /// </summary>
        private static bool IsNeedRetryCLLOperation(ActivationResult activationResult)
        {
            if (activationResult.FeatureActivationExceptionTable != null)
            {
                if (activationResult.FeatureActivationExceptionTable.Any(e =>
                {
                    if (e.Value is CommonException && ((CommonException)e.Value).ErrorCode == CommonErrorCode.UsageInformationTimeOut)
                    {
                        return true;
                    }

                    return false;
                }))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Activates count-based radio features in one pass, with no retry. isOnOffFeature defaults
        /// to true in ActivateFeaturesDoWork here. The returned binary is saved to the device's
        /// cached license file only when it is non-empty; otherwise the existing cache is left
        /// untouched.
        /// </summary>
        public static ActivationResult ActivateRadioSellingFeatures(List<string> entitlementIdList, List<int> featureIdList, string deviceId)
        {
            ActivationResult activationResult = ActivateFeaturesDoWork(entitlementIdList, featureIdList, deviceId);
            string licenseCacheFile = TetraLicenseUtil.GetCachedLicenseFile(deviceId);

            if (activationResult.LicenseBinary != null && activationResult.LicenseBinary.Length != 0)
            {
                File.WriteAllBytes(licenseCacheFile, activationResult.LicenseBinary);
            }

            return activationResult;
        }

        /// <summary>
        /// Activates the CPS feature for this machine and caches the license at the standard CPS
        /// cache path. Example: ActivateCurrentCPS("E1") becomes ActivateCPS("E1", GetHostId(),
        /// &lt;LicenseCache&gt;\CPSLicenseCache.bin).
        /// </summary>
        public static ActivationResult ActivateCurrentCPS(string entitlementId)
        {
            string hostId = GetHostId();
            string licenseCachePath = CombineCPSLicenseFilePath();
            return ActivateCPS(entitlementId, hostId, licenseCachePath);
        }


        /// <summary>
        /// Wraps one entitlement id and the single CPS feature id in lists and runs them through
        /// the retrying ActivateFeatures as an on/off feature, so at most one unit is requested per
        /// activation id.
        /// </summary>
        public static ActivationResult ActivateCPS(string entitlementId, string hostId, string licenseCachePath)
        {
            var entitlementIdList = new List<string>();
            entitlementIdList.Add(entitlementId);
            var featureList = new List<int>();
            featureList.Add(CPSAppFeatureId);

            return ActivateFeatures(entitlementIdList, featureList, hostId, licenseCachePath, true);
        }
        #endregion

        #region Private
        /// <summary>
        /// Core activation step, which always returns a result object. Invalid input is the only
        /// case that throws. It seeds every feature as not activated, restores state from the
        /// server, chooses which features still need work, and sends activation requests. Each
        /// feature ends up either true in FeatureActivationTable or with an exception in
        /// FeatureActivationExceptionTable.
        /// </summary>
        private static ActivationResult ActivateFeaturesDoWork(List<string> entitlementIdList, List<int> featureIdList, string deviceId, bool isOnOffFeature = true)
        {
            if (featureIdList == null || featureIdList.Count == 0 || String.IsNullOrEmpty(deviceId))
            {
                throw new CommonException(CommonErrorCode.InputParameterIsInvalid);
            }

            ActivationResult activationResult = new ActivationResult();

            // A duplicate id in featureIdList makes Dictionary.Add throw ArgumentException here,
            // before any server call.
            foreach (var featureId in featureIdList)
            {
                activationResult.FeatureActivationTable.Add(featureId, false);
                activationResult.RequestActivateFeature.Add(featureId, new RequestActivateFeature { IsActivated = false });
            }

            // --1. collect current status
            try
            {
                // Only features the server already holds permanently are marked true at this
                // point. Time-based ones stay false so they can be extended, and
                // SetActivatedStatus marks them true later if they are still valid.
                RestoreFeatureCountFromLicenseServer(deviceId, featureIdList, activationResult);
            }
            catch (CommonException commonException)
            {
                LogManager.GetLogger("Exp_Logger").Error(commonException, String.Format("Restore feature encounter error {0}", deviceId));

                // Gives every feature that is not yet true the same restore exception, so the
                // caller sees why each one failed. Because ActivateFeatures checks this table, a
                // timeout stored here triggers its retry.
                foreach (var featureId in activationResult.FeatureActivationTable)
                {
                    if (!featureId.Value)
                    {
                        activationResult.FeatureActivationExceptionTable[featureId.Key] = commonException;
                    }
                }

                return activationResult;
            }

            // --2. check whether feature needed to be activated
            List<KeyValuePair<int, bool>> needActivateFeatureList = activationResult.FeatureActivationTable.ToList().FindAll(a => false == a.Value);

            if (isOnOffFeature)
            {
                if (needActivateFeatureList.Count == 0)
                {
                    return activationResult;
                }
            }
            else
            {
                // For count-based features, every requested feature goes to the server again, even
                // one already activated, so more units can be added to it.
                needActivateFeatureList = activationResult.FeatureActivationTable.ToList();
            }

            // --3. get available amount for all needed features
            if (entitlementIdList == null || entitlementIdList.Count == 0)
            {
                // With no entitlements to draw from, every feature that is not yet activated is
                // reported as having no license available. SetActivatedStatus still promotes
                // time-based features that the server already reported as valid.
                foreach (int featureId in featureIdList)
                {
                    if (!activationResult.FeatureActivationTable[featureId])
                    {
                        activationResult.FeatureActivationExceptionTable[featureId] = new CommonException(CommonErrorCode.Cll_No_License_Available);
                    }
                }

                SetActivatedStatus(activationResult);
                return activationResult;
            }

            SendActivateRequest(deviceId, needActivateFeatureList, entitlementIdList, activationResult, isOnOffFeature);
            SetActivatedStatus(activationResult);

            return activationResult;
        }

        /// <summary>
        /// Marks a feature true when its request info says it is activated, which includes
        /// unexpired time-based licenses. It never sets an entry back to false, and it ignores
        /// request keys that are not in the activation table.
        /// </summary>
        private static void SetActivatedStatus(ActivationResult activationResult)
        {
            foreach (KeyValuePair<int, RequestActivateFeature> request in activationResult.RequestActivateFeature)
            {
                if (request.Value.IsActivated && activationResult.FeatureActivationTable.ContainsKey(request.Key))
                {
                    activationResult.FeatureActivationTable[request.Key] = true;
                }
            }
        }

        /// <summary>
        /// Fetches the device's current license with a recover request. A fresh request is built on
        /// each pass. A timeout is retried after 500 ms while the attempt index is below
        /// MaxRetryTime, so up to MaxRetryTime + 1 attempts are made. Any other error, or the last
        /// timeout, is rethrown to ActivateFeaturesDoWork.
        /// </summary>
        private static void RestoreFeatureCountFromLicenseServer(string deviceId, List<int> featureIdList, ActivationResult activationResult)
        {
            for (int i = 0; ; ++i)
            {
                SendDeviceRequest recoveryRequest = TetraLicenseInterfaceSingleton.SingleInstance.CreateRecoverRequest(deviceId);
                byte[] response = null;

                try
                {
                    response = TetraLicenseInterfaceSingleton.SingleInstance.SendRequestToServer(recoveryRequest);
                    // The restored license becomes the result's binary, so a caller caching the
                    // result still gets the server's current license even if no new activation
                    // happens.
                    activationResult.LicenseBinary = response;
                }
                catch (CommonException commonException)
                {
                    if (commonException.ErrorCode == CommonErrorCode.UsageInformationTimeOut && i < CommonLicenseInterface.MaxRetryTime)
                    {
                        LogManager.GetLogger("Exp_Logger").UserOperation("{0} RestoreFeatureCountFromLicenseServer failed, error code {1}. retry {2}",
                            deviceId, commonException.ErrorCode, i);

                        Thread.Sleep(500);
                        continue;
                    }

                    throw;
                }

                foreach (int featureId in featureIdList)
                {
                    activationResult.RequestActivateFeature[featureId] = ExtractFeatureInfo(deviceId, featureId, response);

                    // ValidateResponse must come first. It returns false for a null response, and
                    // the && then skips IsFeaturePermanentInResponse, which reads response.Length
                    // without a null check.
                    if (ValidateResponse(response, deviceId, featureId) && IsFeaturePermanentInResponse(response, deviceId, featureId))
                    {
                        activationResult.FeatureActivationTable[featureId] = true;
                    }
                }

                break;
            }
        }

        /// <summary>
        /// Folds every response entry for the feature id into one record. Permanent entries add
        /// their counts to ActivatedCount. Unexpired time-based entries add their counts to
        /// TimeBasedLicense under their expiry date. ExpiryDate becomes the latest expiry seen,
        /// expired entries included. Example: two 5-unit entries both expiring on 31 Dec of one
        /// year give TimeBasedLicense[that day 23:59:59] = 10.
        /// </summary>
        private static RequestActivateFeature ExtractFeatureInfo(string deviceId, int featureId, byte[] response)
        {
            RequestActivateFeature requestActivateFeature;
            requestActivateFeature = new RequestActivateFeature();

            if (response == null || response.Length == 0)
            {
                // A null or empty response yields a record that is not activated, with no name and
                // no counts.
                requestActivateFeature.IsActivated = false;
                return requestActivateFeature;
            }

            FeatureList featureList = TetraLicenseInterfaceSingleton.SingleInstance.QueryFeaturesFromResponse(response, deviceId, string.Empty, string.Empty);

            for (int i = 0; i < featureList.features.Count; i++)
            {
                string featureName = featureList.features[i].featureName;

                if (TetraLicenseUtil.SplitFlexeraFeatureIDByName(featureName) == featureId)
                {
                    requestActivateFeature.FeatureName = featureName;
                    requestActivateFeature.FeatureID = featureId;

                    if (featureList.features[i].isPermanent)
                    {
                        requestActivateFeature.IsActivated = true;
                        requestActivateFeature.IsPermanent = true;
                        requestActivateFeature.ActivatedCount += featureList.features[i].featureCount;
                    }
                    else
                    {
                        DateTime expireDate = ParseExpireDate(featureList.features[i].expirationDate);

                        // Expired entries add no counts and do not set IsActivated, but the check
                        // below still lets them advance ExpiryDate.
                        if (expireDate > DateTime.Now)
                        {
                            if (requestActivateFeature.TimeBasedLicense == null)
                            {
                                requestActivateFeature.TimeBasedLicense = new Dictionary<DateTime, long>();
                            }

                            if (requestActivateFeature.TimeBasedLicense.ContainsKey(expireDate))
                            {
                                requestActivateFeature.TimeBasedLicense[expireDate] += featureList.features[i].featureCount;
                            }
                            else
                            {
                                requestActivateFeature.TimeBasedLicense[expireDate] = (long)featureList.features[i].featureCount;
                            }

                            requestActivateFeature.IsActivated = true;
                        }

                        if (expireDate > requestActivateFeature.ExpiryDate)
                        {
                            requestActivateFeature.ExpiryDate = expireDate;
                        }
                    }
                }
            }

            return requestActivateFeature;
        }

        /// <summary>
        /// Builds the next batch of activation requests, with at most one entitlement item per
        /// feature. Each chosen item's id is added to triedActivationId, so repeated calls move on
        /// to other items and finally return an empty list. Every key in requestActivateFeatureList
        /// that reaches step 2 must have an entry in triedActivationId, or the lookup throws.
        /// </summary>
        private static List<ActivationInformation> CreateActivateInfoList(List<EntitlementResponseItem> allActivateList,
            Dictionary<int, List<string>> triedActivationId, Dictionary<int, RequestActivateFeature> requestActivateFeatureList, bool isOnOffFeature)
        {
            List<ActivationInformation> activationInfomationList = new List<ActivationInformation>();

            foreach (var request in requestActivateFeatureList)
            {
                // step 1 determine whether the request needs to be activated
                if (isOnOffFeature)
                {
                    // An on/off feature that already holds a permanent license needs nothing more.
                    // A time-based one is not skipped, so a later or permanent item can replace
                    // it.
                    if (request.Value.IsActivated && request.Value.IsPermanent)
                    {
                        continue;
                    }
                }

                // step 2 find whether there is unused license count
                List<EntitlementResponseItem> detailsItems = allActivateList.FindAll(a =>
                    {
                        if (IsFeatureIdEqual(request.Key, a.productName))
                        {
                            // Only items that would improve the feature qualify: permanent ones,
                            // or ones expiring later than the feature's current ExpiryDate.
                            // Example: with ExpiryDate on 30 Jun, an item expiring 31 Dec
                            // qualifies and one expiring 1 Mar does not.
                            if (a.isPermanent || (ParseExpireDate(a.expirationDate) > request.Value.ExpiryDate))
                            {
                                return !triedActivationId[request.Key].Contains(a.activationId);
                            }
                        }

                        return false;
                    });

                // step3 create activationInfomation list
                if (detailsItems.Count > 0)
                {
                    // On/off features ask for a single unit. Count-based ones take every unit
                    // still available on the item, so one activation can use up that item.
                    ActivationInformation activationInfomation = new ActivationInformation()
                    {
                        ID = detailsItems[0].activationId,
                        Count = isOnOffFeature ? 1 : detailsItems[0].availableCount
                    };

                    activationInfomationList.Add(activationInfomation);
                    triedActivationId[request.Key].Add(detailsItems[0].activationId);
                }
            }

            return activationInfomationList;
        }

        /// <summary>
        /// Repeats activation passes until CreateActivateInfoList has no untried item left. Each
        /// pass sends one combined request for the current batch, and a non-null response refreshes
        /// the result for every needed feature. When the loop finds nothing more to try, features
        /// still false get Cll_No_License_Available, unless they already carry an earlier error.
        /// </summary>
        private static void SendActivateRequest(string deviceId, List<KeyValuePair<int, bool>> needActivateFeatureList, List<string> entitlementIdList, ActivationResult activationResult, bool isOnOffFeature)
        {
            Dictionary<int, List<string>> tryActivationId = new Dictionary<int, List<string>>();

            foreach (var feature in needActivateFeatureList)
            {
                tryActivationId.Add(feature.Key, new List<string>());
            }

            if (!isOnOffFeature)
            {
                // Count-based activation needs current available counts, so the cached entitlement
                // list is dropped and GetAvailableEntitlementDetails fetches fresh details.
                TetraLicenseInterfaceSingleton.CacheAvailableEntitlement = null;
            }

            // Fetched once before the loop. Later passes do not see counts used up by earlier
            // passes; they only move on to other activation ids.
            List<EntitlementResponseItem> allActivateList = GetAvailableEntitlementDetails(entitlementIdList);

            while (true)
            {
                try
                {
                    // It's possible that several entitle ids have the same feature
                    List<ActivationInformation> activationInfomationList = CreateActivateInfoList(allActivateList, tryActivationId, activationResult.RequestActivateFeature, isOnOffFeature);

                    if (activationInfomationList.Count < 1)
                    {
                        SetExceptionType(activationResult, new CommonException(CommonErrorCode.Cll_No_License_Available));
                        break;
                    }

                    byte[] response = null;
                    ActiveFeatureOnFNOServer(deviceId, activationInfomationList, out response);

                    if (response != null)
                    {
                        foreach (var feature in needActivateFeatureList)
                        {
                            // Every needed feature is re-read from the latest response. A success
                            // clears that feature's earlier error, and the activation table is set
                            // from IsActivated, so a feature can also go back to false if the new
                            // response lacks it.
                            activationResult.RequestActivateFeature[feature.Key] = ExtractFeatureInfo(deviceId, feature.Key, response);
                            activationResult.LicenseBinary = response;
                            activationResult.FeatureActivationExceptionTable.Remove(feature.Key);
                            activationResult.FeatureActivationTable[feature.Key] = activationResult.RequestActivateFeature[feature.Key].IsActivated;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is recorded only for features that are still false and have no
                    // error yet. The loop then goes on with the items not yet tried, because the
                    // failed batch's ids were already marked as tried.
                    LogManager.GetLogger("Exp_Logger").Error(e, "Activate feature encounter error");
                    SetExceptionType(activationResult, e);
                }
            }
        }

        /// <summary>
        /// Records ex against every feature that is still false, but keeps any exception already
        /// stored there, so the first cause of failure is the one reported.
        /// </summary>
        private static void SetExceptionType(ActivationResult activationResult, Exception ex)
        {
            foreach (var feature in activationResult.FeatureActivationTable.Keys)
            {
                if (!activationResult.FeatureActivationTable[feature])
                {
                    if (!activationResult.FeatureActivationExceptionTable.ContainsKey(feature) ||
                        activationResult.FeatureActivationExceptionTable[feature] == null)
                    {
                        activationResult.FeatureActivationExceptionTable[feature] = ex;
                    }
                }
            }
        }

        /// <summary>
        /// True when the server says it is unavailable, or when the check times out or cannot
        /// connect. Other CommonException codes return false, and exceptions of other types reach
        /// the caller.
        /// </summary>
        public static bool IsFNOServerDown()
        {
            try
            {
                return !TetraLicenseInterfaceSingleton.SingleInstance.IsServerAvailable();
            }
            catch (CommonException ex)
            {
                if (ex.ErrorCode == CommonErrorCode.UsageInformationTimeOut ||
                    ex.ErrorCode == CommonErrorCode.FeatureRepository_Couldn_t_Connect_To_Server)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A ready dongle short-circuits all file and server checks. Before the workbench exists,
        /// the check runs inside a modal wait dialog shown topmost, presumably for the delay of a
        /// possible server round trip. Any error there is logged and counted as not activated.
        /// </summary>
        public static bool IsCPSActivated()
        {
            //check depot dongle firstly.
            //if depot dongle ready,return ture directly and no need to check rest.
            if (IsDepotDongleReady())
            {
                return true;
            }
            if (!WorkbenchSingleton.IsWorkbenchInitialized)
            {
                //should not send log to feature logger, no need to trace.
                try
                {
                    using (FrmWait frmWait = new FrmWait(null))
                    {
                        bool isActivated = false;
                        // DoWork only writes the captured local, and the value is read after
                        // ShowDialogEx returns, which assumes the dialog returns only after its
                        // work has finished.
                        frmWait.DoWork += delegate(object sender, DoWorkEventArgs args)
                            {
                                isActivated = GetCPSActivatedStatus();
                            };

                        frmWait.TopMost = true;

                        frmWait.ShowDialogEx(null, null);

                        return isActivated;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("Exp_Logger").Error(ex, "CPS Status error!");
                    return false;
                }

            }
            else
            {
                return GetCPSActivatedStatus();
            }
        }

        /// <summary>
        /// Returns (isPermanent, expiry). It throws when CPS is not activated. A dongle or a
        /// permanent license gives true and a date 5000 years from now. Otherwise it gives false
        /// with the latest future expiry among the CPS entries, or false with the current time if
        /// none is found. Example: entries expiring in two different future years give false and
        /// the later year's date at 23:59:59.
        /// </summary>
        public static Tuple<bool, DateTime> GetCPSLicenseStatus()
        {
            try
            {
                if (!IsCPSActivated())
                {
                    LogManager.GetLogger("Feature_Logger").Error("GetCPSLicenseStatus, CPS not activated!");
                    throw new CCustomException("__Functional_SellingFeature_ActiveCPSForm_FailedToGetLicenseStatus", "GetCPSLicenseStatus, CPS not activated!");
                }

                if (IsDepotDongleReady())
                {
                    return new Tuple<bool, DateTime>(true, DateTime.Now.AddYears(5000));
                }

                bool status = false;
                DateTime expirationTime = DateTime.Now;

                string hostId = GetHostId();
                string cachedLicenseFile = GetCachedCPSLicenseFilePath();

                // Uses the bytes that IsCPSActivated just validated and kept in memory, and reads
                // the cache file only when they are absent. After the activation check this is
                // usually the license that passed validation.
                byte[] licenseBinaryCache = localCPSLicenseCacheByte == null ? GetLicenseBinaryFromFile(cachedLicenseFile) : localCPSLicenseCacheByte;
                if (licenseBinaryCache == null)
                {
                    return new Tuple<bool, DateTime>(status, expirationTime);
                }
                FeatureList featureList = TetraLicenseInterfaceSingleton.SingleInstance.QueryFeaturesFromResponse
                                                                                    (licenseBinaryCache, hostId, string.Empty, String.Empty);
                List<FeatureItem> cpsFeatures = featureList.features.FindAll(f => IsFeatureIdEqual(CPSAppFeatureId, f.featureName));

                foreach (FeatureItem cpsFeature in cpsFeatures)
                {
                    if (cpsFeature.isPermanent)
                    {
                        status = true;
                        expirationTime = DateTime.Now.AddYears(5000);
                        break;
                    }
                    else
                    {
                        try
                        {
                            DateTime temp = ParseExpireDate(cpsFeature.expirationDate);
                            // Starting from DateTime.Now means only future dates count, and each
                            // later one replaces the earlier. Since ParseExpireDate returns the
                            // current time for an unreadable date, such entries never pass this
                            // check.
                            if (temp > DateTime.Now && temp > expirationTime)
                            {
                                status = false;
                                expirationTime = temp;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger("Feature_Logger").Error(ex,
                                                                                  "repetition expirationDate -vendorString:" + cpsFeature.vendorString +
                                                                                  "   expirationDate:" + cpsFeature.expirationDate + "  :{0}");
                        }
                    }
                }

                return new Tuple<bool, DateTime>(status, expirationTime);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Extracts a license pack into a new folder next to the executing assembly, named from the
        /// current time formatted as ddHHMMss. It then imports every .bin file found in any
        /// subfolder, deletes the folder and returns per-file errors. It returns null when the pack
        /// holds no .bin file.
        /// </summary>
        public static Dictionary<string, Exception> ImportSellingFeatureLicenseFiles(string zipPath)
        {
            string tempPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\tempUnZipLicense\\" + DateTime.Now.ToString("ddHHMMss") + "\\";
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            ICSharpCode.SharpZipLib.Zip.ZipFile zipFileToUnpack = null;

            try
            {
                using (FileStream fsToUnpack = System.IO.File.OpenRead(zipPath))
                {
                    zipFileToUnpack = new ICSharpCode.SharpZipLib.Zip.ZipFile(fsToUnpack);

                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry in zipFileToUnpack)
                    {
                        if (zipEntry.IsFile)
                        {
                            // file to write to
                            //  i.e., _license\candidate\xxx_hostId.bin
                            String entryFileName = zipEntry.Name;

                            byte[] buffer = new byte[4096];     // 4K is optimum

                            Stream zipStream = zipFileToUnpack.GetInputStream(zipEntry);

                            // Manipulate the output filename here as desired.
                            String fullZipToPath = Path.GetFullPath(Path.Combine(tempPath, entryFileName));
                            // Entry names containing ".." or rooted paths can resolve outside the
                            // extraction folder; such entries are skipped instead of written.
                            if (!fullZipToPath.StartsWith(Path.GetFullPath(tempPath), StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            string directoryName = Path.GetDirectoryName(fullZipToPath);
                            if (directoryName.Length > 0)
                            {
                                Directory.CreateDirectory(directoryName);
                            }

                            // Unzip file in buffered chunks. This is just as fast as unpacking
                            // to a buffer the full size of the file, but does not waste memory.

                            using (FileStream streamWriter = File.Create(fullZipToPath))
                            {
                                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (zipFileToUnpack != null)
                {
                    // Setting IsStreamOwner makes Close also close the FileStream the ZipFile was
                    // opened on.
                    zipFileToUnpack.IsStreamOwner = true;
                    zipFileToUnpack.Close();
                }
            }

            string[] sellingFeatureLicenseFiles = Directory.GetFiles(tempPath, "*.bin", SearchOption.AllDirectories);
            if (sellingFeatureLicenseFiles != null && sellingFeatureLicenseFiles.Length!=0)
            {
                var error = ImportSellingFeatureLicenseFiles(sellingFeatureLicenseFiles.ToList());
                Directory.Delete(tempPath, true);
                return error;
            }
            else
                return null;

        }


        /// <summary>
        /// Imports each file independently and collects failures keyed by file path, so one bad
        /// file does not stop the rest. Pack files are expanded through the zip overload and their
        /// errors merged in. Other files must carry a device id; each is copied to that device's
        /// pending license file, replacing any earlier one.
        /// </summary>
        public static Dictionary<string, Exception> ImportSellingFeatureLicenseFiles(List<string> licenseFileList)
        {
            Dictionary<string, Exception> error = new Dictionary<string, Exception>();
            foreach (string licenseFile in licenseFileList)
            {
                try
                {
                    if (Path.GetExtension(licenseFile).Equals(LicensePackFileExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        var subError = ImportSellingFeatureLicenseFiles(licenseFile);

                        foreach (var kvp in subError)
                        {
                            error.Add(kvp.Key, kvp.Value);
                        }

                        continue;
                    }

                    string deviceId = string.Empty;
                    ValidateRadioLicenseFile(licenseFile, out deviceId);

                    string licenseCacheFile = TetraLicenseUtil.GetPendingFeatureLicenseFile(deviceId);

                    if (File.Exists(licenseCacheFile))
                    {
                        File.Delete(licenseCacheFile);
                    }

                    File.Copy(licenseFile, licenseCacheFile, true);
                    // The copy keeps the source file's attributes, so they are reset to Normal so
                    // the pending file can later be deleted or overwritten.
                    File.SetAttributes(licenseCacheFile, FileAttributes.Normal);
                    
                }
                catch (Exception exception)
                {
                    error.Add(licenseFile, exception);
                }
            }

            return error;
        }

        /// <summary>
        /// A .bin file must validate for this host and the CPS feature before it is copied, or
        /// CPSApp_IncorrectLicenseFile is thrown. A pack goes through the pack import and returns
        /// without copying anything here. The file then replaces the CPS cache file in the
        /// LicenseCache folder.
        /// </summary>
        public static void ImportCPSLicenseFiles(string licenseFile)
        {
            if (Path.GetExtension(licenseFile).Equals(".bin", StringComparison.OrdinalIgnoreCase))
            {
                ValidateCPSLicenseFile(licenseFile);
            }
            if (Path.GetExtension(licenseFile).Equals(LicensePackFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                ImportSellingFeatureLicenseFiles(licenseFile);
                return;
            }
            string destFileName = Path.Combine(TetraLicenseUtil.GetLicenseFolder(LicenseFileType.LicenseCache), cpsLicenseFileName);

            if (File.Exists(destFileName))
            {
                File.Delete(destFileName);
            }

            File.Copy(licenseFile, destFileName, true);
            File.SetAttributes(destFileName, FileAttributes.Normal);
        }

        /// <summary>
        /// Takes the first date in either d-Mon-yyyy or yyyy-m-d form from the text and parses it
        /// with DateTime.TryParse under the current culture. The result is set to 23:59:59 of that
        /// day, so a license stays valid through its last day. If no date is found or parsing fails
        /// it returns DateTime.Now, which later "&gt; DateTime.Now" checks treat as already
        /// expired.
        /// </summary>
        private static DateTime ParseExpireDate(string expireDateString)
        {
            string pattern = @"[0-9]{1,2}-[a-zA-Z]{3}-[0-9]{4}|[0-9]{4}-[0-9]{1,2}-[0-9]{1,2}";
            RegexOptions options = RegexOptions.CultureInvariant;
            Regex rx = new Regex(pattern, options);

            Match match = rx.Match(expireDateString);
            if (match.Success)
            {
                DateTime localExpireDate;

                if (DateTime.TryParse(match.Value, out localExpireDate))
                {
                    return new DateTime(localExpireDate.Year, localExpireDate.Month, localExpireDate.Day, 23, 59, 59);
                }
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Matches only positive ids taken from the name, so a name with no usable id never
        /// matches, not even featureId 0.
        /// </summary>
        private static bool IsFeatureIdEqual(int featureId, string productOrFeatureName)
        {
            if (String.IsNullOrEmpty(productOrFeatureName))
            {
                return false;
            }

            int id = TetraLicenseUtil.SplitFlexeraFeatureIDByName(productOrFeatureName);

            if (id > 0 && id == featureId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds an offline response from a license file: the whole file becomes binaryResponse.
        /// The device id comes from the file's content. If that is empty and the file name splits
        /// into exactly two parts at '_', the second part is used. Example: MSI_1234.bin gives
        /// device id "1234".
        /// </summary>
        private static DeviceCapabilityResponse CreateDeviceCapabilityResponseOffline(string licenseFile)
        {
            ValidateLicenseFileName(licenseFile);

            if (!File.Exists(licenseFile))
            {
                throw new FileNotFoundException(licenseFile);
            }

            string deviceId = TetraLicenseInterfaceSingleton.SingleInstance.GetDeviceIDFromFile(licenseFile, false);

            string[] items = Path.GetFileNameWithoutExtension(licenseFile).Split('_');
            if (String.IsNullOrEmpty(deviceId) && items.Length == 2)
            {
                deviceId = items[1];
            }

            DeviceCapabilityResponse response = new DeviceCapabilityResponse();
            using (FileStream fs = new FileStream(licenseFile, FileMode.Open, FileAccess.Read))
            {
                byte[] buff = new byte[fs.Length];

                // binaryResponseSize is the byte count this single Read returned, and validators
                // treat 0 as an unusable file.
                int binaryResponseSize = fs.Read(buff, 0, buff.Length);
                response.binaryResponse = buff;
                response.binaryResponseSize = binaryResponseSize;
            }
            DeviceInfo deviceInfo = new DeviceInfo();
            deviceInfo.deviceId = deviceId;
            deviceInfo.deviceAlias = String.Empty;
            deviceInfo.deviceType = String.Empty;
            response.deviceInfo = deviceInfo;
            
            return response;
        }

        private static void ValidateLicenseFileName(string licenseFile)
        {
            if (String.IsNullOrEmpty(licenseFile))
            {
                throw new CommonException(CommonErrorCode.FeatureRepository_Invalid_File);
            }
        }

        /// <summary>
        /// Throws CPSApp_IncorrectLicenseFile unless the file is readable and non-empty and
        /// contains a permanent or unexpired CPS entry for this machine's host id. It throws
        /// FeatureRepository_Invalid_File for an empty path and FileNotFoundException when the file
        /// is missing.
        /// </summary>
        private static void ValidateCPSLicenseFile(string licenseFile)
        {
            ValidateLicenseFileName(licenseFile);

            DeviceCapabilityResponse deviceCapabilityResponse = CreateDeviceCapabilityResponseOffline(licenseFile);

            if (deviceCapabilityResponse == null ||
                deviceCapabilityResponse.binaryResponseSize == 0 ||
                deviceCapabilityResponse.deviceInfo == null)
            {
                throw new CommonException(CommonErrorCode.CPSApp_IncorrectLicenseFile);
            }

            string localHostId = GetHostId();

            if (!ValidateResponse(deviceCapabilityResponse.binaryResponse, localHostId, CPSAppFeatureId))
            {
                throw new CommonException(CommonErrorCode.CPSApp_IncorrectLicenseFile);
            }
        }

        /// <summary>
        /// Leaves the output null without contacting the server when there is no device id or
        /// nothing to activate. SendActivateRequest treats a null output as "no response" and keeps
        /// looping.
        /// </summary>
        private static void ActiveFeatureOnFNOServer(string deviceId, List<ActivationInformation> ActivationInfomationList, out byte[] capabilityResponseBinary)
        {
            capabilityResponseBinary = null;

            if (string.IsNullOrEmpty(deviceId) || ActivationInfomationList.Count < 1)
            {
                return;
            }

            SendDeviceRequest request = TetraLicenseInterfaceSingleton.SingleInstance.CreateActivationRequest(deviceId, ActivationInfomationList);
            capabilityResponseBinary = TetraLicenseInterfaceSingleton.SingleInstance.SendRequestToServer(request);
        }

        /// <summary>
        /// True when the response has an entry for featureId that is permanent or whose parsed
        /// expiry is still in the future. A null or empty response gives false. An empty device id
        /// throws, because responses are decoded for a specific device.
        /// </summary>
        private static bool ValidateResponse(byte[] response, string deviceId, int featureId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new CommonException(CommonErrorCode.InputParameterIsInvalid);
            }

            bool featureActivationStatus = false;

            if (response == null || response.Length == 0)
            {
                featureActivationStatus = false;
            }
            else
            {
                FeatureList featureList = TetraLicenseInterfaceSingleton.SingleInstance.QueryFeaturesFromResponse(response, deviceId, string.Empty, string.Empty);
                for (int i = 0; i < featureList.features.Count; i++)
                {
                    if (TetraLicenseUtil.SplitFlexeraFeatureIDByName(featureList.features[i].featureName) == featureId)
                    {
                        // support control license for time based feature
                        if (featureList.features[i].isPermanent)
                        {
                            featureActivationStatus = true;
                            break;
                        }
                        else
                        {
                            if (ParseExpireDate(featureList.features[i].expirationDate) > DateTime.Now)
                            {
                                featureActivationStatus = true;
                                break;
                            }
                        }
                    }
                }
            }

            return featureActivationStatus;
        }

        /// <summary>
        /// Like ValidateCPSLicenseFile but without a host check: the file only has to be non-empty
        /// and carry a device id, which is passed out so the import can choose the device's pending
        /// file.
        /// </summary>
        private static void ValidateRadioLicenseFile(string licenseFile, out string deviceId)
        {
            DeviceCapabilityResponse deviceCapabilityResponse = CreateDeviceCapabilityResponseOffline(licenseFile);

            if (deviceCapabilityResponse == null ||
                deviceCapabilityResponse.binaryResponseSize == 0 ||
                deviceCapabilityResponse.deviceInfo == null)
            {
                throw new CommonException(CommonErrorCode.CPSApp_IncorrectLicenseFile);
            }

            if (string.IsNullOrEmpty(deviceCapabilityResponse.deviceInfo.deviceId))
            {
                throw new CommonException(CommonErrorCode.CPSApp_IncorrectLicenseFile);
            }

            deviceId = deviceCapabilityResponse.deviceInfo.deviceId;
        }

        /// <summary>
        /// Unlike ValidateResponse, unexpired time-based entries do not count here. Only a
        /// permanent entry for the feature returns true.
        /// </summary>
        private static bool IsFeaturePermanentInResponse(byte[] response, string deviceId, int featureId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new CommonException(CommonErrorCode.InputParameterIsInvalid);
            }

            bool featureActivationStatus = false;

            if (response.Length == 0)
            {
                featureActivationStatus = false;
            }
            else
            {
                FeatureList featureList = TetraLicenseInterfaceSingleton.SingleInstance.QueryFeaturesFromResponse(response, deviceId, string.Empty, string.Empty);
                for (int i = 0; i < featureList.features.Count; i++)
                {
                    if (TetraLicenseUtil.SplitFlexeraFeatureIDByName(featureList.features[i].featureName) == featureId && featureList.features[i].isPermanent)
                    {
                        featureActivationStatus = true;
                        break;
                    }
                }
            }

            return featureActivationStatus;
        }

        /// <summary>
        /// Returns entitlement items with availableCount above zero for all given ids. The cached
        /// list is reused only when every id is already in the repository's loaded entitlement
        /// list; otherwise the cache is cleared and rebuilt. Ids are trimmed before lookup. Errors
        /// are logged and rethrown.
        /// </summary>
        private static List<EntitlementResponseItem> GetAvailableEntitlementDetails(List<string> entitlementIdList)
        {
            try
            {
                // --1. collect entitlement details to analyze available amount
                if (entitlementIdList.All(toLoadStr => FlexeraFeatureRepository.Repository.LoadedEntitlementList.Contains(toLoadStr)))
                {
                    if (TetraLicenseInterfaceSingleton.CacheAvailableEntitlement != null)
                    {
                        return TetraLicenseInterfaceSingleton.CacheAvailableEntitlement;
                    }
                }
                else
                {
                    TetraLicenseInterfaceSingleton.CacheAvailableEntitlement = null;
                }

                List<EntitlementResponseItem> entitlementResponseItemsAvailable = new List<EntitlementResponseItem>();
                List<EntitlementResponseItem> allResponseItems = new List<EntitlementResponseItem>();

                foreach (string entitlementIdStr in entitlementIdList)
                {
                    bool isCloned = false;
                    List<EntitlementResponseItem> entitlementResponseItems = TetraLicenseInterfaceSingleton.SingleInstance.GetEntitlementDetails(entitlementIdStr.Trim(), out isCloned).entitlementItems;

                    if (entitlementResponseItems != null && entitlementResponseItems.Count != 0)
                    {
                        allResponseItems.AddRange(entitlementResponseItems);

                        List<EntitlementResponseItem> entitlementResponseItemsOfCurrentEntitlement = entitlementResponseItems.FindAll(
                            a => a.availableCount > 0);

                        if (entitlementResponseItemsOfCurrentEntitlement != null && entitlementResponseItemsOfCurrentEntitlement.ToList().Count != 0)
                        {
                            entitlementResponseItemsAvailable.AddRange(entitlementResponseItemsOfCurrentEntitlement);
                        }
                    }
                }

                // Only items that still have available units are cached, so later calls reuse the
                // filtered list and not the full details.
                TetraLicenseInterfaceSingleton.CacheAvailableEntitlement = entitlementResponseItemsAvailable;

                return entitlementResponseItemsAvailable;
            }
            catch (Exception exception)
            {
                LogManager.GetLogger("Exp_Logger").Error(exception, "Get AvailableEntitlement Details Failed");
                throw;
            }
        }

        private static string CombineCPSLicenseFilePath()
        {
            return Path.Combine(TetraLicenseUtil.GetLicenseFolder(LicenseFileType.LicenseCache), cpsLicenseFileName);
        }

        private static string GetCachedCPSLicenseFilePath()
        {
            return CombineCPSLicenseFilePath();
        }

        private static byte[] GetLicenseBinaryFromFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                DeviceCapabilityResponse licenseFileBean = CreateDeviceCapabilityResponseOffline(filePath);

                if (licenseFileBean != null)
                {
                    return licenseFileBean.binaryResponse;
                }
            }

            return null;
        }

        /// <summary>
        /// Path of a radio's license file in the folder for licenseFileType, creating the folder if
        /// needed. Example: device "1234" gives &lt;folder&gt;\MSI_1234.bin.
        /// </summary>
        public static string CombineRadioFeatureLinceseFilePath(LicenseFileType licenseFileType, string deviceId)
        {
            string candidateFolder = TetraLicenseUtil.GetLicenseFolder(licenseFileType);
            if (!Directory.Exists(candidateFolder))
            {
                Directory.CreateDirectory(candidateFolder);
            }

            return Path.Combine(candidateFolder, "MSI_" + deviceId + ".bin");
        }

        /// <summary>
        /// Throws FileNotFoundException when the expected file is absent, and otherwise returns the
        /// path.
        /// </summary>
        private static string FindLicenseFile(LicenseFileType licenseFileType, string deviceId)
        {
            string licenseFile = CombineRadioFeatureLinceseFilePath(licenseFileType, deviceId);

            if (!File.Exists(licenseFile))
            {
                throw new FileNotFoundException();
            }

            return licenseFile;
        }

        /// <summary>
        /// Validates a CPS license against this host, preferring the in-memory bytes over the file
        /// whenever they are set. Valid bytes are kept in localCPSLicenseCacheByte, and invalid
        /// ones clear it. Unreadable or empty content deletes the file so it is not picked up
        /// again. Any CommonException returns false.
        /// </summary>
        private static bool IsCpsActivatedFormFile(string licenseFilePath)
        {
            try
            {
                if (String.IsNullOrEmpty(licenseFilePath))
                {
                    return false;
                }

                byte[] licenseBytes = localCPSLicenseCacheByte == null ? GetLicenseBinaryFromFile(licenseFilePath) : localCPSLicenseCacheByte;

                if (licenseBytes == null || licenseBytes.Length==0)
                {
                    throw new CommonException(CommonErrorCode.FeatureRepository_LicenseFileBroken);
                }

                // Stored before validation and cleared again below on failure, so the field only
                // keeps bytes that passed.
                localCPSLicenseCacheByte = licenseBytes;

                bool isCPSActivated = ValidateResponse(licenseBytes, GetHostId(), CPSAppFeatureId);

                if (!isCPSActivated)
                {
                    localCPSLicenseCacheByte = null;
                }

                return isCPSActivated;
            }
            catch (CommonException exception)
            {
                // If the license file is broken, the license file needs to be deleted manually.
                // Otherwise the license file will be accepted in every IsCpsActivated() call.
                if (exception.ErrorCode == CommonErrorCode.FeatureRepository_LicenseFileBroken)
                {
                    File.Delete(licenseFilePath);
                }

                localCPSLicenseCacheByte = null;
                return false;
            }
        }

        /// <summary>
        /// Promotes the pending CPS license to the activated cache file when it validates and
        /// TetraLicenseUtil.IsPendingLicenseNewer says it is newer. Either file is deleted if its
        /// features cannot be read as a broken file. The final check runs on the activated file,
        /// but uses whatever bytes the pending check left in memory.
        /// </summary>
        private static bool IsCPSActivatedFromLocalFile()
        {
            string licenseCacheFile = TetraLicenseUtil.GetPendingFeatureLicenseFile(GetHostId());
            string licenseActivatedFile = GetCachedCPSLicenseFilePath();

            if (File.Exists(licenseCacheFile))
            {
                if (IsCpsActivatedFormFile(licenseCacheFile))
                {
                    try
                    {
                        FeatureList recentDateList = null;
                        FeatureList vacantDateList = null;

                        if (File.Exists(licenseActivatedFile))
                        {
                            // Makes the activated file writable so the File.Copy overwrite below
                            // can succeed.
                            File.SetAttributes(licenseActivatedFile, FileAttributes.Normal);

                            try
                            {
                                recentDateList = GetFeatureListFromLicenseFile(licenseCacheFile, GetHostId());
                            }
                            catch (CommonException err)
                            {
                                if (err.ErrorCode == CommonErrorCode.FeatureRepository_LicenseFileBroken)
                                {
                                    File.Delete(licenseCacheFile);
                                }
                            }

                            try
                            {
                                vacantDateList = GetFeatureListFromLicenseFile(licenseActivatedFile, GetHostId());
                            }
                            catch (CommonException err)
                            {
                                if (err.ErrorCode == CommonErrorCode.FeatureRepository_LicenseFileBroken)
                                {
                                    File.Delete(licenseActivatedFile);
                                }
                            }
                        }

                        // The pending file is checked again because the read above may have
                        // deleted it as broken. When no activated file exists, both lists stay
                        // null and IsPendingLicenseNewer alone decides.
                        if (File.Exists(licenseCacheFile) && TetraLicenseUtil.IsPendingLicenseNewer(recentDateList, vacantDateList))
                        {
                            File.Copy(licenseCacheFile, licenseActivatedFile, true);
                            licenseActivatedFile = GetCachedCPSLicenseFilePath();
                            File.Delete(licenseCacheFile);
                            // The in-memory bytes came from the pending file, now deleted.
                            // Clearing them makes the final check read the newly copied activated
                            // file.
                            localCPSLicenseCacheByte = null;
                        }
                    }
                    catch (Exception err)
                    {
                        LogManager.GetLogger("Exp_Logger").Error(err, "Copy License Failed");
                    }
                }
            }

            return IsCpsActivatedFormFile(licenseActivatedFile);
        }

        /// <summary>
        /// Queries the dongle checker only on the first call and returns the remembered result
        /// afterwards, so a dongle attached later is not seen until restart.
        /// </summary>
        private static bool IsDepotDongleReady()
        {
            if (!isDepotDongleCheckedBefore)
            {
                isActivatedByDepotDongle = checker.isDeopotDongleReady();
                isDepotDongleCheckedBefore = true;
            }

            return isActivatedByDepotDongle;
        }

        /// <summary>
        /// Checks local files first, then the remembered server response, and only then asks the
        /// server. A valid server response is also written to the CPS cache file, so later checks
        /// succeed from disk. Every exception is logged and counted as not activated.
        /// </summary>
        private static bool GetCPSActivatedStatus()
        {
            try
            {
                if (IsCPSActivatedFromLocalFile())
                {
                    return true;
                }

                //Add cache to avoid repeated licensecheckout invoke
                if (serverCache != null)
                {
                    return ValidateResponse(serverCache, GetHostId(), CPSAppFeatureId);
                }

                SendDeviceRequest recoveryRequest = TetraLicenseInterfaceSingleton.SingleInstance.CreateRecoverRequest(GetHostId());
                byte[] response = TetraLicenseInterfaceSingleton.SingleInstance.SendRequestToServer(recoveryRequest);
                // Cached before validation, so a response without a valid CPS license also stops
                // further server requests in this process.
                serverCache = response;

                if (ValidateResponse(response, GetHostId(), CPSAppFeatureId))
                {
                    File.WriteAllBytes(CombineCPSLicenseFilePath(), response);
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                LogManager.GetLogger("Exp_Logger").Error(exception, "CPS not activated");
                return false;
            }
        }
        #endregion
    }
}
