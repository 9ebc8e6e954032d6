// Stand-in for Facebook.MiniJSON (shipped with the Facebook SDK for Unity), written for this project:
// not the real SDK. Parsing is handed on to Newtonsoft.Json; values come back the way MiniJSON
// gives them: objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long,
// other numbers as double, and string, bool or null.

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text; null when the text is null or not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.Load(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
                    return Convert(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dict[property.Name] = Convert(property.Value);
                    }
                    return dict;

                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(Convert(item));
                    }
                    return list;

                case JTokenType.Integer:
                    object whole = ((JValue)token).Value;
                    if (whole is long)
                    {
                        return whole;
                    }
                    // Too big for a long (a BigInteger): a double, as MiniJSON falls back to.
                    return double.Parse(whole.ToString(), CultureInfo.InvariantCulture);

                case JTokenType.Float:
                    return System.Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);

                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;

                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;

                default:
                    // Strings, and anything else Newtonsoft may hand over, as text.
                    object value = ((JValue)token).Value;
                    return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
