/*
 * Holds one controller element's definition and its current value. Everything except Value and
 * IsValid is fixed at construction. ValueToString formats a raw 32-bit reading according to the
 * element's format keyword, handing each case to a MIVOTOConvert helper.
 */
using CSharpFunctionalExtensions;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class ElementInformation
    {
        private readonly int _spaceNumber;
        private readonly int _objectNumber;
        private readonly string _element = string.Empty;
        private string _value = string.Empty;
        private readonly string _dataType = string.Empty;
        private readonly string _format = string.Empty;
        private readonly string _lvCommand = string.Empty;
        private readonly string _referenceName = string.Empty;

        /// <summary>
        /// referenceName may be null: GenerateObjectFromXML in ControllerInformationUtilites passes
        /// null here and -1 as the object number.
        /// </summary>
        public ElementInformation(
            string name,
            string referenceName,
            int spaceNumber,
            int objectNumber,
            string dataType,
            string format,
            string lvCommand)
        {
            _element = name;
            _spaceNumber = spaceNumber;
            _objectNumber = objectNumber;
            _dataType = dataType;
            _format = format;
            _lvCommand = lvCommand;
            _referenceName = referenceName;
        }


        public int ObjectNumber
        {
            get { return _objectNumber; }
        }

        public string RefName
        {
            get { return _referenceName; }
        }


        public string ElementName
        {
            get { return _element; }
        }

        public int SpaceNumber
        {
            get { return _spaceNumber; }
        }

        public string DataType
        {
            get { return _dataType; }
        }

        public string Format
        {
            get { return _format; }
        }

        /// <summary>
        /// The constructor sets neither IsValid nor Value, so a new element starts with IsValid
        /// false and Value empty until callers update them after reading the element.
        /// </summary>
        public bool IsValid { get; set; }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string LabViewCommand
        {
            get { return _lvCommand; }
        }

        /// <summary>
        /// The conversion is chosen by an exact, case-sensitive match on the format string;
        /// "decimal" and "whole" give the same result. Any other format, including one that differs
        /// only in case such as "HEX", returns an empty string instead of throwing.
        /// </summary>
        public string ValueToString(uint value)
        {
            string stringValue = string.Empty;
            switch (_format)
            {
                case "decimal":
                    stringValue = MIVOTOConvert.ToDecimalString(value);
                    break;
                case "whole":
                    stringValue = MIVOTOConvert.ToDecimalString(value);
                    break;
                case "serial":
                    stringValue = MIVOTOConvert.ToSerialNumberString(value);
                    break;
                case "pn":
                    stringValue = MIVOTOConvert.ToStdPartNumberString(value);
                    break;
                case "Apn":
                    stringValue = MIVOTOConvert.ToApplicationPartNumberString(value);
                    break;
                case "Bpn":
                    stringValue = MIVOTOConvert.ToBasePartNumberString(value);
                    break;
                case "Cpn":
                    stringValue = MIVOTOConvert.ToConfigurationPartNumberString(value);
                    break;
                case "Spn":
                    stringValue = MIVOTOConvert.ToSPartNumberString(value);
                    break;
                case "Kpn":
                    stringValue = MIVOTOConvert.ToKPartNumberString(value);
                    break;
                case "hex":
                    stringValue = MIVOTOConvert.ToHexString(value);
                    break;
                default:
                    break;
            }
            return stringValue;
        }

 
    }
}
