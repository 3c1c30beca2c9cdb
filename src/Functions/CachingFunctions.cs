using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenerativeDesign.Dynamo.Nodes.Functions
{
    public static class CachingFunctions
    {
        // Strings stay strings when read back, even where they look like dates.
        private static readonly JsonSerializerSettings CacheSettings =
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        // Only what round-trips through JSON text: null, strings, booleans, numbers and lists of these.
        public static bool CanInputObjectBeCached(object input)
        {
            switch (input)
            {
                case null:
                case string _:
                case bool _:
                    return true;
                case IList list:
                    return list.Cast<object>().All(CanInputObjectBeCached);
                default:
                    var typeCode = Type.GetTypeCode(input.GetType());
                    return typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal;
            }
        }

        // The node's output under ">" and what it stores under "Cache"; a null input replays the cache.
        public static Dictionary<string, object> Remember(object input, string cache)
        {
            if (input == null)
            {
                return Result(FromJson(JsonConvert.DeserializeObject<JToken>(cache, CacheSettings)), cache);
            }
            return Result(input, CanInputObjectBeCached(input) ? JsonConvert.SerializeObject(input) : cache);
        }

        private static Dictionary<string, object> Result(object output, string cache) =>
            new Dictionary<string, object> { { ">", output }, { "Cache", cache } };

        private static object FromJson(JToken token) =>
            token is JArray array ? array.Select(FromJson).ToList() : ((JValue)token)?.Value;
    }
}
