// Stand-in for the maker's tools library serialization (PSSToolsLibrarySerialization): settings
// objects to and from XML text with XmlSerializer.
using System;
using System.IO;
using System.Xml.Serialization;

namespace PSSToolsLibrarySerialization
{
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// An empty or unreadable text gives a new default instance.
        /// </summary>
        public static T Deserialize<T>(string text) where T : new()
        {
            if (string.IsNullOrEmpty(text))
            {
                return new T();
            }

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(text))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                return new T();
            }
        }
    }
}
