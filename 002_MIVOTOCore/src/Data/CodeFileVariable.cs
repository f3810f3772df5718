/*
 * Carries one variable read from a code file: its map-file address, offset and byte size, element
 * count, cast type and that type's size, name and section letter. It also holds key/value pairs
 * taken from the comment block above its declaration. CodeFileParse builds one per declaration and
 * fills in the pairs; ToCompatibilityVariable later reads them by single-letter keys.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
    public class CodeFileVariable
    {
        #region Constructors

        public CodeFileVariable(bool isByte, uint address, uint offset, uint size, uint vectorLength, string dataType, uint dataTypeSize, string varName, string varSection)
        {
            // Clear dictionary
            _commentBlockData.Clear();

            // Set data members
            _isByte = isByte;
            _address = address;
            _offset = offset;
            _size = size;
            _vectorLength = vectorLength;
            _dataType = dataType;
            _typeSizeInBytes = dataTypeSize;
            _varName = varName;
            _varSection = varSection;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Uses Dictionary.Add, so a repeated key throws. In CodeFileParse this happens before the
        /// variable is added to the result, so the per-line catch drops that variable.
        /// </summary>
        public void AddCommentBlockData(string key, string data)
        {
            _commentBlockData.Add(key, data);
        }

        #endregion

        #region Public Properties

        public uint Address => _address;

        public Dictionary<string, string> CommentBlockData => _commentBlockData;

        public string DataType => _dataType;

        public bool IsByte => _isByte;

        public uint Offset => _offset;

        public uint Size => _size;

        public uint TypeSizeInBytes => _typeSizeInBytes;

        public string VarName => _varName;

        public string VarSection => _varSection;

        public uint VectorLength => _vectorLength;

        #endregion

        #region Private Variables

        bool _isByte;
        uint _address;
        uint _offset;
        uint _size;
        uint _vectorLength;
        string _dataType;
        uint _typeSizeInBytes;
        string _varName = "";
        string _varSection = "";
        Dictionary<string, string> _commentBlockData = new Dictionary<string, string>();

        #endregion
    }
}
