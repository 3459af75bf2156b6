namespace UC_GameLibrary
{
    using System;
    using System.CodeDom;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    /// <summary>
    /// Represents a utility class for working with JSON data using the DataContractJsonSerializer.
    /// </summary>
    /// <typeparam name="T">The type of the objects to serialize or deserialize. Must be a reference type.</typeparam>
    public class API_JSON<T> where T : class
    {
        /// <summary>
        /// Serializes the specified object instance into a JSON string.
        /// </summary>
        /// <param name="instance">The object instance to serialize. Cannot be null.</param>
        /// <returns>A string containing the JSON representation of the specified object.</returns>
        public static string Serialize(T instance)
        {
            // Uses the data-contract names such as "NAME" and "KEY", not the CLR property names.
            var jsonSerializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                jsonSerializer.WriteObject(stream, instance);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Deserializes a JSON string into an object of the specified type.
        /// </summary>
        /// <remarks>Ensure the JSON string is properly formatted and matches the structure of type T
        /// to avoid deserialization errors.</remarks>
        /// <param name="json">The JSON string to deserialize. Must not be null or empty.</param>
        /// <returns>An instance of type T representing the deserialized object.</returns>
        /// <exception cref="Exception">Thrown if the JSON string is null, empty, or cannot be deserialized into an object of type T.</exception>
        public static T Deserialize(string json)
        {
            // Rejected before parsing so callers get one exception type for every failure.
            if (string.IsNullOrEmpty(json))
            {
                throw new Exception("Json can't empty");
            }

            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    // If the JSON is valid but has the wrong shape, the "as" cast can give null
                    // instead of throwing.
                    return serializer.ReadObject(ms) as T;
                }
            }
            catch (Exception)
            {
                // The original exception and its message are dropped. Callers only ever see this
                // generic message.
                throw new Exception("Json can't convert to Object because it isn't correct format.");
            }
        }
    }
}
