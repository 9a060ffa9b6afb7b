/*
 * Two HTTP authentication schemes; Basic is zero and so is the default.
 */
namespace Dalrotix.Common.Configuration
{
    public enum HttpAuthType
    {
        Basic,
        Ntlm
    }
}
