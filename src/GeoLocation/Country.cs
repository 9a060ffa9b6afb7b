/*
 * Pairs a country's display name with its code; both start null.
 */
namespace Dalrotix.Common.GeoLocation
{
    public class Country
    {
        public string Name { get; set; }

        public string Code { get; set; }
    }
}
