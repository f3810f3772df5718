using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;
using MIVOTO.Core.PartNumber;
using System.Collections.Generic;
using System.Linq;

namespace MIVOTO.Core.Data
{
   public class MIVOTOLinkFindControllers : IFindControllersHandler
   {
      private readonly IEMPCommunication _commHandler;

      public MIVOTOLinkFindControllers(IEMPCommunication commHandler)
      {
         _commHandler = commHandler;
      }

      /// <summary>
      /// Yields 2, 20, 4, 18, 6, 16, 8, 14, 10, 12, alternating between the low and high ends.
      /// </summary>
      private List<uint> GenerateAddresses()
      {
         var addrs = new List<uint>();
         var numberOfAddrs = 10;
         for (int i = 0; i < numberOfAddrs; i++)
         {
            //Alternate between the low and the high end of the address range
            var parity = i % 2;

            var autoAddress = 0;
            if (parity == 1)
               autoAddress = numberOfAddrs * 2 - i + 1;
            else
               autoAddress = i + 2;

            addrs.Add((byte) autoAddress);
         }
         return addrs;
      }

      public FindControllersResponse Execute(List<uint> targetAddresses)
      {
         var retFccr = new FindControllersResponse(); //Always start with a fresh object.
         var retControllersUnformatted = new List<MIVOTOComponentInformation>();

         // When set, the search stops after the first responding address.
         var firstOneOnlyFound = _commHandler.UseFirstFoundController; //Save on static whether or not to use first(i.e. for some autorouting) instead of last(i.e. autorouting cards).

         try
         {
            var addressesToSearch = targetAddresses;
            if (targetAddresses == null || !targetAddresses.Any()) //Common for HMI use.
            {
               addressesToSearch = GenerateAddresses();
            }

            int controllerIndex = -1;
            foreach (var addr in addressesToSearch)
            {
               ++controllerIndex;

               LabVIEWMessageType mtRead = new LabVIEWMessageType
               {
                  Action = lv_action_t.LV_READ,
                  Command = lv_cmd_t.LV_PART_NUMBER,
                  Source = lv_source_t.LV_SRC_MIN
               };
               _commHandler.SetTargetId(addr);
               DataManagerResponse readResponse = _commHandler.DataManager(mtRead);
               if (readResponse.MivotoStatus != MIVOTOStatusType.DataOK)
               {
                  // Used to determine supported protocol
                  if (readResponse.ErrorInformation != null)
                     retFccr.ErrorText = readResponse.ErrorInformation;
                  // Each address gets at most one retry. Any error text from the first failure is
                  // kept even if the retry succeeds.
                  readResponse = _commHandler.DataManager(mtRead); //Sometimes we need to retry.
                  if (readResponse.MivotoStatus != MIVOTOStatusType.DataOK)
                     continue;
               }

               //Unsupported Opcode is a safety because it should be possible to read PN (allow for retries)
               bool canFlash = (readResponse.Status == 10) || (_commHandler.Protocol == MIVOTOProtocolType.MIVOTO_LIN_BLOCKDATA);
               MIVOTOComponentInformation eci = new MIVOTOComponentInformation(ControllerFunction.UNKNOWN, //Unknown
                                                                        controllerIndex,
                                                                        string.Empty,
                                                                        (byte)addr,
                                                                        0xBC, //MIVOTO LIN - Only protocol for Autorouting Component family.
                                                                        canFlash)
               {
                  //MIVOTOLink product does not understand SW Calibration type.  If we're doing an update using "SW", we should refer to the "BASE" type.
                  BaseSoftwarePN = MivotoPn.Parse(readResponse.DataAsUInt32(), MivotoPn.MivotoPnType.BaseSw)
               };

               retControllersUnformatted.Add(eci);

               if(firstOneOnlyFound)
               {
                  break;
               }
            }
            retFccr.Controllers = retControllersUnformatted.AsEnumerable();
            return retFccr;
         }
         catch (MIVOTODataLinkException ex)
         {
            if (ex.Failure == MIVOTODataLinkException.ExceptionReason.AccessLevel)
            {
               // An access-level failure is rethrown unless the handler reports IsNI.
               if (!_commHandler.IsNI)
                  throw;
               //It sees that the card is there but does not know how to talk to it... tell the user.
               retFccr.ErrorText = ex.Message;
               return retFccr;
            }
            retFccr.ErrorText = ex.ToString();
            retFccr.Controllers = retControllersUnformatted.AsEnumerable();
         }
         return retFccr;
      }
   }
}
