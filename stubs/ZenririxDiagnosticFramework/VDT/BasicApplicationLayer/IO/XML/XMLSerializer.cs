// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads objects from XML with XmlSerializer).
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.BasicApplicationLayer.IO.XML
{
    /// <summary>
    /// Reads an object of a given type from XML. A text that is no such XML gives null.
    /// </summary>
    public static class XMLSerializer
    {
        /// <summary>
        /// Reads the object from an XML file (the encoding declared in the file wins over the
        /// given one).
        /// </summary>
        public static object Deserialize(Type type, string strFilename, Encoding encoding)
        {
            return Deserialize(type, strFilename, true, encoding);
        }

        /// <summary>
        /// Reads the object from a file (bIsFilename) or from the XML text itself.
        /// </summary>
        public static object Deserialize(Type type, string strSource, bool bIsFilename, Encoding encoding)
        {
            try
            {
                if (string.IsNullOrEmpty(strSource))
                {
                    return null;
                }
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                XmlSerializer serializer = new XmlSerializer(type);
                if (bIsFilename)
                {
                    if (!File.Exists(strSource))
                    {
                        return null;
                    }
                    using (StreamReader stream = new StreamReader(strSource, encoding ?? Encoding.UTF8, true))
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        return serializer.CanDeserialize(reader) ? serializer.Deserialize(reader) : null;
                    }
                }
                using (StringReader text = new StringReader(strSource))
                using (XmlReader reader = XmlReader.Create(text, settings))
                {
                    return serializer.CanDeserialize(reader) ? serializer.Deserialize(reader) : null;
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return null;
            }
        }
    }
}
