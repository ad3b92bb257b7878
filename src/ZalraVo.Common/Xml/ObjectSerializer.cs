/*
 * Converts objects to and from XML with XmlSerializer, either as strings or as UTF-8 files. The
 * static helpers build a fresh string serializer for each call, while the generic classes keep one
 * XmlSerializer per instance for reuse.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace ZalraVo.Common.Xml
{
    public static class ObjectSerializer
    {
        public static string ToXmlString<T>(T obj)
        {
            var serializer = new XmlToStringSerializer<T>();

            return serializer.Serialize(obj);
        }

        public static T FromXmlString<T>(string xml)
        {
            var serializer = new XmlToStringSerializer<T>();

            return serializer.Deserialize(xml);
        }
    }
    
    public class XmlToFileSerializer<T>
    {
        private static readonly Encoding serializationEncoding = Encoding.UTF8;

        private System.Xml.Serialization.XmlSerializer innerSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof(T));

        public T Deserialize(string fileName)
        {
            using (var reader = new System.IO.StreamReader(fileName, serializationEncoding))
            {
                return (T) innerSerializer.Deserialize(reader);
            }
        }

        public void Serialize(T obj, string fileName)
        {
            // Passing false overwrites any existing file instead of appending, and the same UTF-8
            // encoding is used when reading it back.
            using (var writer = new System.IO.StreamWriter(fileName, false, serializationEncoding))
            {
                innerSerializer.Serialize(writer, obj);
            }
        }
    }

    public class XmlToStringSerializer<T>
    {
        private System.Xml.Serialization.XmlSerializer innerSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof(T));

        public T Deserialize(string value)
        {
            // XmlSerializer.Deserialize throws InvalidOperationException when the text is not
            // valid XML for T.
            using (var reader = new System.IO.StringReader(value))
            {
                return (T) innerSerializer.Deserialize(reader);
            }
        }

        public string Serialize(T obj)
        {
            var strBuilder = new StringBuilder();

            // The writer is disposed before the builder is read, so all buffered output has been
            // flushed into it.
            using (var writer = System.Xml.XmlWriter.Create(strBuilder))
            {
                innerSerializer.Serialize(writer, obj);
            }

            return strBuilder.ToString();
        }
    }
}
