/*
 * Holds one settable reference name string and has no behavior.
 */
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data
{
   public class HeaderInfo
   {
      public string RefName { get; set; }
   }
}
