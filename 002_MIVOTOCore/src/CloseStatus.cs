/*
 * Carries an IsOk flag and ErrorInfo text; the empty constructor leaves IsOk false and ErrorInfo
 * null.
 */
using System;

namespace MIVOTO.Core
{
    public class CloseStatus
    {
        public String ErrorInfo { get; set; }

        public bool IsOk { get; set; }

        public CloseStatus() { }
    }
}
