/*
 * Receive and transmit entry points whose bodies are empty, so both calls have no effect.
 */
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.J1939;
using NLog;


namespace MIVOTO.J1939
{
    public class J1939Handler
    {
        public void HandleReceive(IProtocolPacket packet)
        {
        }

        public void Transmit(IProtocolPacket packet)
        {

        }
    }
}
