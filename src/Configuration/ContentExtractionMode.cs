/*
 * Has a single value, CssPath, which is also the default for ContentExtractionItem.Mode.
 */
namespace Dalrotix.Common.Configuration
{
    public enum ContentExtractionMode
    {
        CssPath
    }
}
