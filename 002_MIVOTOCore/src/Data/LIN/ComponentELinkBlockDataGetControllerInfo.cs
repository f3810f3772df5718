/*
 * Reads a controller's information block over the component link: one HeaderRead request, with
 * address and lengths at zero, goes through the communication object's DataManager. A DataOK reply
 * is parsed into a new ControllerInformationObject. Any other reply ends in a
 * MIVOTODataLinkException, never a partly filled object.
 */
namespace MIVOTO.Core.Data.LIN
{
    public class ComponentELinkBlockDataGetControllerInfo : IGetControllerInfoHandler
    {
        private readonly IEMPCommunication _comm;

        public ComponentELinkBlockDataGetControllerInfo(IEMPCommunication comm)
        {
            _comm = comm;
        }

        public ControllerInformationObject Execute()
        {
            var eObj = new ControllerInformationObject();

            var session = new ComponentElinkBlockData
            {
                Command = ComponentElinkBlockData.ComponentCommand.HeaderRead,
                Address = 0x00,
                ExpectedMessageLength = 0x00,
                ReadWriteLength = 0x00
            };
            var dResponse = _comm.DataManager(session);

            if (dResponse.MivotoStatus == MIVOTOStatusType.DataOK)
            {
                eObj.ParseInfoBlock(dResponse.Data);
                return eObj;
            }
            else if (dResponse.ErrorInformation != null && dResponse.ErrorInformation.ToLower().Contains("factory"))
            {
                throw new MIVOTODataLinkException(dResponse.ErrorInformation,
                    MIVOTODataLinkException.ExceptionReason.FactoryAccessRequired);
            }
            else
            {
                throw new MIVOTODataLinkException("Failed to retrieve controller information.",
                    MIVOTODataLinkException.ExceptionReason.CannotFindCompatibility);
            }
        }
    }
}
