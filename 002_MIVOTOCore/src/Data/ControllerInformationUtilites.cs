using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MIVOTO.Core.Data
{
    /// <summary>
    /// Builds controller information objects from the parameter definition XML file.
    /// </summary>
    public static class ControllerInformationUtilites
    {
        /// <summary>
        /// Creates an instance of ControllerInformationObject from the supplied xml file contents.
        /// </summary>
        /// <param name="filePath">The path to the xml file with the exact controller information.</param>
        /// <returns>A newly created instance of ControllerInformationObject; its category list is empty if the file does not exist.</returns>
        public static ControllerInformationObject GenerateObjectFromXML(string filePath)
        {
            var categories = new List<CategoryInformation>();

            // A missing file is not an error; the result then holds an empty category list.
            if (File.Exists(filePath))
            {
                // Every element lookup must carry this namespace, otherwise Element returns null
                // and reading Value throws.
                XNamespace nS = "http://tempuri.org/ControllerInformationSchema.xsd";
                // Each Category needs categoryName, objectNumber, security and Elements children;
                // a missing child or a non-numeric value throws while loading. The object number
                // is passed as -1 and the reference name as null, since the file supplies neither
                // per element.
                categories = XElement.Load(filePath).Elements(nS + "Category").Select(n =>
                    new CategoryInformation(n.Element(nS + "categoryName").Value,
                        Convert.ToInt32(n.Element(nS + "objectNumber").Value),
                        Convert.ToByte(n.Element(nS + "security").Value),
                            n.Element(nS + "Elements")
                                .Elements(nS + "element")
                                .Select(m => new ElementInformation(
                                                    m.Element(nS + "elementString").Value,
                                                    null,
                                                    Convert.ToInt32(m.Element(nS + "spaceNumber").Value),
                                                    -1,
                                                    m.Element(nS + "dataType").Value,
                                                    m.Element(nS + "format").Value,
                                                    m.Element(nS + "labviewCmd").Value)).ToList())).ToList();
            }

            return new ControllerInformationObject(categories);
        }
    }
}
