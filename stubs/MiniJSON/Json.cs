// Stand-in for the MiniJSON script: hands JSON on to Newtonsoft.Json, giving back MiniJSON's shapes
// (Dictionary<string, object>, List<object>, long, double, string, bool, null); null on bad input.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
                return Convert(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Objects other than dictionaries, lists, strings, numbers and bools are written as their
        /// public members here, but as their quoted ToString text in MiniJSON.
        /// </summary>
        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JTokenType.Array: return token.Select(Convert).ToList();
                case JTokenType.Integer: return token.Value<long>();
                case JTokenType.Float: return token.Value<double>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.Null: return null;
                default: return token.ToString();
            }
        }
    }
}
