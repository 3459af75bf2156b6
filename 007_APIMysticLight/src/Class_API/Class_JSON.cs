/*
 * Converts objects to and from UTF-8 JSON text with DataContractJsonSerializer.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Class_API
{
    public static class Class_JSON<T> where T : class
    {
        /// <summary>
        /// Set_LED_Style uses this to build the text sent after "SyncToLights|".
        /// </summary>
        public static string Serialize(T instance)
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            using (var ms = new System.IO.MemoryStream())
            {
                ser.WriteObject(ms, instance);
                return Encoding.UTF8.GetString(ms.ToArray());
            }

        }

        /// <summary>
        /// Null or empty input throws "Json can't be empty."; a parse failure is rethrown as a
        /// plain Exception whose message ends with the original exception's text.
        /// </summary>
        public static T Deserialize(string json)
        {
            if (!String.IsNullOrEmpty(json))
            {
                try
                {
                    using (var ms = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(json)))
                    {
                        var ser = new DataContractJsonSerializer(typeof(T));
                        object obj = ser.ReadObject(ms);
                        return obj as T;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Json can't convert to object because it isn't correct format. : " + ex.ToString());
                }
            }
            else
            {
                throw new Exception("Json can't be empty.");
            }
        }
    }
}
