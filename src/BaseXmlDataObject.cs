using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dratalor.API
{
    /// <summary>
    /// XmlSerializer round trip shared by the data classes that travel as XML text.
    /// </summary>
    public abstract class BaseXmlDataObject<T>
    {
        /// <summary>
        /// The text is sent inside a parameter, not as a file, so its declaration can be left out.
        /// </summary>
        public static string SerializeAsXML(T value, bool omitXmlDeclaration)
        {
            var settings = new XmlWriterSettings() { OmitXmlDeclaration = omitXmlDeclaration };
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    new XmlSerializer(typeof(T)).Serialize(xmlWriter, value);
                }
                return stringWriter.ToString();
            }
        }

        public static T DeSerializeFromXML(string xml, bool ignoreWhitespace)
        {
            var settings = new XmlReaderSettings() { IgnoreWhitespace = ignoreWhitespace };
            using (var xmlReader = XmlReader.Create(new StringReader(xml), settings))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(xmlReader);
            }
        }
    }
}
