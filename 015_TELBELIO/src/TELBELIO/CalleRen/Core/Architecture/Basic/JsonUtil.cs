/*
 * Thin wrappers over Json.NET's JsonConvert using its default settings, limited to reference
 * types.
 */
using Newtonsoft.Json;
using System;

namespace TELBELIO.CalleRen.Core.Architecture.Basic
{
    public class JsonUtil
    {
        public static T Deserialize<T>(String content) where T : class
        {
            return JsonConvert.DeserializeObject<T>(content);
        }

        public static String Serialize<T>(T obj) where T : class
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
