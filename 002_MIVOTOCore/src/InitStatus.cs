/*
 * Carries an IsOk flag and ErrorInfo text; the empty constructor leaves IsOk false and ErrorInfo
 * null.
 */
using System;

namespace MIVOTO.Core
{
    public class InitStatus
    {
        public String ErrorInfo { get; set; }

        public Boolean IsOk { get; set; }

        public InitStatus() { }
    }
}
