using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;
using CSharpFunctionalExtensions;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data
{
   /// <summary>
   /// Find Data Link Adapter Response.  Stores search information for a found data link adapter.
   /// </summary>
   public class FindDataLinkAdapterResponse
   {
      /// <summary>
      /// Serial number of the data link adapter.
      /// </summary>
      public string SerialNumber { get; set; } = string.Empty;
      /// <summary>
      /// Path & filename of the IEMPLink derived DLL.
      /// </summary>
      public string DllPath { get; set; }

      /// <summary>
      /// Manufacturer's name of the data link adapter.
      /// </summary>
      public string Manufacturer
      {
         get { return _manufacturer; }
         // Null is stored as an empty string, so readers never see null here.
         set { _manufacturer = value ?? string.Empty; }
      }

      private string _manufacturer = string.Empty;

      /// <summary>
      /// Description of the data link adapter.
      /// </summary>
      public string Description
      {
         get { return _description; }
         set { _description = value ?? string.Empty; }
      }
      private string _description = string.Empty;

      /// <summary>
      /// COM port (if our DLA uses one).
      /// </summary>
      public string ComPort
      {
         get { return _comPort; }
         set { _comPort = value ?? string.Empty; }
      }
      private string _comPort = string.Empty;

      /// <summary>
      /// Stays UNKNOWN until a search fills it in.
      /// </summary>
      public MIVOTOProtocolType ProtocolType { get; set; } = MIVOTOProtocolType.UNKNOWN;
   }
}
