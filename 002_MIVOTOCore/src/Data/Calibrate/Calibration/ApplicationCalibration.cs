/*
 * Builds an application calibration from a compatibility file and a dictionary of calibration
 * variable values, then reads temperature limits and search records back out of it. The
 * constructor checks its inputs and the part number and walks the variables of the compatibility
 * section named "A". Each variable becomes one or more CalibrationParameter objects, which
 * AddParameter places into a single CalibrationSection. The temperature properties and
 * getSearchItems read from the flattened Parameters list of the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using MIVOTO.Core.PartNumber;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    [XmlRoot("configuration")]
    public sealed class ApplicationCalibration : MIVOTOCalibration
    {
        /// <summary>
        /// Used by XmlSerializer; it sets the same section letter and string as the public
        /// constructor because both are XmlIgnore and never come from the XML.
        /// </summary>
        private ApplicationCalibration() : base(CalibrationEnumType.application)
        {
            VariableSection = "A";
            CalibrationString = "application";
        }

        public ApplicationCalibration(CompatibilityFile compatFile, Dictionary<string, string> calVars, string partNumber)
            : base(CalibrationEnumType.application)
        {
            VariableSection = "A";
            CalibrationString = "application";

            if (compatFile == null) throw new ArgumentNullException("compatFile", "compatFile cannot be null");
            if (calVars == null) throw new ArgumentNullException("calVars", "calVars cannot be null");
            if (string.IsNullOrEmpty(partNumber)) throw new ArgumentNullException("partNumber", "partNumber cannot be null or empty");

            // A null parse result is rejected, and only part numbers of type App are accepted.
            var calPartNumber = CalibrationPartNumber.Parse(partNumber);
            if (calPartNumber == null) throw new ArgumentOutOfRangeException("partNumber", "Part Number is not valid.");
            if (calPartNumber.NumberType != PartNumberType.App) throw new ArgumentOutOfRangeException("partNumber", "Was expecting an A part number.");

            // First throws InvalidOperationException when the compatibility file has no section
            // named "A".
            var variableSection = compatFile.Sections.First(n => n.SectionName == VariableSection);
            Header = new CalibrationHeader(partNumber, "", compatFile.CompatibilityNumber);
            foreach (var variable in variableSection.Variables)
            {
                string value;
                // A vector variable expands to one parameter per element, and every element must
                // be present in calVars or construction fails.
                if (variable.VectorLength > 1)
                {
                    var formatString = MIVOTOConvert.GetVectorFormatString(variable);
                    for (var i = 0; i < variable.VectorLength; i++)
                    {
                        // The lookup key always uses the plain index, e.g. "X[3]". The stored name
                        // formats the index with the string from
                        // MIVOTOConvert.GetVectorFormatString, so the two differ whenever that
                        // format changes how the index is written.
                        var calVarName = variable.VariableNameRaw + "[" + i + "]";
                        var parName = variable.VariableNameRaw + "[" + i.ToString(formatString) + "]";
                        if (calVars.TryGetValue(calVarName, out value))
                        {
                            var parameter = new CalibrationParameter(parName, value);
                            AddParameter(parameter);
                        }
                        else
                        {
                            throw new ArgumentException("Cannot find " + calVarName + " in calibration variables.", "calVars");
                        }
                    }
                    continue;
                }

                var parameterName = variable.VariableNameRaw;
                // Names containing "_LV_" lose their first two characters, e.g. "A_LV_SPEED"
                // becomes "LV_SPEED". The result contains "LV_", so the CalibrationParameter
                // constructor gives it the StandardMIVOTO protocol instead of MAP.
                if (parameterName.Contains("_LV_"))
                {
                    parameterName = parameterName.Substring(2);
                }
                // The compatibility and part number variables are filled from the compatibility
                // file and the parsed part number, so calVars need not contain them.
                if (variable.VariableName.Contains("_Compatibility"))
                {
                    // Parsed as hex and stored in decimal, e.g. "0x1A" or "1A" becomes "26".
                    value = Convert.ToUInt32(compatFile.CompatibilityNumber, 16).ToString();
                }
                else if (variable.VariableName.Contains("_Part_Number"))
                {
                    value = calPartNumber.ValueAsUInt.ToString();
                }
                else if (!calVars.TryGetValue(variable.VariableNameRaw, out value))
                {
                    throw new ArgumentException("Cannot find " + parameterName + " in calibration variables.", "calVars");
                }
                var parameterToAdd = new CalibrationParameter(parameterName, value);
                AddParameter(parameterToAdd);
            }
        }

        /// <summary>
        /// Every parameter goes into the first section. That section is created on the first call
        /// with that parameter's protocol, so the first variable added decides the section's
        /// protocol attribute.
        /// </summary>
        private void AddParameter(CalibrationParameter parameter)
        {
            if (!CalSections.Any())
            {
                CalSections.Add(new CalibrationSection
                {
                    Protocol = parameter.ProtocolType,
                    CalType = CalibrationEnumType.application.ToString()
                });
            }
            CalSections[0].Parameters.Add(parameter);
        }

        /// <summary>
        /// Each limit reads as 0 when its parameter is absent.
        /// </summary>
        public float cacMAX => GetValue("A_CAC_Hi_Temp");

        public float cacMIN => GetValue("A_CAC_Lo_Temp");

        public float wjMAX => GetValue("A_Coolant_Hi_Temp");

        public float wjMIN => GetValue("A_Coolant_Lo_Temp");

        /// <summary>
        /// Yields one element per parameter in the form
        /// &lt;record&gt;&lt;key&gt;name&lt;/key&gt;&lt;float&gt;value&lt;/float&gt;&lt;/record&gt;,
        /// leaving out the checksum, padding, compatibility and part number entries.
        /// </summary>
        public IEnumerable<XElement> getSearchItems()
        {
            try
            {
                return Parameters.Where(n =>
                    n.Name != "A_Checksum"
                    && n.Name != "A_Checksum_Pad"
                    && n.Name != "A_Compatibility"
                    && n.Name != "A_Part_Number")
                    .Select(n => new XElement("record", new XElement("key", n.Name), new XElement("float", n.Value)));
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException raised while building the query gives null instead of a
                // sequence, so callers must handle null.
                return null;
            }
        }

        private float GetValue(string varName)
        {
            // Parameters is rebuilt on each call, and the first exact, ordinal name match is used.
            var parameter = Parameters.FirstOrDefault(n => n.Name.Equals(varName));
            if (parameter == null)
            {
                return 0f;
            }
            // Convert.ToSingle parses with the current culture and throws if the stored value is
            // not numeric.
            return Convert.ToSingle(parameter.Value);
        }
    }
}
