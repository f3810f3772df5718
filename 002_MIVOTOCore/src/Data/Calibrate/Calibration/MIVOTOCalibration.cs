/*
 * Abstract, XML-serializable base for calibrations: a header holding part number, description and
 * compatibility, plus a list of sections that each hold parameters. Derived types fill
 * CalSections, and Parameters flattens them in section order. The indexer,
 * HasZeroBasedVectorNames, NormalizeArrayNames and SetValueInParameters all work on that flattened
 * list, whose elements are the live parameter objects. Nested CalibrationParameter picks its XML
 * element names from its protocol through choice identifiers and defines equality on normalized
 * names and numerically compared values. Static helpers convert objects to and from XElement and
 * load a type from an XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using MIVOTO.Core.Extensions;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    [Serializable]
    [XmlRoot("configuration")]
    public abstract class MIVOTOCalibration
    {
        /// <summary>
        /// AddParameter writes these names through ToString into CalibrationSection.CalType, so
        /// renaming a member changes the serialized text.
        /// </summary>
        public enum CalibrationEnumType
        {
            configuration,
            application,
            BaseSw,
        }

        /// <summary>
        /// Selects a parameter's XML element names: MAP uses name and value, and StandardMIVOTO
        /// uses the lv-prefixed names.
        /// </summary>
        public enum ProtocolEnumType
        {
            StandardMIVOTO,
            MAP
        }

        #region Properties

        /// <summary>
        /// Letter of the compatibility-file section the derived constructors read, e.g. "A" or "C".
        /// </summary>
        [XmlIgnore]
        public string VariableSection { get; internal set; }

        [XmlIgnore]
        public string CalibrationString { get; internal set; }

        /// <summary>
        /// The Header section of the configuration file.
        /// </summary>
        [XmlElement("header")]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public CalibrationHeader Header
        {
            get { return _header; }
            set { _header = value; }
        }

        /// <summary>
        /// The Calibration section of the configuration file.
        /// </summary>
        [XmlElement("calibration")]
        public List<CalibrationSection> CalSections
        {
            get { return _calSections; }
            set { _calSections = value; }
        }

        /// <summary>
        /// Description of the calibration
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            // Description and PartNumber pass through to Header, so they need a non-null Header;
            // the field initializer supplies one.
            get { return Header.Description; }
            set { Header.Description = value; }
        }

        [XmlIgnore]
        public virtual CalibrationPartNumber PartNumber
        {
            get { return Header.PartNumber; }
            set { Header.PartNumber = value; }
        }

        public string CompatibilityNumber
        {
            // Removes every "0x" from the stored compatibility, e.g. "0x1A" gives "1A". The
            // property has no setter, so XmlSerializer does not write it.
            get { return Header.Compatibility.Replace("0x", ""); }
        }

        [XmlIgnore]
        public List<CalibrationParameter> Parameters
        {
            get
            {
                // Built fresh on each access by concatenating each section's parameters in order.
                // The list is new but holds the same parameter objects, so editing an element
                // changes the calibration while adding to or removing from the list does not.
                return CalSections.Aggregate(new List<CalibrationParameter>(), (current, p) => current.Concat(p.Parameters).ToList());
            }
        }

        [XmlIgnore]
        public CalibrationParameter this[string parameterName]
        {
            get
            {
                // Exact, culture-invariant name match that returns the first match, or null when
                // there is none.
                return Parameters.FirstOrDefault(n => n.Name.Equals(parameterName, StringComparison.InvariantCulture));
            }
        }

        public bool HasZeroBasedVectorNames
        {
            get
            {
                // True when any parameter name contains "[0]" anywhere.
                return Parameters.Any(x => x.Name.Contains("[0]"));
            }
        }

        #endregion

        #region Constructor

        private ProtocolEnumType _protocolType;

        private CalibrationEnumType _calibrationType;

        /// <summary>
        /// Field initializers give each instance, including those XmlSerializer creates, a non-null
        /// section list and header.
        /// </summary>
        private List<CalibrationSection> _calSections = new List<CalibrationSection>();

        private CalibrationHeader _header = new CalibrationHeader();

        protected MIVOTOCalibration()
        {
        }

        protected MIVOTOCalibration(CalibrationEnumType type)
        {
            _calibrationType = type;
        }
        #endregion Constructor

        #region calibration methods


        /// <summary>
        /// Serializes the object and returns the result as an XElement
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static XElement GetXElementFromSerialization<T>(Object obj)
        {
            // Serializes obj as type T into a memory stream, rewinds the stream so the reader
            // starts at the beginning, and loads the result as an XElement.
            var serializer = new XmlSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                using (TextWriter writer = new StreamWriter(ms))
                {
                    serializer.Serialize(writer, obj);
                    ms.Position = 0;
                    using (XmlTextReader xmlTextReader = new XmlTextReader(ms))
                    {
                        return XElement.Load(xmlTextReader);
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes the Array names so that one based index values 
        ///    become zero based.
        /// </summary>
        public void NormalizeArrayNames()
        {
            // Only bracketed names take part; when there are none, nothing changes.
            var arrParameters = Parameters.Where(x => x.Name.Contains("[")).ToList();
            if (!arrParameters.Any()) return;

            // Each array is shifted only when its own lowest index is not 0.
            foreach (var array in arrParameters.GroupBy(n => n.Name.Split('[')[0]))
            {
                // Groups by the text before the first '[' and finds each group's lowest index.
                // int.Parse throws if an index is not numeric.
                var min = array.Min(n => int.Parse(n.Name.Split(new[] { "[", "]" }, StringSplitOptions.None)[1]));

                // A group whose lowest index is 1 or more is shifted down by exactly one. For
                // example, "X[1]","X[2]" become "X[0]","X[1]", while "Y[2]","Y[3]" become
                // "Y[1]","Y[2]".
                if (min == 0) continue;//min could be 1

                foreach(var param in array)
                {
                    // The name is set on the shared parameter object, so the change shows in
                    // CalSections.
                    param.Name = NormalizeNameAndIndex(param.Name);
                }
            }
        }

        private string NormalizeNameAndIndex(string name)
        {
            // "X[3]" splits into "X", "3" and "" and becomes "X[2]". Text after ']' is dropped,
            // and leading zeros vanish because the index is reparsed, e.g. "X[03]" becomes "X[2]".
            var split = name.Split(new[] {"[", "]"}, StringSplitOptions.None);
            var baseValue = name;
            if (split.Length > 1)
            {
                baseValue = string.Format("{0}[{1}]", split[0], uint.Parse(split[1]) - 1);
            }
            return baseValue;
        }

        /// <summary>
        /// Generic Method, used to populate the type with the xml data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        internal static T LoadFromXMLFile<T>(string filePath)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (XmlTextReader xmlTextReader = new XmlTextReader(filePath)) //"configuration.xml"
            {
                // Clearing the resolver stops the reader from fetching external resources the
                // document refers to.
                xmlTextReader.XmlResolver = null;
                return (T)serializer.Deserialize(xmlTextReader);
            }
        }

        /// <summary>
        /// Generic Method, used to populate the type with the xml data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
                /// <returns></returns>
        internal static T LoadFromXElement<T>(XElement root)
        {
            var serializer = new XmlSerializer(typeof(T));

            // The element is turned back into text and deserialized as T.
            using (TextReader tr = new StringReader(root.ToString()))
            {
                return (T) serializer.Deserialize(tr);
            }
        }

        /// <summary>
        /// Set values in the Parameters list.
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <param name="varName">Variable name to be set</param>
        internal void SetValueInParameters(string value, string varName)
        {
            // Only the first exact match is updated, and an unknown name is ignored without error.
            var parameter = Parameters.FirstOrDefault(n => n.Name == varName);
            if (parameter != null)
                parameter.Value = value;
        }
        #endregion Calibration Methods

        [Serializable]
        [XmlRoot("parameter")]
        public class CalibrationParameter : IEquatable<CalibrationParameter>
        {
            private MIVOTOCalibration.ProtocolEnumType _protoType;
            // Needed by XmlSerializer.
            // ReSharper disable once UnusedMember.Local
            private CalibrationParameter() { }
            public CalibrationParameter(string name, string value)
            {
                // Any name containing "LV_" is StandardMIVOTO, and all others are MAP.
                _protoType = name.Contains("LV_") ? ProtocolEnumType.StandardMIVOTO : ProtocolEnumType.MAP;
                _name = name;
                // A null value is stored as "0".
                _value = value ?? "0";
                SetChoiceParameters();
            }

            public CalibrationParameter(ProtocolEnumType type, string name, string value, string description)
            {
                _protoType = type;
                _name = name;
                _value = value ?? "0";
                _description = description;
                SetChoiceParameters();
            }

            [XmlIgnore]
            public ProtocolEnumType ProtocolType
            {
                get
                {
                    return _protoType;
                }
                set
                {
                    _protoType = value;
                    // Recomputes the choice fields so the serialized element names follow the new
                    // protocol.
                    SetChoiceParameters();
                }
            }

            /// <summary>
            /// MAP maps to name, value and description, and every other protocol maps to
            /// lvCommandName, lvData and lvCommandDescription.
            /// </summary>
            private void SetChoiceParameters()
            {
                if (_protoType == ProtocolEnumType.MAP)
                {
                    NameType = NameChoiceType.name;
                    ValueType = ValueChoiceType.value;
                    DescriptionType = DescriptionChoiceType.description;
                }
                else
                {
                    NameType = NameChoiceType.lvCommandName;
                    ValueType = ValueChoiceType.lvData;
                    DescriptionType = DescriptionChoiceType.lvCommandDescription;
                }
            }

            /// <summary>
            /// XmlSerializer reads NameType and ValueType to choose the element written for Name
            /// and Value, and sets them from the element it finds when reading.
            /// </summary>
            [XmlIgnore] public NameChoiceType NameType;
            [XmlIgnore]
            public DescriptionChoiceType DescriptionType;
            [XmlIgnore]
            public ValueChoiceType ValueType;

            /// <summary>
            /// Written as lvCommandName or name, depending on NameType.
            /// </summary>
            [XmlChoiceIdentifier("NameType"),XmlElement("lvCommandName"), XmlElement("name")]
            // ReSharper disable once UnusedAutoPropertyAccessor.Global
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    // A null name is stored as an empty string.
                    _name = value ?? string.Empty;
                }
            }
            [XmlChoiceIdentifier("ValueType"), XmlElement("lvData"), XmlElement("value")]
            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }

            [XmlIgnore]
            public string Description
            {
                get
                {
                    return _description;
                }
                set
                {
                    _description = value;
                }
            }

            private string _name = string.Empty;
            private string _value = string.Empty;
            private string _description = string.Empty;

            [XmlIgnore]
            public XElement RawXML
            {
                get
                {
                    // Serializes this parameter anew on every access.
                    return GetXElementFromSerialization<CalibrationParameter>(this);
                }
            }

            public CalibrationParameter Load(XElement rawData)
            {
                // Returns a new parameter parsed from rawData and leaves this instance unchanged.
                return LoadFromXElement<CalibrationParameter>(rawData);
            }

            public void SetValue(string value)
            {
                _value = value;
            }

            /// <summary>
            /// Names must match after NormalizeName. Values are compared numerically with
            /// IsApproximatelyEqualTo when both parse, so "true" matches "1" and "" matches "0.0";
            /// otherwise they are compared by ordinal string equality.
            /// </summary>
            public bool Equals(CalibrationParameter other)
            {
                if (other == null)
                {
                    return false;
                }

                var valEqual = false;

                try
                {
                    double myValue, theirValue;
                    if (TryGetValue(Value, out myValue) && TryGetValue(other.Value, out theirValue))
                    {
                        valEqual = myValue.IsApproximatelyEqualTo(theirValue);
                    }
                    else
                    {
                        valEqual = Value.Equals(other.Value);
                    }
                }
                catch (Exception)
                {
                    // Reached when this Value is null and the other value is not numeric, so
                    // Value.Equals throws; comparing from the other side then returns false.
                    valEqual = other.Value.Equals(Value);
                }

                string normalizedName = NormalizeName(Name);
                return NormalizeName(other.Name).Equals(normalizedName) && valEqual;
            }

            private bool TryGetValue(string val, out double dblVal)
            {
                // Blank text counts as 0 and "true" or "false" in any case as 1 or 0.
                // double.TryParse uses the current culture.
                if (string.IsNullOrWhiteSpace(val))
                {
                    val = "0";
                }

                if (val.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                {
                    val = "0";
                }

                if (val.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                {
                    val = "1";
                }

                return double.TryParse(val, out dblVal);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                var objAsPart = obj as CalibrationParameter;
                if (objAsPart != null)
                {
                    return Equals(objAsPart);
                }

                // Any argument that is not a CalibrationParameter raises InvalidCastException
                // instead of returning false.
                throw new InvalidCastException("The 'obj' argument is not a CalibrationParameter object.");
            }

            public override int GetHashCode()
            {
                double dblVal;
                if (TryGetValue(Value, out dblVal))
                {
                    // Numeric values hash by their parsed double, so "1" and "1.0" with the same
                    // name get the same hash.
                    return (Name.GetHashCode() * 251 + dblVal.GetHashCode()) * 251;
                }

                return (Name.GetHashCode() * 251 + Value.GetHashCode()) * 251;
            }

            private string NormalizeName(string name)
            {
                var split = name.Split(new[] { "[", "]" }, StringSplitOptions.None);
                var baseValue = name;
                if (split.Length > 1)
                {
                    // Rewrites the index without leading zeros and without shifting it, e.g.
                    // "X[007]" becomes "X[7]", so such names compare equal.
                    baseValue = string.Format("{0}[{1}]", split[0], uint.Parse(split[1]));
                }
                return baseValue;
            }

            /// <summary>
            /// SetChoiceParameters never picks None. IncludeInSchema false keeps these enums out of
            /// generated schemas.
            /// </summary>
            [XmlType(IncludeInSchema = false)]
            public enum NameChoiceType
            {
                None,
                lvCommandName,
                name
            }

            [XmlType(IncludeInSchema = false)]
            public enum DescriptionChoiceType
            {
                None,
                lvCommandDescription,
                description
            }
            [XmlType(IncludeInSchema = false)]
            public enum ValueChoiceType
            {
                None,
                lvData,
                value
            }
        }

        /// <summary>
        /// Object for holding the Calibration data in the file.
        /// </summary>
        [Serializable]
        public class CalibrationSection
        {
            /// <summary>
            /// calibrationType and protocol are written as attributes of the calibration element,
            /// and the parameters as repeated parameter elements.
            /// </summary>
            [XmlAttribute("calibrationType")] public string CalType
            {
                get { return _type; }
                set { _type = value; }
            }

            [XmlAttribute("protocol")] public ProtocolEnumType Protocol
            {
                get { return _protocol; }
                set { _protocol = value; }
            }

            [XmlElement("parameter", typeof(CalibrationParameter))]
            public List<CalibrationParameter> Parameters
            {
                get { return _parameters; }
                set { _parameters = value; }
            }

            private List<CalibrationParameter> _parameters = new List<CalibrationParameter>();
            /// <summary>
            /// Stays "application" when the attribute is absent; AddParameter in each derived type
            /// sets it explicitly.
            /// </summary>
            private string _type = "application";
            private ProtocolEnumType _protocol;
        }

        /// <summary>
        /// The Header class of the calibration.
        /// </summary>
        [Serializable]
        public class CalibrationHeader
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public CalibrationHeader()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="partNumber">The Part Number Value</param>
            /// <param name="description">The Description Value</param>
            /// <param name="compatibilityNumber"></param>
            public CalibrationHeader(string partNumber, string description, string compatibilityNumber)
            {
                // The string is parsed into a CalibrationPartNumber here, and the pn element
                // writes it back as text through PartNumberAsString.
                PartNumber = CalibrationPartNumber.Parse(partNumber);
                Description = description;
                Compatibility = compatibilityNumber;
            }
            private CalibrationPartNumber _partNumber;

            private string _description = string.Empty;
            [XmlElement("description")]
            public string Description
            {
                get
                {
                    return _description;
                }
                set
                {
                    _description = value;
                }
            }

            private string _compatibility = string.Empty;
            [XmlElement("compatibility")]
            // ReSharper disable once UnusedAutoPropertyAccessor.Global
            public string Compatibility
            {
                get { return _compatibility; }
                set { _compatibility = value; }
            }

            [XmlElement("pn")]
            public string PartNumberAsString
            {
                // XML holds the part number as text: ToString formats it on write and Parse
                // rebuilds it on read.
                get { return _partNumber.ToString(); }
                set { _partNumber = CalibrationPartNumber.Parse(value); }
            }

            [XmlIgnore]
            public CalibrationPartNumber PartNumber
            {
                get { return _partNumber; }
                set { _partNumber = value; }
            }
        }
    }
}
