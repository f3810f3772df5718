/*
 * Describes one recipe ingredient: location, bus address, software kit part number, type, physical
 * data link and child data links. Equality and hashing use only location, address, part number and
 * physical link type. Two ingredients with a different Type or different DataLinks therefore still
 * compare equal. The public constructor never sets Type, so it stays NotUsed until set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class IngredientExt : IEquatable<IngredientExt>
    {
        string _location;
        string _partNumber;
        /// <summary>
        /// An address of 255 survives only on objects made through the private parameterless
        /// constructor that are never given an address.
        /// </summary>
        byte _address = byte.MaxValue;
        List<DataLinkItem> _dataLinks = new List<DataLinkItem>();
        IngredientType _type = IngredientType.NotUsed;
        DataLinkPhysicalType _dataLinkPhysicalType;

        private IngredientExt()
        { }

        public IngredientExt(string location, byte address, string partNumber, List<DataLinkItem> dataLinks, DataLinkPhysicalType dataLinkPhysicalType)
        {
            _location = location;
            _address = address;
            _partNumber = partNumber;
            _dataLinks = dataLinks;
            _dataLinkPhysicalType = dataLinkPhysicalType;
        }

        [XmlElement("location")]
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        [XmlElement("address")]
        public byte Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// DefaultValue makes XmlSerializer omit the type attribute when it is NotUsed, and a
        /// missing attribute reads back as NotUsed.
        /// </summary>
        [XmlAttribute("type"), DefaultValue(IngredientType.NotUsed)]
        public IngredientType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [XmlElement("swKitPn")]
        public string PartNumber
        {
            get { return _partNumber; }
            set { _partNumber = value; }
        }

        /// <summary>
        /// With no Xml attribute, this list serializes as an element named after the property,
        /// DataLinks.
        /// </summary>
        public List<DataLinkItem> DataLinks
        {
            get { return _dataLinks; }
            set { _dataLinks = value; }
        }

        [XmlElement("physicalLink")]
        public DataLinkPhysicalType DataLinkPhysicalType
        {
            get
            {
                return _dataLinkPhysicalType;
            }

            set
            {
                _dataLinkPhysicalType = value;
            }
        }

        #region IEquatable<IngredientExt> Members

        /// <summary>
        /// other must be non-null here. Equals(object) filters out null first, but direct calls do
        /// not.
        /// </summary>
        public bool Equals(IngredientExt other)
        {
            return  other.PartNumber == this.PartNumber && other.Address == Address && other.Location == Location && other.DataLinkPhysicalType == DataLinkPhysicalType;
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Null goes to object.Equals and returns false, as does any non-IngredientExt argument.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return base.Equals(obj);
            }

            if (!(obj is IngredientExt))
            {
                return false;
            }

            return Equals(obj as IngredientExt);
        }

        public override int GetHashCode()
        {
            // Mixes the same four fields that Equals compares, starting from 251*23 = 5773 and
            // multiplying by 23 before adding each field's hash, so equal ingredients hash alike.
            // Location and PartNumber must be non-null.
            return (((((unchecked(251 * 23) + Location.GetHashCode()) * 23 + DataLinkPhysicalType.GetHashCode()) * 23 + PartNumber.GetHashCode()) * 23 + Address.GetHashCode()));
        }

        #endregion
    }
}
