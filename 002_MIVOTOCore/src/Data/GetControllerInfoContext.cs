namespace MIVOTO.Core.Data
{
   /// <summary>
   /// Delegates to a handler that can be swapped through UpdateContext.
   /// </summary>
   public class GetControllerInfoContext : IGetControllerInfoHandler
   {
      private IGetControllerInfoHandler _handler;

      public GetControllerInfoContext(IGetControllerInfoHandler handler)
      {
         _handler = handler;
      }

      public void UpdateContext(IGetControllerInfoHandler handler)
      {
         _handler = handler;
      }

      /// <summary>
      /// Request our target controller to give us information about itself.  i.e. Hardware type, Software type, can boot load, etc.
      /// </summary>
      /// <returns>ControllerInformationObject</returns>
      public ControllerInformationObject Execute()
      {
         return _handler.Execute();
      }
   }
}
