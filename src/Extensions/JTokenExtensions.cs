/*
 * Adds ToObject overloads to Newtonsoft JSON tokens that take either a camelCase flag or
 * ready-made serializer settings. With the flag false, the call goes to Newtonsoft's own
 * ToObject<T>() and its default serializer. With the flag true, settings with a camel-case name
 * resolver and ignored nulls are built and passed to the settings overload at the end.
 */
using Newtonsoft.Json.Linq;

namespace Dalrotix.Common.Extensions
{
    public static class JTokenExtensions
    {
        /// <summary>
        /// The JArray and JObject overloads are chosen when the static type is that subclass, and
        /// they behave the same as the JToken one.
        /// </summary>
        public static T ToObject<T>(this JArray array, bool camelCase)
        {
            if (camelCase)
            {
                // JToken has no instance ToObject that takes JsonSerializerSettings, so this call
                // binds to the settings extension below. Ignoring nulls means a JSON null leaves
                // the target member at its initial value, such as the empty-string defaults of
                // ContentExtractionItem.
                return array.ToObject<T>(new Newtonsoft.Json.JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                });
            }

            return array.ToObject<T>();
        }

        public static T ToObject<T>(this JObject token, bool camelCase)
        {
            if (camelCase)
            {
                return token.ToObject<T>(new Newtonsoft.Json.JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                });
            }

            return token.ToObject<T>();
        }

        public static T ToObject<T>(this JToken token, bool camelCase)
        {
            if (camelCase)
            {
                return token.ToObject<T>(new Newtonsoft.Json.JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                });
            }

            return token.ToObject<T>();
        }

        /// <summary>
        /// Builds a new serializer from the settings on every call and hands it to JToken's
        /// instance ToObject&lt;T&gt;(JsonSerializer).
        /// </summary>
        public static T ToObject<T>(this JToken token, Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings)
        {
            var serialiser = Newtonsoft.Json.JsonSerializer.Create(jsonSerializerSettings);
            return token.ToObject<T>(serialiser);
        }
    }
}
