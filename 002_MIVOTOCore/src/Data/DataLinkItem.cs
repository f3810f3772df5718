/*
 * A serializable data link: its physical type plus the list of ingredients attached to it. The
 * list starts empty, and the setter can replace it entirely.
 */
using System;
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class DataLinkItem
    {
        private DataLinkPhysicalType _physicalDataLink;
        public DataLinkPhysicalType PhysicalDataLink
        {
            get { return _physicalDataLink; }
            set { _physicalDataLink = value; }
        }

        List<IngredientExt> _dataLinkChildren = new List<IngredientExt>();

        public List<IngredientExt> DataLinkChildren
        {
            get { return _dataLinkChildren; }
            set { _dataLinkChildren = value; }
        }
    }
}
