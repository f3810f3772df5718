/*
 * Serializable recipe ingredient with a group, location, integer address, type and part number.
 * Instances are built empty by the parameterless constructor or filled by the four- or
 * five-argument constructors. Clone copies all five fields through the protected copy constructor.
 */
using System;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class SFileRecipeIngredient : ICloneable
    {
        int _group = 0;

        #region ICloneable

        /// <summary>
        /// Returns a new object with all five field values copied; the copied strings are
        /// immutable, so sharing them is harmless. This always builds the base type, so a subclass
        /// that adds state must override Clone.
        /// </summary>
        public object Clone()
        {
            return new SFileRecipeIngredient(this);
        }

        #endregion

        string _location = string.Empty;
        int _address = 0;
        /// <summary>
        /// The defaults give group 0, address 0, type slave, and empty location and part number.
        /// The four-argument constructor leaves the group at 0.
        /// </summary>
        IngredientType _type = IngredientType.slave;
        string _pn = string.Empty;

        public SFileRecipeIngredient()
        { }

        public SFileRecipeIngredient(string location, int address, IngredientType type, string partNumber)
        {
            _location = location;
            _address = address;
            _type = type;
            _pn = partNumber;
        }

        public SFileRecipeIngredient(string location, int address, IngredientType type, string partNumber, int group)
        {
            _location = location;
            _address = address;
            _type = type;
            _pn = partNumber;
            _group = group;
        }

        //Copy Constructor
        protected SFileRecipeIngredient(SFileRecipeIngredient another)
        {
            _location = another._location;
            _address = another._address;
            _type = another._type;
            _pn = another._pn;
            _group = another._group;
        }

        [XmlElement("group")]
        public int Group
        {
            get { return _group; }
            set { _group = value; }
        }

        [XmlElement("location")]
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        [XmlElement("address")]
        public int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        [XmlAttribute("type")]
        public IngredientType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [XmlElement("swKitPn")]
        public string PartNumber
        {
            get { return _pn; }
            set { _pn = value; }
        }
    }
}
