/*
 * Declares the contract for a repository of sellable feature items, plus enums for proxy choice,
 * repository source, support message codes and license file kinds. Callers read Items and
 * RepositoryInformation, act on features by string ID, load an entitlement, and convert between
 * string and int feature IDs.
 */
namespace Tetra.FeatureRepository
{
    using System.Collections.Generic;

    public interface ISellFeatureRepository
    {
        SellFeatureItem[] Items { get; }
        Dictionary<string, object> RepositoryInformation { get;} 

        bool Charge(string featureID, int count);
        bool Fetch(string featureID);
        int GetFeatureCount(string featureID);
        bool Reset(string featureID, int count);

        bool LoadEntitlement(string entitlementId);
        /// <summary>
        /// The two ID lookups convert in opposite directions: string to int here, int back to
        /// string below.
        /// </summary>
        int GetiTMFeatureIDByCPSFeatureID(string featureID);

        string GetCPSFeatureIDByiTMId(int iTMFeatureID);
        
    }

    public enum ProxyType
    {
        SelfDefinedProxy = 0,
        SystemProxy = 1
    }

    /// <summary>
    /// Members take implicit values Web = 0, Dongle = 1, Depot = 2, so inserting one earlier
    /// renumbers those after it.
    /// </summary>
    public enum SellFeatureRepositorySource
    {
        Web,
        Dongle,
        Depot
    }
    public enum SupportInformationType
    {
        SP_CONNECT_INITIALIZING = 0,
        SP_CONNECT_TO_FNO_SUCCESSFULLY = 1,
        SP_CONNECT_TO_FNO_FAILED = 2,
        SP_PLEASE_LOAD_ENTITLEMENT = 3,

        SP_RECOVER_FEATURES_FROM_SERVER_NOTICE = 4,
        SP_CPS_IS_RETRIEVING_INFORMATION_FROM_SERVER = 5,
        SP_LOAD_EID_SUCCESS = 6,

        SP_LOAD_EID_FAILED = 7,
        SP_AFTER_LOAD_EID_TIP_ENABLE_SELLING_FEATURE_MANUAL_MODE = 8,
        SP_AFTER_LOAD_EID_TIP_ENABLE_SELLING_FEATURE_AUTO_MODE = 9,

        SP_AFTER_LOAD_EID_TIP_REQUEST_LICENSE_MANUAL_MODE = 10,
        SP_AFTER_LOAD_EID_TIP_REQUEST_LICENSE_AUTO_MODE = 11,

        /// <summary>
        /// Declared out of numeric order, yet values still run 0 to 18 without gaps or repeats.
        /// </summary>
        SP_AFTER_LOAD_EID_TIP_NO_APP_LICENSE = 18,

        SP_LOAD_REQUEST_SUCCESSFULLY_YOU_CAN_LOAD_MORE_OR_START = 12,
        SP_LOAD_REQUEST_FILE_FAILED_PLEASE_CHECK = 13,

        SP_CPS_IS_REQUEST_LICENSE_FROM_SERVER = 14,
        SP_REQUEST_LICENSE_FILE_SUCCESSFULLY = 15,
        SP_REQUEST_LICENSE_FILE_FAILED = 16,
        SP_REQUEST_LICENSE_FILE_ENTOUTER_ERROR = 17
    }

    public enum LicenseFileType
    {
        LicenseCache = 0,
        PendingFeatures = 1
    }
}
