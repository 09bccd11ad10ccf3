/*
 * Wraps XML and JSON parsing so callers can check for failure instead of catching exceptions. The
 * Try methods print the exception to the console and return false or null, while CreateObject
 * prints and then rethrows. The two XmlDocument extensions map XML onto objects by converting the
 * root element to JSON with Json.NET, then deserializing or populating from that JSON.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace InstrumentManager.Core.Utilities
{
    public static class SerializationService
    {
        public static bool TryDeserializeXml<T>(Stream source, out T result)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                result = (T)xmlSerializer.Deserialize(source);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // On failure, result is the default of T, which is null for reference types.
                result = default;
                return false;
            }
        }

        public static bool TryDeserializeJson<T>(string json, out T result)
        {
            try
            {
                result = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                result = default;
                return false;
            }
        }

        public static XmlDocument TryConvertToXmlDocument(Stream source)
        {
            try
            {
                // A null XmlResolver stops Load from resolving external DTDs or entities.
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(source);
                return doc;
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        public static bool PopulateObject<T>(this XmlDocument doc, T destination) where T: class
        {
            try
            {
                // The true argument omits the root element from the JSON, so properties map to its
                // children; <Cfg><Port>5</Port></Cfg> becomes {"Port":"5"}.
                JsonConvert.PopulateObject(JsonConvert.SerializeXmlNode(doc.DocumentElement, Newtonsoft.Json.Formatting.None, true), destination);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        public static T CreateObject<T>(this XmlDocument doc) where T : class, new()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeXmlNode(doc.DocumentElement, Newtonsoft.Json.Formatting.None, true));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
