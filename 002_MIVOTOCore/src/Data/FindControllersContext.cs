/*
 * Forwards Execute to whichever IFindControllersHandler it currently holds. UpdateContext swaps
 * that handler, so every later Execute call goes to the new one.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
   public class FindControllersContext : IFindControllersHandler
   {
      private IFindControllersHandler _handler;

      public FindControllersContext(IFindControllersHandler handler)
      {
         _handler = handler;
      }

      public void UpdateContext(IFindControllersHandler handler)
      {
         _handler = handler;
      }

      /// <summary>
      /// Search the given addresses for controllers.
      /// </summary>
      /// <returns>FindControllersResponse</returns>
      public FindControllersResponse Execute(List<uint> targetAddresses)
      {
         // A handler must have been set first; a null handler makes this call throw
         // NullReferenceException.
         return _handler.Execute(targetAddresses);
      }
   }
}
