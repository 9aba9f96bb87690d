/*
 * Lists biometric authentication types numbered one to four, so the default value zero matches no
 * member.
 */
namespace Quavilor.ValnoRia.Authentication.Protocol
{
    public enum SupportedBioAuthType
    {
        /// <summary>
        /// Error
        /// </summary>
        BIO_AUTH_TYPE_NONE = 1,

        BIO_AUTH_TYPE_MULTI = 2,

        BIO_AUTH_TYPE_FINGER = 3,

        BIO_AUTH_TYPE_IRIS = 4
    }
}
