/*
 * Reads the first four bytes of a DataManagerResponse's Data as a uint or a float in the host's
 * byte order; null Data gives 0, and fewer than four bytes makes BitConverter throw.
 */
using System;

namespace MIVOTO.Core.Data.Legacy
{
    public static class DataManagerResponseExtension
    {
        public static uint DataAsUInt32(this DataManagerResponse response)
        {
            if (response.Data != null)
            {
                return BitConverter.ToUInt32(response.Data, 0);
            }

            return 0;
        }

        public static float DataAsSingle(this DataManagerResponse response)
        {
            if (response.Data != null)
            {
                return BitConverter.ToSingle(response.Data, 0);
            }

            return 0;
        }
    }
}
