/*
 * Internal generic class with no members; its type argument must implement IEMPCommunication.
 */
using System.Security.Cryptography.X509Certificates;

namespace MIVOTO.Core.Data
{
    internal class MIVOTOCommunication<T> where T : IEMPCommunication
    {
    }
}
