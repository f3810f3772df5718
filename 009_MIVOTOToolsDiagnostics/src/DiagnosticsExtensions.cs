using MIVOTO.Core.Data.Diagnostics;

namespace MIVOTO.Tools.Diagnostics
{
    public static class DiagnosticsExtensions
    {
        public static string ToDiagStateString(this StatusCode.StatusEnum status)
        {
            // Any value without a case below, including PREVIOUSPENDING, falls through and shows
            // as "N/A".
            var strVal = "N/A";
            switch (status)
            {
                case StatusCode.StatusEnum.ACTIVE:
                    strVal = "ACTIVE";
                    break;
                case StatusCode.StatusEnum.PENDING:
                    strVal = "PENDING";
                    break;
                case StatusCode.StatusEnum.HISTORY:
                    strVal = "HISTORY";
                    break;
                case StatusCode.StatusEnum.PREVIOUSACTIVE:
                    strVal = "PREVIOUS ACTIVE";
                    break;
            }

            return strVal;
        }

        public static string ToDiagStateString(this State.StateEnum status)
        {
            // Any state without a case below shows as "N/A".
            var strVal = "N/A";
            switch (status)
            {
                case State.StateEnum.ACTIVE:
                    strVal = "ACTIVE";
                    break;
                case State.StateEnum.PENDING:
                    strVal = "PENDING";
                    break;
                case State.StateEnum.HISTORY:
                    strVal = "HISTORY";
                    break;

                case State.StateEnum.PREVIOUSACTIVE:
                    strVal = "PREVIOUS ACTIVE";
                    break;

                case State.StateEnum.PREVIOUSPENDING:
                    strVal = "PREVIOUS PENDING";
                    break;

                case State.StateEnum.RECONFIRMACTIVE:
                    strVal = "RECONFIRM ACTIVE";
                    break;
            }

            return strVal;
        }
    }
}
