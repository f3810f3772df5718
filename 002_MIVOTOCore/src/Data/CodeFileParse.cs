using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.Data
{
    /// <summary>
    /// Parsing runs in the constructor, so a missing file throws FileNotFoundException at
    /// construction time.
    /// </summary>
    public class CodeFileParse
    {
        #region Constructors

        public CodeFileParse(string fileName, MapFile mapFile)
        {
            _fileName = fileName;
            _mapFile = mapFile;

            Initialize();

            Parse();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// initialize data type size dictionary
        /// </summary>
        private void Initialize()
        {
            /// Clear map for data type sizes
            _dataTypeSizes.Clear();

            /// Add mapping for all possible data types
            _dataTypeSizes.Add("U8",                new CodeFileDataTypeInfo(1, "U8"));
            // Aliases map to a canonical cast name. Array sizes are later divided by the size
            // looked up under that cast name, so every CastValue must also be a key here.
            _dataTypeSizes.Add("boolean_T",         new CodeFileDataTypeInfo(1, "boolean_T"));
            _dataTypeSizes.Add("bool_t",            new CodeFileDataTypeInfo(1, "boolean_T"));
            _dataTypeSizes.Add("int8_T",            new CodeFileDataTypeInfo(1, "int8_T"));
            _dataTypeSizes.Add("uint8_T",           new CodeFileDataTypeInfo(1, "uint8_T"));
            _dataTypeSizes.Add("S8",                new CodeFileDataTypeInfo(1, "int8_T"));
            _dataTypeSizes.Add("S16",               new CodeFileDataTypeInfo(2, "int16_T"));
            _dataTypeSizes.Add("U16",               new CodeFileDataTypeInfo(2, "U16"));
            _dataTypeSizes.Add("int16_T",           new CodeFileDataTypeInfo(2, "int16_T"));
            _dataTypeSizes.Add("uint16_T",          new CodeFileDataTypeInfo(2, "uint16_T"));
            _dataTypeSizes.Add("U32",               new CodeFileDataTypeInfo(4, "U32"));
            _dataTypeSizes.Add("S32",               new CodeFileDataTypeInfo(4, "int32_T"));
            _dataTypeSizes.Add("int32_T",           new CodeFileDataTypeInfo(4, "int32_T"));
            _dataTypeSizes.Add("uint32_T",          new CodeFileDataTypeInfo(4, "uint32_T"));
            _dataTypeSizes.Add("real32_T",          new CodeFileDataTypeInfo(4, "real32_T"));
            _dataTypeSizes.Add("float",             new CodeFileDataTypeInfo(4, "real32_T"));
            _dataTypeSizes.Add("diag_index_t",      new CodeFileDataTypeInfo(2, "uint16_T"));
            _dataTypeSizes.Add("diag_code_t",       new CodeFileDataTypeInfo(2, "uint16_T"));
            _dataTypeSizes.Add("diag_dtc_t",        new CodeFileDataTypeInfo(4, "uint32_T"));
            _dataTypeSizes.Add("diag_status_t",     new CodeFileDataTypeInfo(2, "uint16_T"));
            _dataTypeSizes.Add("diag_time_t",       new CodeFileDataTypeInfo(4, "uint32_T"));
            _dataTypeSizes.Add("diag_hist_count_t", new CodeFileDataTypeInfo(2, "uint16_T"));
            _dataTypeSizes.Add("time_t",            new CodeFileDataTypeInfo(4, "uint32_T"));
        }

        /// <summary>
        /// Attempt ot parse the code file
        /// </summary>
        private void Parse()
        {
            if (File.Exists(_fileName))
            {
                _codeFileVariables = ProcessCodeFile();
            }
            else
            {
                throw new FileNotFoundException("Unable to find " + _fileName);
            }
        }

        private List<CodeFileVariable> ProcessCodeFile()
        {
            List<CodeFileVariable> result = new List<CodeFileVariable>();
            TextReader codeFile = null;
            string code = "";
            string variableComment = "";
            string prevSection = "";
            bool isArray = false;
            bool startFlagFound = false;
            uint vectorLength = 0;
            // Group 2 is the type, group 3 the name (one non-digit, then '_'), and group 5 the
            // array size text.
            const string VariableNameMatch = "(\\s*|const|const volatile)\\s*(\\w+)\\s+(\\D_\\w+)(\\[(\\S+)\\])?";
            const string CommentBlockMatch = "\\/\\*(.*)\\*\\/";

            codeFile = new StreamReader(_fileName);

            while ((code = codeFile.ReadLine()) != null)
            {
                isArray = false;
                vectorLength = 1;

                try
                {
                    // Lines are skipped until the begin marker, and reading stops at the end marker
                    // that follows it.
                    if (startFlagFound && code.Contains("END SERVICE TOOL VARIABLE DECLARATIONS"))
                    {
                        break;
                    }
                    else if (code.Contains("BEGIN SERVICE TOOL VARIABLE DECLARATIONS") || startFlagFound)
                    {
                        startFlagFound = true;
                    }
                    else
                    {
                        // No start tag found yet.  Need to find start tag before processing messages.
                        continue;
                    }

                    if (Regex.IsMatch(code, VariableNameMatch))
                    {
                        // Only the first match on a line is used, so one declaration is taken per
                        // line.
                        MatchCollection match = Regex.Matches(code, VariableNameMatch, RegexOptions.IgnoreCase);
                        string varName = match[0].Groups[3].Value;
                        string dataType = match[0].Groups[2].Value;

                        /*
                          * Compatibility creation should be done before data start addresses are found.
                         * This allows for different data sections to be marked cached and non-cached and
                         * still be grouped together in the compatibility file.  For example, 22F1 and AA
                         * should be in same compatibility file, but address is not same based on cache flag.
                         */

                        if (!varName.Substring(0, 1).Equals(prevSection, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The section is the first character of the variable name. Variables
                            // are grouped by it before any address is looked at.
                            prevSection = varName.Substring(0, 1);
                        }

                        if (match[0].Groups[5].Success)
                        {
                            isArray = true;
                            string sizeString = match[0].Groups[5].Value;

                            // These two symbolic sizes are not numbers, so the element count is
                            // derived as map bytes divided by the element size. For example, 64
                            // bytes of uint16_T gives 32.
                            if (sizeString == "DIAG_MAX_FAULTS" || sizeString == "DBASE_U_USER_TEXT_BYTE_SIZE")
                            {
                                // DataSize from map file is in bytes, so divide by the size of the cast data type
                                vectorLength = (_mapFile.Variables[varName].DataSize / _dataTypeSizes[_dataTypeSizes[dataType].CastValue].Size);
                            }
                            else
                            {
                                // Any other non-numeric size throws here. The catch below then
                                // drops the whole line.
                                vectorLength = Convert.ToUInt32(sizeString);
                            }
                        }

                        uint dataSize = _mapFile.Variables[varName].DataSize;
                        uint dataOffset = _mapFile.Variables[varName].AddressOffset;
                        uint varAddress = _mapFile.Variables[varName].Address;
                        bool isByteAddress = _mapFile.Variables[varName].IsByteAddress;

                        // The mismatch is only recorded in ErrorList; the variable is still added.
                        if (dataSize != _dataTypeSizes[dataType].Size)
                        {
                            /*
                         * If data size from map does not match size from data type, need to see if array and
                         * if actual bytes match correctly.
                         *
                         * Model fields are structures and if a struct has all members the same data type, this
                         * test fails, so this test is only useful for T4 custom fields.
                         */

                            if (!(isArray && dataSize == vectorLength * _dataTypeSizes[dataType].Size))
                            {
                                _errorList.Add(varName);
                            }
                        }

                        var codeFileVariable = new CodeFileVariable(isByteAddress, varAddress, dataOffset, dataSize, vectorLength, _dataTypeSizes[dataType].CastValue, _dataTypeSizes[dataType].Size, varName, prevSection);

                        /*
                         * If previous line is a comment block, process data
                         */

                        if (Regex.IsMatch(variableComment, CommentBlockMatch))
                        {
                            MatchCollection commentMatch = Regex.Matches(variableComment, CommentBlockMatch, RegexOptions.IgnoreCase);
                            // The comment holds entries of the form key = "value" separated by
                            // '",'. An entry without '=' throws and drops the variable, and so
                            // does a duplicate key.
                            string[] commentParts = commentMatch[0].Groups[1].Value.Split(new string[] { "\",", }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string part in commentParts)
                            {
                                if (!part.Trim().Equals(""))
                                {
                                    string[] block = part.Split('=');
                                    string key = block[0].Trim();
                                    string data = block[1].Trim().Trim('"');

                                    codeFileVariable.AddCommentBlockData(key, data);
                                }
                            }
                        }

                        result.Add(codeFileVariable);
                        // The comment belongs to this variable only.
                        variableComment = "";
                    }
                    else if (Regex.IsMatch(code, CommentBlockMatch))
                    {
                        /*
                         * If the line is a block comment, store in variableComment
                         * It is assumed that the block comment will always precede the variable.
                         * If this ever changes, this code will have to change.
                         */

                        variableComment = code;
                    }
                }
                catch
                {
                    //Exception occurred
                }
            }

            /*
            * Read can now be done in AK section instead of _A_DEFAULT,
            * so need to fix address and len.  For now, just hard code
            * in service tool.  Add here to allow cable manufacturers to
            * have read access to DeviceInfo section of software.
            */

            try
            {
                // Adds a placeholder "AK" entry at the _A_DEFAULT address. Any failure in the
                // lookup is swallowed, and no entry is added.
                if (_mapFile.Variables["_A_DEFAULT_Address"] != null)
                {
                    CodeFileVariable codeFileVariable = new CodeFileVariable(false, _mapFile.Variables["_A_DEFAULT_Address"].Address, 0, 0, 0, "", 0, "", "AK");
                    result.Add(codeFileVariable);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        #endregion

        #region Public Properties

        public List<CodeFileVariable> CodeFileVariables => _codeFileVariables;

        public List<string> ErrorList => _errorList;

        #endregion

        #region Private Variables

        MapFile _mapFile;
        string _fileName = "";
        Dictionary<string, CodeFileDataTypeInfo> _dataTypeSizes = new Dictionary<string, CodeFileDataTypeInfo>();
        List<CodeFileVariable> _codeFileVariables = new List<CodeFileVariable>();
        List<string> _errorList = new List<string>();

        #endregion
    }
}
