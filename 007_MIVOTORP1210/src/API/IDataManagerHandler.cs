/*
 * Declares one contract that runs an untyped message and returns a DataManagerResponse.
 */
namespace MIVOTO.RP1210.API
{
    public interface IDataManagerHandler
    {
        MIVOTO.Core.DataManagerResponse Execute(object message);
    }
}
