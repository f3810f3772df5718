/*
 * Copies replaceData into array in place from index, one SetValue per byte, and returns the same
 * array; null replaceData leaves it unchanged, and out-of-range positions throw.
 */
using System;

namespace MIVOTO.Core.Extensions
{
    public static class ArrayExtensions
    {
        public static Array ReplaceSubArray(this Array array, byte[] replaceData, int index)
        {
            if (replaceData != null)
            {
                int count = 0;
                foreach (byte singleData in replaceData)
                {
                    array.SetValue(singleData, index + count);
                    count++;
                }
            }
            return array;
        }
    }
}
