/*
 * Static helpers that read XML files into XElement trees or deserialized objects, turn objects
 * into XElement trees through XmlSerializer, and save trees as files. Load chains LoadXml and
 * LoadFromXElement, while LoadFromXMLFile deserializes straight from the file stream. The caller
 * owns any stream returned by LoadFileToStream.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace MIVOTO.Core
{
    public class XmlUtility
    {
        public static XElement LoadXml(string filePath)
        {
            Stream stream = null;

            try
            {
                stream = LoadFileToStream(filePath);

                using (var sr = new StreamReader(stream))
                {
                    // Once the StreamReader owns the stream, disposing the reader closes it, so
                    // clearing the local keeps the finally block from disposing it again; if the
                    // StreamReader constructor throws, the finally block still closes the file.
                    stream = null;
                    // The whole file is read into a string before parsing.
                    return XElement.Parse(sr.ReadToEnd());
                }
            }
            finally
            {
                stream?.Dispose();
            }
        }

        public static Stream LoadFileToStream(string filePath)
        {
            // Opens the file read-only; a missing file throws FileNotFoundException.
            return new FileStream(filePath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// T picks the serializer while obj is untyped, so obj must be a T or XmlSerializer throws
        /// InvalidOperationException.
        /// </summary>
        public static XElement GetXElementFromSerialization<T>(object obj)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (var memStm = new MemoryStream())
            {
                using (var tw = new StreamWriter(memStm))
                {
                    serializer.Serialize(tw, obj);
                    // Rewinds the buffer so the reader starts at the beginning of the serialized
                    // text.
                    memStm.Position = 0;
                    using (XmlTextReader xtr = new XmlTextReader(memStm))
                    {
                        return XElement.Load(xtr, LoadOptions.None);
                    }
                }
            }
        }

        public static T LoadFromXMLFile<T>(string filePath)
        {
            using (Stream stream = LoadFileToStream(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                using (XmlTextReader xtr = new XmlTextReader(stream))
                {
                    // With no resolver, external resources referenced by the document, such as a
                    // DTD, are not fetched.
                    xtr.XmlResolver = null;
                    return (T)serializer.Deserialize(xtr);
                }
            }
        }

        public static T LoadFromXElement<T>(XElement root)
        {
            var serializer = new XmlSerializer(typeof(T));
            // The element is turned back into text, and its root must match what the serializer
            // for T expects.
            using (TextReader tr = new StringReader(root.ToString()))
            {
                return (T)serializer.Deserialize(tr);
            }
        }

        public static T Load<T>(string filePath)
        {
            return LoadFromXElement<T>(LoadXml(filePath));
        }

        public static void SaveAsXml(string filePath, XElement rawXmlContent)
        {
            // Every saved document gets a fixed xml-stylesheet processing instruction ahead of the
            // content.
            var styleSheet = new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"\\\\fileserver.example\\StyleSheets\\configuration2.xslt\"");

            var doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), styleSheet, rawXmlContent);

            // XDocument.Save creates the file at filePath, or overwrites it if it exists.
            doc.Save(filePath);
        }
    }
}
