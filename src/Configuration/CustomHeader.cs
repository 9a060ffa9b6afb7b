/*
 * Name and value of one extra request header; both strings start null.
 */
using Newtonsoft.Json.Linq;
using Dalrotix.Common.Extensions;

namespace Dalrotix.Common.Configuration
{
    public class CustomHeader
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
