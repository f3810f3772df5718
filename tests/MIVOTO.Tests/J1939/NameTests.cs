using MIVOTO.Core;
using MIVOTO.Core.Data.J1939;
using MIVOTO.Core.Data.J1939.Name;
using Xunit;
using CoreRequest = MIVOTO.Core.Data.J1939.Request;

namespace MIVOTO.Tests.J1939
{
    public class NameTests
    {
        [Fact]
        public void ParseDataToNAME_UnpacksEveryFieldAtItsBitWidth()
        {
            // Each field has its top bit set and its neighbours' edge bits set, so a wrong mask or
            // shift shows up; bit 0 of byte 6 (reserved) is set and must be ignored.
            var rx = new J1939RxMsgType(0, J1939NAMEUtilities.AddressClaimedPgn, 0xFF, 0x26, 0,
                new byte[] { 0x45, 0x23, 0x70, 0x95, 0x9D, 0x3A, 0x8B, 0xDA });

            var name = J1939NAMEUtilities.ParseDataToNAME(rx);

            Assert.Equal(0x26, name.SourceAddress);
            Assert.Equal(0x102345u, name.IdentityNumber);
            Assert.Equal(0x4AB, name.ManufacturerCode);
            Assert.Equal(5, name.EcuInstance);
            Assert.Equal(0x13, name.FunctionInstance);
            Assert.Equal(0x3A, name.Function);
            Assert.Equal(0x45, name.VehicleSystem);
            Assert.Equal(0x0A, name.VehicleSystemInstance);
            Assert.Equal(5, name.IndustryGroup);
            Assert.True(name.ArbitraryAddressCapable);
        }

        [Fact]
        public void ToMIVOTOComponentInformation_MapsNameFunctionToComponent()
        {
            var info = new J1939NAME { Function = 59 }.ToMIVOTOComponentInformation();

            Assert.Equal(ControllerFunction.PUMP, info.Function);
        }

        [Fact]
        public void NameRequest_AsksGloballyForAddressClaimed()
        {
            var claim = J1939NAMEUtilities.GetNAMERequestTxMessage(0xF9);

            Assert.Equal(0xEA00u, claim.MsgPgn);
            Assert.Equal(6, claim.Priority);
            Assert.Equal(0xFF, claim.MsgDestination);
            Assert.Equal(0xF9, claim.MsgSource);
            Assert.Equal(new byte[] { 0x00, 0xEE, 0x00 }, CoreRequest.PGNToRequestData(J1939NAMEUtilities.AddressClaimedPgn));
            Assert.Equal(CoreRequest.PGNToRequestData(J1939NAMEUtilities.AddressClaimedPgn), claim.MsgData);
        }
    }
}
