/*
 * Converts objects to and from XML strings with XmlSerializer for a given type. Serialize builds
 * on SerializeToBytes and decodes the resulting bytes as UTF-8.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Text;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class XMLSerializer { 
        public static object Deserialize(String data, Type type)
        {
            StringReader reader = new StringReader(data);
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are refused and no resolver is set, so the input cannot pull in external
            // entities or documents.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            Object result;
            using (XmlReader xmlReader = XmlReader.Create(reader, settings))
            {
                result = new XmlSerializer(type).Deserialize(xmlReader);
            }
            reader.Close();
            return result;
        }

        public static String Serialize(object obj, Type type)
        {
            byte[] bytes = SerializeToBytes(obj, type);
            return Encoding.UTF8.GetString(bytes);
        }

        public static byte[] SerializeToBytes(Object obj, Type type)
        {
            MemoryStream stream = new MemoryStream();
            new XmlSerializer(type).Serialize(stream, obj);
            // Rewinds the stream so the whole serialized output is copied into the array.
            stream.Position = 0;
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Close();
            return bytes;
        }

    }
}
