/*
 * Forwards each message to the current IDataManagerHandler and returns its response; UpdateContext
 * can replace that handler between calls.
 */
using MIVOTO.Core;
using MIVOTO.RP1210.API;

namespace MIVOTO.RP1210
{
    public class Context
    {
         public Context(IDataManagerHandler handler)
        {
            _handler = handler;
        }

        public void UpdateContext(IDataManagerHandler handler)
        {
            _handler = handler;
        }

        public DataManagerResponse Execute(object message)
        {
            // A null handler, set by the constructor or by UpdateContext, makes this call throw
            // NullReferenceException.
            return _handler.Execute(message);
        }


        private IDataManagerHandler _handler;
    }
}
