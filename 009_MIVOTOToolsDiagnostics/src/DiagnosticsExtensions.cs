/*
 * Converts the two diagnostic state enums into the uppercase labels shown as a diagnostic's
 * status. The StatusCode overload labels Inactive and InactivePending as previous states, matching
 * how the mapper treats them. Only the State overload has a reconfirm label.
 */
using MIVOTO.Core.Data.Diagnostics;

namespace MIVOTO.Tools.Diagnostics
{
    public static class DiagnosticsExtensions
    {
        public static string ToDiagStateString(this StatusCode.StatusEnum status)
        {
            // Any value without a case below falls through and shows as "N/A".
            var strVal = "N/A";
            switch (status)
            {
                case StatusCode.StatusEnum.Active:
                    strVal = "ACTIVE";
                    break;
                case StatusCode.StatusEnum.ActivePending:
                    strVal = "PENDING";
                    break;
                case StatusCode.StatusEnum.History:
                    strVal = "HISTORY";
                    break;
                case StatusCode.StatusEnum.Inactive:
                    strVal = "PREVIOUS ACTIVE";
                    break;
                case StatusCode.StatusEnum.InactivePending:
                    strVal = "PREVIOUS PENDING";
                    break;
            }

            return strVal;
        }

        /// <summary>
        /// PreviousActive and PreviousPending map to the same labels as Inactive and
        /// InactivePending above, so both record kinds show matching status text; unlisted values
        /// again read "N/A".
        /// </summary>
        public static string ToDiagStateString(this State.StateEnum status)
        {
            var strVal = "N/A";
            switch (status)
            {
                case State.StateEnum.Active:
                    strVal = "ACTIVE";
                    break;
                case State.StateEnum.Pending:
                    strVal = "PENDING";
                    break;
                case State.StateEnum.History:
                    strVal = "HISTORY";
                    break;

                case State.StateEnum.PreviousActive:
                    strVal = "PREVIOUS ACTIVE";
                    break;

                case State.StateEnum.PreviousPending:
                    strVal = "PREVIOUS PENDING";
                    break;

                case State.StateEnum.ReconfirmingActive:
                    strVal = "RECONFIRM ACTIVE";
                    break;
            }

            return strVal;
        }
    }
}
