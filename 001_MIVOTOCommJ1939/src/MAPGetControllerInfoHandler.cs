using System;
using System.Linq;
using System.Text;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.MAP;

namespace MIVOTO.Comm.J1939
{
    /// <summary>
    /// Reads each controller information element over MAP, from its space and object; text
    /// elements as their ASCII text. Elements with no space or object are "N/A"; the service id
    /// ("string" format) is left empty, so ServiceID looks the CP number up.
    /// </summary>
    public class MAPGetControllerInfoHandler : IGetControllerInfoHandler
    {
        private readonly IEMPCommunication _comm;

        public MAPGetControllerInfoHandler(IEMPCommunication comm)
        {
            _comm = comm;
        }

        public ControllerInformationObject Execute()
        {
            var eObj = new ControllerInformationObject();
            foreach (var eleInfo in eObj.InformationList.SelectMany(x => x.Elements))
            {
                if (eleInfo.Format == "string")
                {
                    continue;
                }

                if (eleInfo.SpaceNumber < 0 || eleInfo.ObjectNumber < 0)
                {
                    eleInfo.Value = "N/A";
                    continue;
                }

                var dResponse = _comm.DataManager(new MAPSession
                {
                    Command = MAPCommand.Read,
                    IsSpacialAddress = true,
                    PointerExtSpace = (byte)eleInfo.SpaceNumber,
                    PointerObject = (uint)eleInfo.ObjectNumber
                });
                if (dResponse.MivotoStatus == MIVOTOStatusType.DataOK)
                {
                    if (eleInfo.DataType == "string")
                    {
                        eleInfo.Value = Encoding.ASCII.GetString(dResponse.Data).TrimEnd('\0');
                    }
                    else
                    {
                        // Values shorter than four bytes, such as 16-bit checksums, are zero-extended.
                        var value = new byte[4];
                        Array.Copy(dResponse.Data, value, Math.Min(4, dResponse.Data.Length));
                        eleInfo.Value = eleInfo.ValueToString(BitConverter.ToUInt32(value, 0));
                    }
                    eleInfo.IsValid = true;
                }
            }

            return eObj;
        }
    }
}
