// Replacement for the maker's constants library, which cannot be had: the licence error codes
// whose names key the language strings.
namespace Tetra.Functional.Constants
{
    public enum TetraLicenseErrCode
    {
        ERR_OUT_OF_LICENSE,
        ERR_LICENSE_FILE_NOT_EXIST,
        ERR_CPSA_NOT_ACTIVATED,
        ERR_SERVER_NOT_AVAILABLE,
        ERR_CPSALICENSE_EXPIRED,
        ERR_UNSUCCESSFUL_L2_REQUEST
    }
}
