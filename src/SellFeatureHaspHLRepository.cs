/*
 * Sell feature repository whose counts come from the IHut held in _haspKey. Each feature ID from
 * the packaged file maps to an offset. GetFeatureCount and Fetch pass that offset to _haspKey.Xf,
 * and Fetch, Charge and Reset pass it with a new value to _haspKey.Kf. The instance is created
 * lazily by Repository, and its constructor obtains the IHut before loading the table. Mapping
 * between feature IDs and iTM numbers, and loading entitlements, are not supported.
 */
using System;
using System.Collections.Generic;
using CMT.ResourceManager;
using System.Xml;
using Pritatro.Common.Communication.TetraUtility;


namespace Tetra.FeatureRepository
{
    public sealed class SellFeatureHaspHLRepository : ISellFeatureRepository
    {
        private static string FEATURE_INFO_FILENAME = "feature_info_flexera.xml";
        private static string ROOT_TAG = "FeatureList";
        private static string FEATURE_TAG = "Feature";
        private static string ID_ATTR = "ID";
        private static string FEATURE_NAME_ATTR = "FeatureName";
        private static string OFFSET_ATTR = "Offset";
        /// <summary>
        /// Set on first access to Repository; if the constructor throws, it stays null and the next
        /// access tries again.
        /// </summary>
        private static SellFeatureHaspHLRepository _repository = null;

        /// <summary>
        /// Keyed by ID and filled only during construction, with unique IDs, names and offsets.
        /// </summary>
        private Dictionary<string, HaspSellFeatureInformation> _sellfeatureInformations = new Dictionary<string, HaspSellFeatureInformation>();

        /// <summary>
        /// Held by Fetch and Charge so that their read and write for one offset happen together on
        /// this instance; Reset and GetFeatureCount do not take it.
        /// </summary>
        private readonly Object _locker = new Object();

        public static readonly string HASPID_PROPERTY_NAME = "HaspID";
        public static readonly string HASPVERSION_PROPERTY_NAME = "HaspVersion";
        public static readonly string HASPTYPE_PROPERTY_NAME = "HaspType";

        public static SellFeatureHaspHLRepository Repository
        {
            get
            {
                if (_repository == null)
                {
                    _repository = new SellFeatureHaspHLRepository();
                }
                return _repository;
            }
        }

        /// <summary>
        /// Obtained once in the constructor and used by every count operation and by
        /// RepositoryInformation.
        /// </summary>
        private readonly Tetra.Huts.IHut _haspKey;

        #region ISellFeatureRepository
        public int GetFeatureCount(string featureID)
        {
            // An unknown ID throws ArgumentOutOfRangeException here and in every other count
            // method in this class.
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // The value returned for the feature's offset is passed back unchanged.
            return _haspKey.Xf(_sellfeatureInformations[featureID].Offset);
        }

        public bool Fetch(string featureID)
        {
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            lock (_locker)
            {
                int count = _haspKey.Xf(_sellfeatureInformations[featureID].Offset);
                // Zero writes nothing and reports false.
                if (count == 0) { return false; }   //no enough feature count

                // Any nonzero value, even a negative one, is decremented and written back, so 5
                // becomes 4; int.MinValue throws OverflowException instead of wrapping.
                count = checked(count - 1);
                _haspKey.Kf(_sellfeatureInformations[featureID].Offset, count);
            }

            return true;
        }


        public bool Charge(string featureID, int count)
        {
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // Negative counts throw, while zero is allowed and writes the same value back.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "count is less than 0");
            }

            lock (_locker)
            {
                int leftFeatureCount = _haspKey.Xf(_sellfeatureInformations[featureID].Offset);

                // Example: 5 plus 3 writes 8, while 2147483647 plus 1 throws OverflowException and
                // nothing is written.
                leftFeatureCount = checked(leftFeatureCount + count);

                _haspKey.Kf(_sellfeatureInformations[featureID].Offset, leftFeatureCount);

            }

            return true;
        }

        public bool Reset(string featureID, int count)
        {
            if (!_sellfeatureInformations.ContainsKey(featureID))
            {
                throw new ArgumentOutOfRangeException("featureID");
            }

            // The count is written as given, with no range check and without taking the lock.
            _haspKey.Kf(_sellfeatureInformations[featureID].Offset, count);

            return true;
        }

        public SellFeatureItem[] Items
        {
            get
            {
                // ItmFeatureID is not copied; it would be 0 anyway because this loader never sets
                // it.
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

        public Dictionary<string, object> RepositoryInformation
        {
            get
            {
                try
                {
                    // Same keys and formatting as the depot repository, but read from the IHut
                    // kept since construction rather than a new one.
                    return new Dictionary<string, object>
                    {
                        {Constants.HaspType, _haspKey.Xht()},
                        {Constants.HaspID, _haspKey.Xid().ToString()},
                        {Constants.HaspVersion, _haspKey.Xv().ToString("X4")},
                        {Constants.HaspCreateDate, _haspKey.Xd().ToShortDateString()},
                        {Constants.HaspCof, _haspKey.Xc()}
                    };
                }
                catch (Tetra.Huts.HaspException ex)
                {
                    // The message comes from a localized format string, with the error code as its
                    // argument.
                    throw new InvalidOperationException(string.Format(ResourceServiceSingleton.LanguageResource().GetString("__Functional_SellingFeature_HaspRepository_HaspNotFound_Format"), ex.ErrorCode), ex);
                }
            }
        }
        #endregion ISellFeatureRepository

        #region private methods

        private SellFeatureHaspHLRepository()
        {
            // The IHut must exist before the table loads, so a failure here makes construction
            // fail.
            _haspKey = Tetra.Huts.HutCreator.GetHut(Tetra.Huts.Hv.HIDS_3_2);
            LoadFeatureInformation();
        }

        /// <summary>
        /// load feature information from package
        /// </summary>
        private void LoadFeatureInformation()
        {
            string[] featureInfos = CMT.Tetra.PackManager.PackManagerSingleton.Instance.GetMetadata(
                MetadataType.License, null, FEATURE_INFO_FILENAME, null, null, null);

            // With no metadata the table stays empty, so every count method throws for any ID.
            if (featureInfos.Length == 0)
            {
                return;
            }

            XmlDocument doc = CryptAndZipUtilty.LoadXmlWhenDebugOrUnmixDecompressXml(featureInfos[0]);
            XmlElement rootNode = doc.DocumentElement;

            if (rootNode.Name != ROOT_TAG)
            {
                //the root tag is wrong.
                throw new CCustomException();
            }

            String path = String.Format("/{0}/{1}", ROOT_TAG, FEATURE_TAG);
            // Only Feature elements that are direct children of the FeatureList root are read.
            foreach (XmlNode item in rootNode.SelectNodes(path))
            {
                XmlElement element = item as XmlElement;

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

                int offset;
                // This loader requires a whole-number Offset instead of an iTMFeatureID.
                if (!element.HasAttribute(OFFSET_ATTR) || !int.TryParse(element.GetAttribute(OFFSET_ATTR), out offset))
                {
                    continue;
                }

                // filter out the selling features which have been obsolete.
                bool isObsolete = false;
                // An Obsolete value of true drops the entry; a value that does not parse keeps it.
                if (element.HasAttribute("Obsolete") && bool.TryParse(element.GetAttribute("Obsolete"), out isObsolete) && isObsolete)
                {
                    continue;
                }

                // iTMFeatureID is left at its default of 0.
                HaspSellFeatureInformation itemInfo = new HaspSellFeatureInformation
                {
                    ID = id,
                    Offset = offset,
                    Name = name
                };

                // The first entry wins, and later ones that repeat an ID, name or offset are
                // dropped.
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

                // Unique offsets keep two IDs from passing the same offset to _haspKey.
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

        /// <summary>
        /// Haspky feature repository not support this method,will not be call for haspkey.
        /// </summary>
        /// <param name="featureID"></param>
        /// <returns></returns>
        public int GetiTMFeatureIDByCPSFeatureID(string featureID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// not support in hasp repository
        /// </summary>
        /// <param name="iTMFeatureID"></param>
        /// <returns></returns>
        public string GetCPSFeatureIDByiTMId(int iTMFeatureID)
        {
            throw new NotSupportedException();
        }
        #endregion private methods

    }
}
