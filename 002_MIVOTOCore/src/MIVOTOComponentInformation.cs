/*
 * Describes one component by function, instance, ID, address and manufacturer, with further
 * settable details such as a software part number and several boolean flags. Only the constructor
 * that also takes block-data support folds addresses at or above 100 or 200 back down. Instances
 * sort by address in descending order through CompareTo. MIVOTOComponentInformationComparer
 * defines equality on address, function, ID and instance for hash-based collections.
 */
using System;
using System.Collections.Generic;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core
{
    public class MIVOTOComponentInformation : IComparable<MIVOTOComponentInformation>
    {
        public ControllerFunction Function { get; } = ControllerFunction.UNKNOWN;
        public int Instance { get; } = -1;
        public string ID { get; } = String.Empty;
        /// <summary>
        /// Defaults to 0xFF, but both constructors overwrite it; the private setter lets
        /// HandleAddressOffset assign it.
        /// </summary>
        public byte Address { get; private set; } = 0xFF;

        public MIVOTOComponentInformation(ControllerFunction func, int instance, string id, byte address, ushort manufacturer)
        {
            this.Function = func;
            this.Instance = instance;
            this.ID = id;
            this.Address = address;
            this.Manufacturer = manufacturer;
        }

        public MIVOTOComponentInformation(ControllerFunction func, int instance, string id, byte address, ushort manufacturer, bool supportsBlockData)
        {
            this.Function = func;
            this.Instance = instance;
            this.ID = id;
            // The first constructor stores the address as given, while this one reduces it first,
            // so the same input byte can yield a different Address depending on which constructor
            // is used.
            this.Address = this.HandleAddressOffset(address);
            this.Manufacturer = manufacturer;
            this.SupportsBlockData = supportsBlockData;
        }

        /// <summary>
        /// Subtracts 200 from addresses of 200 or more, and otherwise 100 from addresses of 100 or
        /// more. For example, 150 gives 50, 230 gives 30 (the second test reuses the original
        /// address) and 255 gives 55. The method both stores the result in Address and returns it.
        /// </summary>
        private byte HandleAddressOffset(byte address)
        {
            byte offAddr = address;
            if(address >= 100)
            {
                offAddr = (byte)(address - 100);
            }

            if(address >= 200)
            {
                offAddr = (byte)(address - 200);
            }
            this.Address = offAddr;
            return offAddr;
        }

        public bool SupportsBlockData { get; }
        public ushort Manufacturer { get; }
        public MivotoPn BaseSoftwarePN { get; set; }
        public int IndustryGroup { get; set; }
        public Boolean IsArbitrayAddressCapible { get; set; }
        public int VehicleSystem { get; set; }
        public int VehicleSystemInstance { get; set; }
        public Boolean SupportsMAP { get; set; }
        public Boolean IsInBoot { get; set; }

        public Boolean IsTTL { get; set; }

        /// <summary>
        /// Compares other to this rather than this to other, so sorting places higher addresses
        /// first, for example 0x20 before 0x10; a null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(MIVOTOComponentInformation other)
        {
            return other.Address.CompareTo(this.Address);
        }
    }

    public class MIVOTOComponentInformationComparer : IEqualityComparer<MIVOTOComponentInformation>
    {
        public bool Equals(MIVOTOComponentInformation x, MIVOTOComponentInformation y)
        {
            // Manufacturer and the settable properties are ignored, so two instances that differ
            // only there count as equal; a null ID on x throws.
            return x.Address == y.Address && x.Function == y.Function && x.ID.Equals(y.ID) && x.Instance == y.Instance;
        }

        public int GetHashCode(MIVOTOComponentInformation obj)
        {
            // Hashes the ID only, which stays consistent with Equals because items that are equal
            // must have equal IDs.
            return obj.ID.GetHashCode();
        }
    }
}
