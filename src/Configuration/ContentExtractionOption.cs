/*
 * Three options, Auto, Dom and Off; Auto is zero, so an unset field holds it.
 */
namespace Dalrotix.Common.Configuration
{
    public enum ContentExtractionOption
    {
        Auto,
        Dom,
        Off
    }
}
