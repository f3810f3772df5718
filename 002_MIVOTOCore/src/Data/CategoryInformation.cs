/*
 * Holds one category's descriptor: its string, object number, security byte and list of element
 * records. Everything except the element list is fixed at construction. The list is kept by
 * reference, so changes made through the caller's list or through Elements show on both sides.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
    public class CategoryInformation
    {
        #region Constructors

        public CategoryInformation(string category, int objectNumber, byte security, List<ElementInformation> elements)
        {
            _category = category;
            _objectNumber = objectNumber;
            _security = security;
            _elements = elements;
        }

        #endregion

        #region Public Properties

        public string CategoryString => _category;

        public int ObjectNumber => _objectNumber;

        public byte SecurityCode => _security;

        public List<ElementInformation> Elements
        {
            get => _elements;
            set => _elements = value;
        }

        #endregion

        #region Private Variables

        readonly int _objectNumber;
        readonly string _category = "";
        readonly byte _security = (byte)'D'; // Default
        List<ElementInformation> _elements = new List<ElementInformation>();

        #endregion
    }
}
