/*
 * Keeps a table of sellable features read from the packaged feature_info_flexera.xml, keyed by ID
 * and carrying a name and an iTM feature number, and merges entitlement details fetched through
 * TetraLicenseAdapter into per-feature available and total counts. One instance is built on first
 * access to Repository, and its constructor loads the table, which does not change afterwards.
 * LoadEntitlement adds one entitlement at a time, rebuilds the combined counts from every stored
 * response and refreshes the tip text. ResetLoadedEntitlement empties that state, and
 * RefreshLoadedEntitlement reloads the stored IDs while the static refresh flag is set.
 * GetFeatureCount maps an ID to its iTM number and reads the combined counts, so it returns 0
 * until a matching entitlement is loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Pritatro.Common.LogUtility;
using Pritatro.Common.Communication.TetraUtility;
using CMT.ResourceManager;


namespace Tetra.FeatureRepository
{
    /// <summary>
    /// Represents a sell feature repository from flexera
    /// </summary>
    public class FlexeraFeatureRepository : ISellFeatureRepository
    {
        /// <summary>
        /// Packaged metadata file the feature table is read from; the depot and HaspHL repositories
        /// read the same file name.
        /// </summary>
        private static string FEATURE_INFO_FILENAME = "feature_info_flexera.xml";
        private static string ROOT_TAG = "FeatureList";
        private static string FEATURE_TAG = "Feature";
        private static string ID_ATTR = "ID";
        private static string FEATURE_NAME_ATTR = "FeatureName";
        private static string ITM_FEATURE_ID = "iTMFeatureID";
        /// <summary>
        /// Assigned only by the Repository getter, because the constructor is private.
        /// </summary>
        private static FlexeraFeatureRepository _repository = null;

        /// <summary>
        /// Static, so every reader of IsNeedFrefershEntitlement sees the same value;
        /// RefreshLoadedEntitlement acts only while it is true and clears it before reloading.
        /// </summary>
        private static bool _isNeedRefreshEntitlementFromFNP = false;
        /// <summary>
        /// Only stored and returned by IsLastAutomaticLoadedEntitlements; nothing in this class
        /// acts on it.
        /// </summary>
        private static bool _isLastAutomaticLoad = false;
        /// <summary>
        /// Feature table keyed by the ID attribute; filled only by LoadFeatureInformation during
        /// construction, after ValidateItem has kept each ID, name and iTM number unique.
        /// </summary>
        private Dictionary<string, FlexeraSellFeatureInformation> _sellfeatureInformations = new Dictionary<string, FlexeraSellFeatureInformation>();
        /// <summary>
        /// Serializes LoadEntitlement and ResetLoadedEntitlement, which both change the entitlement
        /// dictionary and the combined count list.
        /// </summary>
        private readonly Object _locker = new Object();
        /// <summary>
        /// Cleared at the start of every CombineFeatureInfoCountList call, so duplicates are
        /// tracked per rebuild across all stored entitlements.
        /// </summary>
        private List<string> activationIdList = new List<string>(); //use for filter duplicate activation id

        /// <summary>
        /// Combined per-feature counts; replaced as a whole after each successful LoadEntitlement
        /// and emptied by ResetLoadedEntitlement.
        /// </summary>
        private List<TetraSellingFeatureInfo> allFeatureInfoCountList = new List<TetraSellingFeatureInfo>();

        private Dictionary<string, List<commonLicensing.EntitlementResponseItem>> EntitlementIdResponseDic
        {
            get
            {
                // Falls back to a new empty dictionary only when the field is null; anything added
                // to that fallback is not kept.
                return _entitlementIdResponseDic ?? new Dictionary<string, List<commonLicensing.EntitlementResponseItem>>();
            }
        }

        //record all the loaded entitlement ids
        private Dictionary<string, List<commonLicensing.EntitlementResponseItem>> _entitlementIdResponseDic = new Dictionary<string, List<commonLicensing.EntitlementResponseItem>>();

        /// <summary>
        /// Starts as the localized no-entitlement text and is rebuilt by SetLoadedEntitlementTips.
        /// </summary>
        private string _loadedEntitlementTip = ResourceServiceSingleton.LanguageResource().GetString("__Flexera_License_NoEntitlementLoaded");   //get all loaded entitlements

        /// <summary>
        /// Header line for the tip text; set in the constructor after the feature table has loaded.
        /// </summary>
        private string _loadedEntitlementHeadStr = string.Empty;

        public string LoadedEntitlementTips
        {
            get
            {
                return _loadedEntitlementTip;
            }
        }

        public List<string> LoadedEntitlementList
        {
            get
            {
                // Copies the keys into a new list on each call; the keys are the trimmed IDs that
                // LoadEntitlement stored.
                return new List<string>(_entitlementIdResponseDic.Keys);
            }
        }

        public static FlexeraFeatureRepository Repository
        {
            get
            {
                // The first access runs the constructor, which reads and parses the feature file.
                // If that throws, _repository stays null and the next access tries again.
                if (_repository == null)
                {
                    _repository = new FlexeraFeatureRepository();
                }
                return _repository;
            }
        }

        /// <summary>
        /// should none one load entitlement id, always set this property TRUE(will use it in GUI)
        /// </summary>
        public bool IsNeedFrefershEntitlement
        {
            get
            {
                return _isNeedRefreshEntitlementFromFNP;
            }
            set
            {
                _isNeedRefreshEntitlementFromFNP = value;
            }
        }

        /// <summary>
        /// for flexera,recode status of is last automatic loaded.
        /// </summary>
        public bool IsLastAutomaticLoadedEntitlements
        {
            get
            {
                return _isLastAutomaticLoad;
            }
            set
            {
                _isLastAutomaticLoad = value;
            }
        }
        #region ISellFeatureRepository
        /// <summary>
        /// get feature count from flexera service
        /// </summary>
        /// <param name="featureID">feature id</param>
        /// <returns>available source count</returns>
        public int GetFeatureCount(string featureID)
        {
            // Example: an ID that maps to iTM number 12 returns the available count of the
            // combined entry with iTMFeatureID 12, or 0 when no loaded entitlement supplied
            // product 12.
            int iTMFeatureId = GetiTMFeatureIDByCPSFeatureID(featureID);
            // Unknown IDs map to 0 and skip the search, so numbers of 0 or less are never looked
            // up.
            if (iTMFeatureId > 0)
            {
                foreach (TetraSellingFeatureInfo info in AllFeatureInfoCountList)
                {
                    if (info.iTMFeatureID == iTMFeatureId)
                    {
                        return info.featureAvailableCount;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// unsupport method
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public bool Fetch(string featureID)
        {
            // Not supported here; the ID becomes the exception message.
            throw new NotSupportedException(featureID);
        }

        /// <summary>
        /// unsupport method
        /// </summary>
        /// <param name="featureID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool Charge(string featureID, int count)
        {
            // The message is the ID and count run together, so F1 and 3 give F13.
            throw new NotSupportedException(string.Format("{0}{1}", featureID, count));
        }

        /// <summary>
        /// unsupport method
        /// </summary>
        /// <param name="featureID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool Reset(string featureID, int count)
        {
            throw new NotSupportedException(string.Format("{0}{1}", featureID, count));
        }

        public SellFeatureItem[] Items
        {
            get
            {
                // Builds one SellFeatureItem per table entry in dictionary enumeration order;
                // array elements are variables, so the internal setters write straight into each
                // struct.
                SellFeatureItem[] items = new SellFeatureItem[_sellfeatureInformations.Keys.Count];

                int index = 0;
                foreach (string key in _sellfeatureInformations.Keys)
                {
                    items[index].ID = _sellfeatureInformations[key].ID;
                    items[index].Name = _sellfeatureInformations[key].Name;
                    // Unlike the depot and HaspHL versions, this one also copies the iTM feature
                    // number.
                    items[index].ItmFeatureID = _sellfeatureInformations[key].ITMFeatureID;
                    index++;
                }
                return items;
            }
        }

        /// <summary>
        /// never support method.
        /// </summary>
        public Dictionary<string, object> RepositoryInformation
        {
            get
            {
                // Returns a new empty dictionary on each call; this repository reports no key
                // details.
                return new Dictionary<string, object>();
            }
        }
        #endregion ISellFeatureRepository

        #region private helper method

        private FlexeraFeatureRepository()
        {
            // The table must be loaded before any ID can be mapped, and a file with the wrong root
            // element makes construction throw.
            LoadFeatureInformation();
            _loadedEntitlementHeadStr = ResourceServiceSingleton.LanguageResource().GetString("__Flexera_License_LoadedEntitlementList");
        }

        /// <summary>
        /// Set retrun string value with all entitlments list
        /// </summary>
        private void SetLoadedEntitlementTips()
        {

            // With no IDs loaded, the tip is the localized no-entitlement text instead of a bare
            // header.
            if (LoadedEntitlementList.Count < 1)
            {
                _loadedEntitlementTip = ResourceServiceSingleton.LanguageResource().GetString("__Flexera_License_NoEntitlementLoaded");
                return;
            }

            StringBuilder returnStr = new StringBuilder();
            // The result is the header followed by one loaded ID per line, each ending in a line
            // break; loading E1 and E2 gives three lines.
            returnStr.AppendLine(_loadedEntitlementHeadStr);
            foreach (string str in LoadedEntitlementList)
            {
                returnStr.AppendLine(str);
            }

            _loadedEntitlementTip = returnStr.ToString();
        }

        /// <summary>
        /// load feature information from package
        /// </summary>
        private void LoadFeatureInformation()
        {
            // Only the first returned metadata entry is used.
            string[] featureInfos = CMT.Tetra.PackManager.PackManagerSingleton.Instance.GetMetadata(
                MetadataType.License, null, FEATURE_INFO_FILENAME, null, null, null);
            // With no metadata the table stays empty, so every lookup returns 0 or an empty
            // string.
            if (featureInfos.Length == 0)
            {
                return;
            }
            XmlDocument doc = CryptAndZipUtilty.LoadXmlWhenDebugOrUnmixDecompressXml(featureInfos[0]);
            XmlElement rootNode = doc.DocumentElement;

            // Any root element other than FeatureList aborts construction with CCustomException.
            if (rootNode.Name != ROOT_TAG)
            {

                //the root tag is wrong.
                throw new CCustomException();
            }

            // The absolute path selects only Feature elements that are direct children of the
            // root.
            String path = String.Format("/{0}/{1}", ROOT_TAG, FEATURE_TAG);
            foreach (XmlNode item in rootNode.SelectNodes(path))
            {
                XmlElement element = item as XmlElement;

                // Entries that lack an ID, a FeatureName, or an iTMFeatureID that parses as a
                // whole number are skipped without notice.
                if (element == null || !element.HasAttribute(ID_ATTR))
                {
                    continue;
                }
                string id = element.GetAttribute(ID_ATTR);
                if (!element.HasAttribute(FEATURE_NAME_ATTR))
                {
                    continue;
                }
                string name = element.GetAttribute(FEATURE_NAME_ATTR);

                int itmFeatureId;
                if (!element.HasAttribute(ITM_FEATURE_ID) || !int.TryParse(element.GetAttribute(ITM_FEATURE_ID), out itmFeatureId))
                {
                    continue;
                }

                // filter out the selling features which have been obsolete.
                bool isObsolete = false;
                // Only an Obsolete value that parses as true drops the entry; a value such as yes
                // does not parse, so the entry is kept.
                if (element.HasAttribute("Obsolete") && bool.TryParse(element.GetAttribute("Obsolete"), out isObsolete) && isObsolete)
                {
                    continue;
                }

                FlexeraSellFeatureInformation itemInfo = new FlexeraSellFeatureInformation
                {
                    ID = id,
                    ITMFeatureID = itmFeatureId,
                    Name = name
                };

                // The first entry wins, and a later one that repeats an ID, name or iTM number is
                // discarded.
                if (ValidateItem(_sellfeatureInformations, itemInfo))
                {
                    _sellfeatureInformations.Add(id, itemInfo);
                }
            }
        }

        private bool ValidateItem(Dictionary<string, FlexeraSellFeatureInformation> featureList, FlexeraSellFeatureInformation newFeatureInformation)
        {
            // An attribute that is present but empty still fails this check.
            if (string.IsNullOrEmpty(newFeatureInformation.ID) || string.IsNullOrEmpty(newFeatureInformation.Name))
            {
                return false;
            }

            // The ID check uses the dictionary's default comparer, which is case-sensitive, so A1
            // and a1 can both be stored even though lookups ignore case.
            if (featureList.ContainsKey(newFeatureInformation.ID))
            {
                return false;
            }

            // the information is valid if the name and iTM feature id is never used.
            foreach (FlexeraSellFeatureInformation info in featureList.Values)
            {
                if (newFeatureInformation.Name == info.Name)
                {
                    return false;
                }

                // Keeps iTM numbers unique, so GetCPSFeatureIDByiTMId can find at most one match.
                if (newFeatureInformation.ITMFeatureID == info.ITMFeatureID)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// for all feature available count
        /// </summary>
        public List<TetraSellingFeatureInfo> AllFeatureInfoCountList
        {
            get
            {
                // Returns the stored list itself rather than a copy; only a null field produces a
                // new empty list.
                if (allFeatureInfoCountList == null)
                {
                    return new List<TetraSellingFeatureInfo>();
                }
                return allFeatureInfoCountList;
            }
        }


        /// <summary>
        /// load entitlement by entitlement id.will used carefully in auto check mode
        /// </summary>
        /// <param name="entitlementId"></param>
        /// <returns></returns>
        public bool LoadEntitlement(string entitlementId)
        {
            lock (_locker)
            {
                try
                {
                    // The cache is cleared before any other step, so a call for an ID that is
                    // already loaded, or that then fails, still clears it.
                    TetraLicenseInterfaceSingleton.CacheAvailableEntitlement = null;
                    // A null ID throws here inside the try, so the error is logged and the method
                    // returns false.
                    string sEntitlementId = entitlementId.Trim();
                    #region do LoadEntitlement operation
                    // An ID that is already loaded returns true without contacting the licensing
                    // service; only RefreshLoadedEntitlement fetches it again.
                    if (_entitlementIdResponseDic.ContainsKey(sEntitlementId))
                    {
                        return true;
                    }
                    commonLicensing.EntitlementList list = TetraLicenseAdapter.GetEntitlementDetails(sEntitlementId);
                    // A missing or empty response stores nothing and leaves the counts and tip
                    // unchanged.
                    if (null == list || list.entitlementItems == null || list.entitlementItems.Count == 0)
                    {
                        return false;
                    }

                    _entitlementIdResponseDic[sEntitlementId] = list.entitlementItems;
                    // The counts are rebuilt from every stored response rather than added to, so
                    // an activation ID shared between entitlements is counted once.
                    allFeatureInfoCountList = CombineFeatureInfoCountList(_entitlementIdResponseDic);
                    // Runs after the dictionary update so the tip lists the new ID.
                    SetLoadedEntitlementTips();
                    return true;
                    #endregion
                }

                catch (Exception ex)
                {
                    // Any failure is logged to Feature_Logger and returns false. If the rebuild
                    // throws, the new entry is already in the dictionary.
                    LogManager.GetLogger("Feature_Logger").Error(ex, "Load Entitlement encounter an error!");
                    return false;
                }
            }
        }


        /// <summary>
        /// if need to recall Load Entitlement from fnp
        /// </summary>
        public void RefreshLoadedEntitlement()
        {
            if (_isNeedRefreshEntitlementFromFNP)
            {
                // The flag is cleared first, so later calls do nothing until it is set again.
                _isNeedRefreshEntitlementFromFNP = false;
                // The IDs are copied before the dictionary is cleared; otherwise there would be
                // nothing left to reload.
                string[] entitlementIdArray = LoadedEntitlementList.ToArray();
                _entitlementIdResponseDic.Clear();

                foreach (string entitlementId in entitlementIdArray)
                {
                    // Each ID is fetched again from the service, and the result is ignored; an ID
                    // that now fails or returns no items is dropped from the loaded set.
                    LoadEntitlement(entitlementId);
                }
            }
        }

        /// <summary>
        /// Reset all dictionary.only work for ITM system setting UI
        /// </summary>
        public void ResetLoadedEntitlement()
        {
            lock (_locker)
            {
                // Both collections are cleared under the lock, and the tip then falls back to the
                // no-entitlement text.
                _entitlementIdResponseDic.Clear();
                allFeatureInfoCountList.Clear();
                SetLoadedEntitlementTips();
            }
        }

        /// <summary>
        /// combine feature information from response data
        /// </summary>
        /// <param name="entitlementIdResponseDics"></param>
        /// <returns></returns>
        private List<TetraSellingFeatureInfo> CombineFeatureInfoCountList(Dictionary<string, List<commonLicensing.EntitlementResponseItem>> entitlementIdResponseDics)
        {
            // Keyed by the product number parsed from each item's productName.
            Dictionary<int, TetraSellingFeatureInfo> featureInfoDictionary = new Dictionary<int, TetraSellingFeatureInfo>();

            activationIdList.Clear();
            foreach (List<commonLicensing.EntitlementResponseItem> responseItems in entitlementIdResponseDics.Values)
            {
                foreach (commonLicensing.EntitlementResponseItem item in responseItems)
                {
                    // Items whose productName yields 0 are not counted.
                    int productId = TetraLicenseUtil.SplitFlexeraFeatureIDByName(item.productName);

                    if (productId == 0)
                    {
                        continue;
                    }
                    // A repeated activation ID counts only once, whether it repeats within one
                    // entitlement or across several.
                    if (activationIdList.Contains(item.activationId))
                    {
                        continue;
                    }

                    // Example: items (A, product 5, available 3, total 10), A again, and (B,
                    // product 5, available 2, total 4) give product 5 an added 3+2 available and
                    // 10+4 total.
                    activationIdList.Add(item.activationId);
                    if (!featureInfoDictionary.ContainsKey(productId))
                    {
                        var featureInfo = new TetraSellingFeatureInfo();
                        // The entry keeps the productName of the first counted item for that
                        // product.
                        featureInfo.featureName = item.productName;
                        featureInfo.featureAvailableCount += item.availableCount;
                        featureInfo.featureCount += item.totalCount;
                        featureInfo.iTMFeatureID = productId;

                        featureInfoDictionary.Add(featureInfo.iTMFeatureID, featureInfo);
                    }
                    else
                    {
                        featureInfoDictionary[productId].featureAvailableCount += item.availableCount;
                        featureInfoDictionary[productId].featureCount += item.totalCount;
                    }
                }
            }

            // The result follows the dictionary's enumeration order.
            return new List<TetraSellingFeatureInfo>(featureInfoDictionary.Values);
        }

        /// <summary>
        /// Convert Flexera FeatureName in Feature information to product infomations in FNP
        /// </summary>
        /// <param name="flexeraFeatureNames">Flexera features names</param>
        /// <returns>backup features</returns>
        public List<string> ConvertFlexeraFeatureNameToCPSFeatureIDs(List<string> flexeraFeatureNames)
        {
            List<string> convertFeatureIDs = new List<string>();
            // Keeps the order of first appearance and leaves out names that yield no positive
            // number, numbers missing from the table, and repeated IDs.
            foreach (string flexeraFeatureName in flexeraFeatureNames)
            {
                int iTMFeatureID = TetraLicenseUtil.SplitFlexeraFeatureIDByName(flexeraFeatureName);
                if (iTMFeatureID > 0)
                {
                    string featureId = GetCPSFeatureIDByiTMId(iTMFeatureID);

                    if (!string.IsNullOrEmpty(featureId) && !convertFeatureIDs.Contains(featureId))
                    {
                        convertFeatureIDs.Add(featureId);
                    }
                }
            }
            return convertFeatureIDs;
        }

        /// <summary>
        /// Convert cps feature ids to itm feature ids
        /// </summary>
        /// <param name="cpsFeatureIDs"></param>
        /// <returns></returns>
        public List<int> ConvertFearureIDtoItmFeatureIDList(List<string> cpsFeatureIDs)
        {
            List<int> convertFeatureIDs = new List<int>();
            // IDs match case-insensitively, and unknown IDs and repeated numbers are dropped; F1,
            // f1 and an unknown X give only F1's number.
            foreach (string cpsFeatureID in cpsFeatureIDs)
            {
                int iTMFeatureID = GetiTMFeatureIDByCPSFeatureID(cpsFeatureID);
                if (iTMFeatureID > 0 && !convertFeatureIDs.Contains(iTMFeatureID))
                {
                    convertFeatureIDs.Add(iTMFeatureID);
                }
            }
            return convertFeatureIDs;
        }

        public string GetCPSFeatureIDByiTMId(int iTMFeatureID)
        {
            // Returns the ID of the first matching entry; iTM numbers are unique in this table, so
            // at most one entry matches.
            foreach (FlexeraSellFeatureInformation item in _sellfeatureInformations.Values)
            {
                if (item.ITMFeatureID == iTMFeatureID)
                {
                    return item.ID;
                }
            }

            // An empty string means no match, and the converters above test for it.
            return string.Empty;
        }


        public int GetiTMFeatureIDByCPSFeatureID(string featureID)
        {
            foreach (FlexeraSellFeatureInformation item in _sellfeatureInformations.Values)
            {
                // Both sides are trimmed and lowercased, and the comparison also ignores case.
                string fid = item.ID.Trim().ToLower(CultureInfo.CurrentCulture);
                // featureID is trimmed again on every pass. With an empty table the loop never
                // touches it, so even null returns 0.
                string ftId = featureID.Trim().ToLower(CultureInfo.CurrentCulture);
                if (fid.Equals(ftId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return item.ITMFeatureID;
                }
            }

            // 0 means not found; callers here treat only values above 0 as valid.
            return 0;
        }

        #endregion private helper method
    }
}
