/*
 * Seven values for ContentExtractionItem.Operation; First is zero and is therefore the default.
 */
namespace Dalrotix.Common.Configuration
{
    public enum ContentExtractionOperation
    {
        First,
        FirstFive,
        Last,
        All,
        Count,
        Length,
        Check
    }
}
