using System;

namespace MIVOTO.Core.Data.J1939.Name
{
    /// <summary>
    /// Fields unpacked from the 8-byte NAME. The widths used by ParseDataToNAME are: identity 21
    /// bits, manufacturer 11, ECU instance 3, function instance 5, function 8, vehicle system 7,
    /// system instance 4, industry group 3 and arbitrary-address flag 1.
    /// </summary>
    public class J1939NAME
    {
        private bool _arbitraryAddressCapable;
        private byte _industryGroup;
        private byte _vehicleSystemInstance;
        private byte _vehicleSystem;
        private byte _reserved;
        private byte _function;
        private byte _functionInstance;
        private byte _ecuInstance;
        private ushort _manufacturerCode;
        private uint _identityNumber;

        /// <summary>
        /// J1939NAME Constructor for Name object
        /// </summary>
        public J1939NAME()
        {
            // Nothing to construct
        }

        /// <summary>
        /// Source Address is the destination for a pgn event
        /// </summary>
        public Byte SourceAddress { get; set; }

        /// <summary>
        /// Weather or not the Source Address can be moved by request
        /// </summary>
        public bool ArbitraryAddressCapable
        {
            get { return _arbitraryAddressCapable; }
            set { _arbitraryAddressCapable = value; }
        }

        /// <summary>
        /// Industry the application is set as
        /// </summary>
        public byte IndustryGroup
        {
            get { return _industryGroup; }
            set { _industryGroup = value; }
        }

        /// <summary>
        /// Used to refine an entire system, Default to 0
        /// </summary>
        public byte VehicleSystemInstance
        {
            get { return _vehicleSystemInstance; }
            set { _vehicleSystemInstance = value; }
        }

        /// <summary>
        /// General System the application is on
        /// </summary>
        public byte VehicleSystem
        {
            get { return _vehicleSystem; }
            set { _vehicleSystem = value; }
        }

        /// <summary>
        /// Class of the Application to help identify it
        /// </summary>
        public byte Function
        {
            get { return _function; }
            set { _function = value; }
        }

        /// <summary>
        /// Used to refine an entire function in a system, Default to 0
        /// </summary>
        public byte FunctionInstance
        {
            get { return _functionInstance; }
            set { _functionInstance = value; }
        }

        /// <summary>
        /// ECU Instance if there are more than one of the same Source.
        /// </summary>
        public byte EcuInstance
        {
            get { return _ecuInstance; }
            set { _ecuInstance = value; }
        }

        /// <summary>
        /// The enity who created this application
        /// </summary>
        public UInt16 ManufacturerCode
        {
            get { return _manufacturerCode;  }
            set { _manufacturerCode = value; }
        }

        /// <summary>
        /// Serial Number for this application
        /// </summary>
        public uint IdentityNumber
        {
            get { return _identityNumber; }
            set { _identityNumber = value; }
        }
    }
}
