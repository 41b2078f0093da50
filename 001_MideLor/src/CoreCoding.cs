using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MideLor
{
    /// <summary>
    /// JSON and text encodings of the core (Newtonsoft.Json).
    /// </summary>
    public static class CoreCoding
    {
        public static string SerializeToJson(object Data)
        {
            return JsonConvert.SerializeObject(Data);
        }

        public static T DeserializeFromJson<T>(string Json)
        {
            return JsonConvert.DeserializeObject<T>(Json);
        }

        /// <summary>
        /// True when the text parses as JSON of type T.
        /// </summary>
        public static bool IsValidJson<T>(string Json)
        {
            if (string.IsNullOrWhiteSpace(Json))
            {
                return false;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(Json) != null;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Converts a value read from a JSON reply (JObject, JArray, a JSON string or a plain
        /// object) into T.
        /// </summary>
        public static T Convert<T>(object Data)
        {
            if (Data == null)
            {
                return default(T);
            }
            if (Data is T typed)
            {
                return typed;
            }
            if (Data is string text)
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            return JToken.FromObject(Data).ToObject<T>();
        }

        public static string Base64Encode(string Plain_Text)
        {
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(Plain_Text ?? ""));
        }

        /// <summary>
        /// True when URL encoding would change the text (it holds separators or entities).
        /// </summary>
        public static bool NeedsURLEncoding(string Text)
        {
            return Text != null && WebUtility.UrlEncode(Text) != Text;
        }
    }
}
