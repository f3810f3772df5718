using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MIVOTO.Core.Data
{
   /// <summary>
   /// Structure containing the results of a find controller operation.
   /// </summary>
   [DataContract(Namespace = "MIVOTO.Core.Data", IsReference = true)]
   public class FindControllersResponse
   {
      /// <summary>
      /// Starts empty rather than null, but the setter accepts null. Count guards against that.
      /// </summary>
      private IEnumerable<MIVOTOComponentInformation> _controllers = new List<MIVOTOComponentInformation>().AsEnumerable();
      private string _errorText = null;

      /// <summary>
      /// Data contract enumerable collection of Controller Information
      /// </summary>
      [DataMember(Name = "Controllers", IsRequired = false, EmitDefaultValue = false, Order = 0)]
      public IEnumerable<MIVOTOComponentInformation> Controllers
      {
         get { return _controllers; }
         set { _controllers = value; }
      }

      /// <summary>
      /// Count of Controllers, or 0 if none.
      /// </summary>
      [IgnoreDataMember]
      public int Count => Controllers?.Count() ?? 0;

      /// <summary>
      /// Error text in regards to find controllers failure.  If our error type allows it to continue, for example possible access 
      /// level/security issues, we can target the correct controller address/protocol and read the calibration file anyway.
      /// If ErrorText is not empty, there's an error communicating with our controller.
      /// </summary>
      [DataMember(Name = "ErrorText", IsRequired = false, EmitDefaultValue = false, Order = 1)]
      public string ErrorText
      {
         get { return _errorText; }
         set { _errorText = value; }
      }
   }
}
