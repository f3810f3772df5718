/*
 * Converts a parsed J1939NAME into a MIVOTOComponentInformation. Five NAME fields go to the
 * constructor, four more are set through the initializer, and the identity number becomes the unit
 * serial string.
 */
using System.Globalization;

namespace MIVOTO.Core.Data.J1939.Name
{
    public static class Extensions
    {
        public static MIVOTOComponentInformation ToMIVOTOComponentInformation(this J1939NAME name)
        {
            return new MIVOTOComponentInformation(
                (ControllerFunction) name.Function, // Controller Function
                name.FunctionInstance,  // Controller Function Instance
                name.IdentityNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),  // Unit Serial Number
                name.SourceAddress,  // Source Address
                name.ManufacturerCode) // Manufacturer Code
                {
                    IndustryGroup = name.IndustryGroup,   //  Industry Group
                    VehicleSystemInstance = name.VehicleSystemInstance, // Vehicle System Instance
                    IsArbitrayAddressCapible = name.ArbitraryAddressCapable,
                    VehicleSystem = name.VehicleSystem,
                };
        }
    }
}
