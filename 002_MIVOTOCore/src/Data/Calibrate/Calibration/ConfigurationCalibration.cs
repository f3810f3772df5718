/*
 * Builds a configuration calibration from the "C" section of a compatibility file and a dictionary
 * of calibration variable values. The constructor checks its inputs, requires a Config part number
 * and copies the section's variables into a list it can reorder. It then turns each variable into
 * one or more parameters through AddParameter, all in one CalibrationSection, and sets the header
 * last. Apart from the reordering step, variables are handled as in ApplicationCalibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    [Serializable]
    [XmlRoot("configuration")]
    public sealed class ConfigurationCalibration : MIVOTOCalibration
    {
        /// <summary>
        /// Used by XmlSerializer; the section letter and string are XmlIgnore, so they are set
        /// here.
        /// </summary>
        private ConfigurationCalibration() : base(CalibrationEnumType.configuration)
        {
            VariableSection = "C";
            CalibrationString = "configuration";
        }


        public ConfigurationCalibration(CompatibilityFile compatFile, Dictionary<string, string> calVars, string partNumber)
            : base(CalibrationEnumType.configuration)
        {
            VariableSection = "C";
            CalibrationString = "configuration";

            if (compatFile == null) throw new ArgumentNullException("compatFile", "compatFile cannot be null");
            if (calVars == null) throw new ArgumentNullException("calVars", "calVars cannot be null");
            if (string.IsNullOrEmpty(partNumber)) throw new ArgumentNullException("partNumber", "partNumber cannot be null or empty");

            var calPartNumber = CalibrationPartNumber.Parse(partNumber);
            if (calPartNumber == null) throw new ArgumentOutOfRangeException("partNumber", "Part Number is not valid.");
            // Only part numbers of type Config are accepted after a null parse result is rejected.
            if (calPartNumber.NumberType != PartNumberType.Config) throw new ArgumentOutOfRangeException("partNumber", "Was expecting a C part number.");

            // ReSharper disable once PossibleNullReferenceException
            var compats = compatFile.Sections.First(n => n.SectionName == VariableSection).Variables;
            // Copying into a List lets the order change without reordering the compatibility
            // file's own collection.
            var compList = new List<CompatibilityVariable>(compats);

            const string ArbEEPROMVarName = "C_LV_MOTOR_SUPPORTED_VOLTAGE";
            // When calVars holds C_LV_MOTOR_SUPPORTED_VOLTAGE, that variable is moved to the
            // front. This makes it the first parameter passed to AddParameter, so the single
            // section takes its protocol from that parameter.
            if (calVars.ContainsKey(ArbEEPROMVarName))
            {
                var index = compList.FindIndex(x => x.VariableName == ArbEEPROMVarName);
                var arbVoltage = compList[index];
                compList.RemoveAt(index);
                compList.Insert(0, arbVoltage);
            }

            foreach (var variable in compList)
            {
                string value;
                // Each vector element must appear in calVars under the plain-index key, while the
                // stored name uses the formatted index.
                if (variable.VectorLength > 1)
                {
                    var formatString = MIVOTOConvert.GetVectorFormatString(variable);
                    for (var i = 0; i < variable.VectorLength; i++)
                    {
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
                // Removes the first two characters, e.g. "C_LV_MODE" becomes "LV_MODE", which the
                // parameter constructor then treats as StandardMIVOTO.
                if (parameterName.Contains("_LV_"))
                {
                    parameterName = parameterName.Substring(2);
                }
                // These two values come from the compatibility file (hex converted to decimal) and
                // from the parsed part number, not from calVars.
                if (variable.VariableName.Contains("_Compatibility"))
                {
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
            
            // The header is built only after every variable has resolved, from the original
            // partNumber string.
            Header = new CalibrationHeader(partNumber, "", compatFile.CompatibilityNumber);
        }

        /// <summary>
        /// The section is created on the first call with the protocol of that first parameter, and
        /// every parameter is appended to section 0.
        /// </summary>
        private void AddParameter(CalibrationParameter parameter)
        {
            if (!CalSections.Any())
            {
                CalSections.Add(new CalibrationSection
                {
                    Protocol = parameter.ProtocolType,
                    CalType = CalibrationEnumType.configuration.ToString()
                });
            }
            CalSections[0].Parameters.Add(parameter);
        }
    }
}
