/*
 * Converts between objects of a reference type T and UTF-8 JSON text using
 * DataContractJsonSerializer, so T's data-contract attributes decide the JSON key names. Serialize
 * writes the object to an in-memory stream and decodes those bytes as text. Deserialize rejects
 * null or empty input up front. It wraps any parse failure in a generic exception and keeps the
 * original as the inner exception.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.IO;

namespace API_ControlMode
{
    public class API_JSON<T> where T : class
    {
        public static string Serialize(T instance )
        {  
            //reference：https://msdn.microsoft.com/en-us/library/bb412179.aspx  
            
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));  
            using (var memoryStream = new MemoryStream())  
            {  
                serializer.WriteObject(memoryStream, instance);  
                return Encoding.UTF8.GetString(memoryStream.ToArray());  
            }  
        }  

        public static T Deserialize(string json)
        {
            if(string.IsNullOrEmpty(json))
            {
                // This check sits outside the try block, so its message is never rewrapped as a
                // format error.
                throw new Exception("Json can't empty");
            }

            try
            {
                using ( MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    DataContractJsonSerializer DCJS = new DataContractJsonSerializer(typeof(T));
                        
                    return DCJS.ReadObject(memoryStream) as T;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Json can't convert to Object because it isn't correct format.", e);
            }
        }
    }
}
