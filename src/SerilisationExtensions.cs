/*
 * JSON helpers over Newtonsoft. A null object becomes a null string rather than "null", and a
 * null, empty or whitespace string becomes default(T) instead of being parsed.
 */
using Newtonsoft.Json;

namespace SelmeNex.DeviceCheck
{
    public static class SerilisationExtensions
    {
        public static string ToJson<T>(this T obj)
        {
            return obj != null ? JsonConvert.SerializeObject(obj) : null;
        }

        public static T FromJson<T>(this string jsonObj)
        {
            return string.IsNullOrWhiteSpace(jsonObj)
                ? default(T)
                : JsonConvert.DeserializeObject<T>(jsonObj);
        }
    }
}
