/*
 * Adds an XML-serialized Status element to DiagnosticBase, created non-null by default.
 */
using System;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Diagnostics
{
    [Serializable]
    [XmlRoot]
    public class Diagnostic : DiagnosticBase
    {
        [XmlElement]
        public Status Status { get; set; } = new Status();
    }
}
