/*
 * Six output formats for ContentExtractionItem.Format; Text is zero and is therefore the default.
 */
namespace Dalrotix.Common.Configuration
{
    public enum ContentExtractionFormat
    {
        Text,
        Number,
        Decimal,
        Email,
        Telephone,
        Url
    }
}
