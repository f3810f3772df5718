/*
 * Stores diagnostic entries as a list and converts them to and from XML. Writing serializes every
 * entry as a DiagnosticBase element, allowing the derived types Diagnostic and DiagnosticExt.
 * Reading finds the Diagnostics element in the reader's subtree and deserializes each child
 * element by its name, adding the entries in document order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace MIVOTO.Core.Data.Diagnostics
{

	[Serializable()]
	public class DiagnosticList :  List<IDiagnosticBase>, IXmlSerializable
	{
		// Built once: a serializer made with extra types is not cached by XmlSerializer, and
		// each one builds an assembly that is never unloaded.
		private static readonly XmlSerializer DiagnosticBaseSerializer = new XmlSerializer(typeof(DiagnosticBase), new Type[] { typeof(Diagnostic), typeof(DiagnosticExt) });

		//!!---------------------------------------------------
		#region   Constructors
		//---------------------------------------------------
		public DiagnosticList(IEnumerable<IDiagnosticBase> values)
		{
			// AddRange throws ArgumentNullException if values is null.
			AddRange(values);
		}

		public DiagnosticList() : base()
		{
		} 
		#endregion
		//!!---------------------------------------------------
		#region   Public Methods

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		//!!---------------------------------------------------
		public void ReadXml(XmlReader reader)
		{
			//1)
			XPathDocument doc = new XPathDocument(reader.ReadSubtree());

			//2)
			XPathNavigator navigator = doc.CreateNavigator();

			//3)
			if (navigator.MoveToChild("Diagnostics", "") && navigator.MoveToFirstChild())
			{
				//4)
				do
				{
					XmlSerializer serializer;

					// Only elements named Diagnostic or DiagnosticBase are read; any other name
					// ends reading there, keeping the entries already added.
					if (navigator.Name == "Diagnostic")
					{
						serializer = new XmlSerializer(typeof(Diagnostic));
					}
					else if (navigator.Name == "DiagnosticBase")
					{
						// The extra types let the xsi:type attributes written by WriteXml restore
						// Diagnostic and DiagnosticExt entries.
						serializer = DiagnosticBaseSerializer;
					}
					else
					{
						return;
					}

					//5)

					using (MemoryStream ms = new MemoryStream())
					{
						using (StreamWriter sw = new StreamWriter(ms))
						{
							sw.Write(navigator.OuterXml);
							sw.Flush();
							// Flushing and then rewinding are both needed, or Deserialize would
							// start at the stream's end and find no XML.
							ms.Position = 0;

							Add((DiagnosticBase)serializer.Deserialize(ms));
						}
					}
				} while (navigator.MoveToNext());
			}
			try
			{
				if (!navigator.IsEmptyElement)
				{
					reader.ReadEndElement();
				}
			}
			catch { }
		}

		//!!---------------------------------------------------
		public void WriteXml(XmlWriter writer)
		{
			foreach (var value in this)
			{
				// Each entry becomes its own DiagnosticBase element.
				DiagnosticBaseSerializer.Serialize(writer, value);
			}
		}

		#endregion
	}

}
