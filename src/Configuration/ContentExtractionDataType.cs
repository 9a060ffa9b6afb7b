/*
 * Five data kinds that can be chosen through ContentExtractionItem.Data; Text is zero, so new
 * items default to it.
 */
namespace Dalrotix.Common.Configuration
{
    public enum ContentExtractionDataType
    {
        Text,
        InnerHtml,
        Attribute,
        Regex,
        OuterHtml
    }
}
