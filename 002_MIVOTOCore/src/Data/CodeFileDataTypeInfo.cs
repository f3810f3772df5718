/*
 * Pairs a type's byte size with the type name it is cast to. The code-file parser keys these by
 * declared type, so "S16" gives size 2 and cast "int16_T".
 */
namespace MIVOTO.Core.Data
{
    public class CodeFileDataTypeInfo
    {
        #region Constructors

        public CodeFileDataTypeInfo(uint size, string cast)
        {
            _size = size;
            _castValue = cast;
        }

        #endregion

        #region Public Properties

        public string CastValue => _castValue;

        public uint Size => _size;

        #endregion

        #region Private Variables

		uint _size;
        string _castValue = "";

        #endregion
    }
}
