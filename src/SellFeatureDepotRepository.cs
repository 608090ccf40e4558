/*
 * Depot-role sell feature repository. It reads the same packaged feature file as the Flexera
 * repository into a table of HaspSellFeatureInformation keyed by ID, holding offset and iTM
 * number. Count operations only check the ID, plus a positive count for Charge and Reset, and
 * change nothing; GetFeatureCount returns a fixed value. RepositoryInformation obtains a new IHut
 * from HutCreator on each read. The single instance is created by the static initializer, so
 * loading runs when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CMT.ResourceManager;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using Pritatro.Common.Communication.TetraUtility;


namespace Tetra.FeatureRepository
{
    /// <summary>
    /// A row of the feature table, shared by the depot and HaspHL repositories; the HaspHL loader
    /// leaves iTMFeatureID at its default of 0.
    /// </summary>
    internal struct HaspSellFeatureInformation
    {
        internal string ID { get; set; }
        internal string Name { get; set; }
        /// <summary>
        /// ValidateItem keeps offsets unique within each table.
        /// </summary>
        internal int Offset { get; set; }

        internal int iTMFeatureID { get; set; }
    }

    public sealed class SellFeatureDepotRepository : ISellFeatureRepository
    {
        private Dictionary<string, HaspSellFeatureInformation> _sellfeatureInformations = new Dictionary<string, HaspSellFeatureInformation>();
        private static string FEATURE_INFO_FILENAME = "feature_info_flexera.xml";
        private const string HASPID_PROPERTY_NAME = "HaspID";
        private const string HASPVERSION_PROPERTY_NAME = "HaspVersion";
        private const string HASPTYPE_PROPERTY_NAME = "HaspType";
        private const string ITM_FEATURE_ID = "iTMFeatureID";

        /// <summary>
        /// Created eagerly by the static initializer. If loading throws, the failure surfaces as
        /// TypeInitializationException and the class cannot be used afterwards.
        /// </summary>
        private static SellFeatureDepotRepository _repository = new SellFeatureDepotRepository();

        public static SellFeatureDepotRepository Repository
        {
            get
            {
                return _repository;
            }
        }


        #region ISellFeatureRepository
        /// <summary>
        /// Gets the feature count
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns>available feature count, MAXVALUE - 1</returns>
        public int GetFeatureCount(string featureID)
        {
            // An unknown ID throws instead of returning 0, unlike in the Flexera repository.
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // Every known ID gets the same fixed value, and nothing is read or stored.
            return 65534;//MAX -1
        }

        /// <summary>
        /// This method verify if the specified feature(featureID) is exist, do NOTHING
        /// </summary>
        /// <param name="featureID">selling feature</param>
        /// <returns>ture if success;false if error occured</returns>
        public bool Fetch(string featureID)
        {
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // Nothing is consumed, so a known ID always succeeds.
            return true;
        }

        /// <summary>
        ///  charge a quantity of the specified feature
        /// </summary>
        /// <param name="featureID">selling feature information</param>
        /// <param name="count">the quantity of the feature to charge</param>
        /// <returns>true if success;false if error occured</returns>
        public bool Charge(string featureID, int count)
        {
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // A count of zero or less is rejected, but a valid count changes nothing.
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            return true;
        }

        /// <summary>
        /// This method verify if the specified feature(featureID) is exist, do NOTHING
        /// </summary>
        /// <param name="featureID">selling feature</param>
        /// <param name="count">not used</param>
        /// <returns>ture if success;false if error occured</returns>
        public bool Reset(string featureID, int count)
        {
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // Reset also requires a positive count, although the count is not used otherwise.
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            return true;
        }

        public SellFeatureItem[] Items
        {
            get
            {
                // Only ID and Name are copied, so ItmFeatureID stays 0 in the returned items.
                SellFeatureItem[] items = new SellFeatureItem[_sellfeatureInformations.Keys.Count];

                int index = 0;
                foreach (string key in _sellfeatureInformations.Keys)
                {
                    items[index].ID = _sellfeatureInformations[key].ID;
                    items[index].Name = _sellfeatureInformations[key].Name;

                    index++;
                }
                return items;
            }
        }

        /// <summary>
        /// Gets the hardkey information
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public Dictionary<string, object> RepositoryInformation
        {
            get
            {
                try
                {
                    var result = new Dictionary<string, object>();
                    // A new IHut is obtained each time this property is read.
                    Tetra.Huts.IHut haspKey = Tetra.Huts.HutCreator.GetHut(Tetra.Huts.Hv.HIDS_3_6);
                    result.Add(Constants.HaspType, haspKey.Xht());
                    result.Add(Constants.HaspID, haspKey.Xid().ToString());
                    // Formatted as at least four uppercase hex digits, so 18 becomes 0012.
                    result.Add(Constants.HaspVersion, haspKey.Xv().ToString("X4"));
                    // Short date in the current culture's format.
                    result.Add(Constants.HaspCreateDate, haspKey.Xd().ToShortDateString());
                    result.Add(Constants.HaspCof, haspKey.Xc());

                    return result;
                }
                catch (Tetra.Huts.HaspException ex)
                {
                    // HaspException becomes InvalidOperationException carrying its error code;
                    // other exception types pass through unchanged.
                    throw new InvalidOperationException(string.Format("Hasp is not found or invalid. Reference code [{0}]. ", ex.ErrorCode), ex);
                }
            }
        }

        #endregion ISellFeatureRepository

        #region private helper method

        private SellFeatureDepotRepository()
        {
            LoadFeatureInformation();
        }

        /// <summary>
        /// load feature information from package
        /// </summary>
        private void LoadFeatureInformation()
        {
            string[] featureInfos = CMT.Tetra.PackManager.PackManagerSingleton.Instance.GetMetadata(
                MetadataType.License,
                null, FEATURE_INFO_FILENAME, null, null, null);
            XmlDocument doc = CryptAndZipUtilty.LoadXmlWhenDebugOrUnmixDecompressXml(featureInfos[0]);
            XmlElement rootNode = doc.DocumentElement;

            if (rootNode.Name != "FeatureList")
            {

                //the root tag is wrong.
                throw new CCustomException();
            }

            // GetElementsByTagName finds Feature elements at any depth below the root, not only
            // direct children.
            foreach (XmlNode item in rootNode.GetElementsByTagName("Feature"))
            {
                XmlElement element = item as XmlElement;
                // A missing FeatureName or ID reads as an empty string and is then rejected by
                // ValidateItem.
                string name = element.GetAttribute("FeatureName");
                string id = element.GetAttribute("ID");
                int offset;
                int itmFeatureId;
                // An entry needs a whole-number Offset and iTMFeatureID; this loader does not look
                // at the Obsolete attribute.
                if (!int.TryParse(element.GetAttribute("Offset"), out offset))
                {
                    continue;
                }
                if (!element.HasAttribute(ITM_FEATURE_ID) || !int.TryParse(element.GetAttribute(ITM_FEATURE_ID), out itmFeatureId))
                {
                    continue;
                }

                HaspSellFeatureInformation itemInfo = new HaspSellFeatureInformation
                {
                    ID = id,
                    Offset = offset,
                    Name = name,
                    iTMFeatureID = itmFeatureId
                };
                // The first entry wins for each ID, name and offset.
                if (ValidateItem(_sellfeatureInformations, itemInfo))
                {
                    _sellfeatureInformations.Add(id, itemInfo);
                }
            }
        }

        private bool ValidateItem(Dictionary<string, HaspSellFeatureInformation> featureList, HaspSellFeatureInformation newFeatureInformation)
        {
            if (string.IsNullOrEmpty(newFeatureInformation.ID) || string.IsNullOrEmpty(newFeatureInformation.Name))
            {
                return false;
            }

            if (featureList.ContainsKey(newFeatureInformation.ID))
            {
                return false;
            }

            // the information is valid if the name and offset is never used.
            foreach (HaspSellFeatureInformation info in featureList.Values)
            {
                if (newFeatureInformation.Name == info.Name)
                {
                    return false;
                }

                // Uniqueness here covers the offset, not the iTM number, so two entries may share
                // an iTM number; GetCPSFeatureIDByiTMId then returns whichever is enumerated
                // first.
                if (newFeatureInformation.Offset == info.Offset)
                {
                    return false;
                }
            }

            return true;
        }

        public bool LoadEntitlement(string entitlementId)
        {
            // Entitlements are handled only by the Flexera repository.
            throw new NotSupportedException();
        }

        public int GetiTMFeatureIDByCPSFeatureID(string featureID)
        {
            foreach (HaspSellFeatureInformation item in _sellfeatureInformations.Values)
            {
                // Trimmed, lowercased and compared ignoring case; returns 0 when nothing matches.
                if (item.ID.Trim().ToLower(CultureInfo.CurrentCulture).Equals(featureID.Trim().ToLower(CultureInfo.CurrentCulture), StringComparison.InvariantCultureIgnoreCase))
                {
                    return item.iTMFeatureID;
                }
            }

            return 0;
        }

        public string GetCPSFeatureIDByiTMId(int iTMFeatureID)
        {
            foreach (HaspSellFeatureInformation item in _sellfeatureInformations.Values)
            {
                if (item.iTMFeatureID == iTMFeatureID)
                {
                    return item.ID;
                }
            }

            return string.Empty;
        }

        #endregion private helper method
    }
}
