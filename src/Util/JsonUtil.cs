using Assets.Plugins.Scripts.Comlib;
using LitJson;

namespace Assets.Plugins.Scripts.Util
{
    public class JsonUtil
    {
        /// <summary>
        /// The key must be there: a missing one is logged as an error.
        /// </summary>
        public const bool jsonNotNull = true;
        /// <summary>
        /// The key may be missing.
        /// </summary>
        public const bool jsonOption = false;

        /// <summary>
        /// The key's value as text; "" when it is missing or null.
        /// </summary>
        public static string GetJsonString(JsonData data, string key, bool flag)
        {
            JsonData value = GetJsonData(data, key, flag);
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// The key's node; null when it is missing or null.
        /// </summary>
        public static JsonData GetJsonData(JsonData data, string key, bool flag)
        {
            if (data != null && data.IsObject && data.ContainsKey(key) && data[key] != null)
            {
                return data[key];
            }
            if (flag == jsonNotNull)
            {
                GLog.Error("json key missing: " + key);
            }
            return null;
        }
    }
}
