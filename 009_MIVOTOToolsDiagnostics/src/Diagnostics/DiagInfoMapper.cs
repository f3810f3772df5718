/*
 * Turns a raw diagnostic record plus the controller's running hours into a DiagnosticInfo ready
 * for display. MapFromIDiagnosticBase picks a mapper by the record's runtime type. Both mappers
 * look up per-code detail in CPDiagInfos and decide visibility from the record's state and that
 * detail's per-state visibility settings. They then derive elapsed-time figures from the
 * controller hours and choose colours through GetColorForDiagnostic and the shared VisToColor
 * table. The two mappers differ in the state enum they read and in whether colour assignment also
 * requires the detail's IsUserVisible flag.
 */
using MIVOTO.Core.Data.Diagnostics;
using MIVOTO.Tools.Diagnostics.Model;
using System;
using System.Collections.Generic;

namespace MIVOTO.Tools.Diagnostics.Diagnostics
{
    public static class DiagInfoMapper
    {
        /// <summary>
        /// The colour constants are signed 32-bit integers, stored unchanged as DiagnosticColorInfo
        /// back and font colours.
        /// </summary>
        private const int White = -1;
        private const int Yellow = -256;
        private const int Green = -16711936;
        private const int DarkGray = -12303292;
        private const int Red = -65536;
        private const int Black = -16777216;

        private enum DiagColor
        {
            Green,
            Grey,
            Red,
            Yellow,
            BlackWhite
        }

        /// <summary>
        /// Pairs each display category with a background colour and a font colour; entries are
        /// created once and handed out shared, and DiagnosticColorInfo has only get-only
        /// properties, so callers cannot alter them.
        /// </summary>
        private static readonly Dictionary<DiagColor, DiagnosticColorInfo> VisToColor =
            new Dictionary<DiagColor, DiagnosticColorInfo>
            {
                { DiagColor.Green, new DiagnosticColorInfo(Green, DarkGray ) },
                { DiagColor.Grey, new DiagnosticColorInfo(DarkGray, White)},
                { DiagColor.Red, new DiagnosticColorInfo(Red, White)},
                { DiagColor.Yellow, new DiagnosticColorInfo(Yellow, DarkGray)},
                { DiagColor.BlackWhite, new DiagnosticColorInfo(Black, White)},
            };

        /// <summary>
        /// Diagnostic is tested before DiagnosticExt; any other type, and null (for which 'is' is
        /// false), gets a non-visible DiagnosticInfo with every other property at its default,
        /// including (0, 0) colours.
        /// </summary>
        public static DiagnosticInfo MapFromIDiagnosticBase(this IDiagnosticBase idb, TimeSpan cntrlHours, CPDiagInfos cpDiagInfos)
        {
            if (idb is Diagnostic)
            {
                return MapFromDiagnostic(idb, cntrlHours, cpDiagInfos);
            }
            if (idb is DiagnosticExt)
            {
                return MapFromDiagnosticExt(idb, cntrlHours, cpDiagInfos);
            }

            return new DiagnosticInfo(false);
        }

        static DiagnosticInfo MapFromDiagnostic(IDiagnosticBase idb, TimeSpan cntrlHours, CPDiagInfos cpDiagInfos)
        {
            var diag = idb as Diagnostic;

            // Elapsed time since the latest occurrence ended: with 100 controller hours,
            // RecentTime 80 h and RecentDuration 5 h this is 15 h; TimeSinceLastOccurance below is
            // computed the same way.
            var timeSinceLastOccurance = cntrlHours - (diag.RecentDuration + diag.RecentTime);

            var diagDetailInfo = cpDiagInfos.GetDiagDetailInfo(diag.FaultCode.PrimaryCode, diag.FaultCode.SecondaryCode);

            var activeStatus = diag.Status.StatusCode.StatusValue;

            // If the code has no detail entry, visibility stays false and colours stay (0, 0); the
            // short-circuit in the return expression then keeps the null detail from being read.
            var isVisible = false;
            var colorInfo = new DiagnosticColorInfo(0, 0);
            if (diagDetailInfo != null)
            {
                // Each flag is true only when the status matches its state and the detail does not
                // mark that state NotVisible.
                var active = activeStatus == StatusCode.StatusEnum.Active && diagDetailInfo.Active != CPDiagnosticVisibility.NotVisible;
                var prevActive = activeStatus == StatusCode.StatusEnum.Inactive && diagDetailInfo.PreviousActive != CPDiagnosticVisibility.NotVisible;
                var previousPending = activeStatus == StatusCode.StatusEnum.InactivePending && diagDetailInfo.PreviousPending != CPDiagnosticVisibility.NotVisible;
                var pending = activeStatus == StatusCode.StatusEnum.ActivePending && diagDetailInfo.Pending != CPDiagnosticVisibility.NotVisible;
                var history = activeStatus == StatusCode.StatusEnum.History && diagDetailInfo.History != CPDiagnosticVisibility.NotVisible;
                // The status enum handled here has no reconfirming value, so this flag is fixed
                // false and the reconfirm branch of GetColorForDiagnostic is never reached from
                // this mapper.
                var reconfirm = false;

                isVisible = active || prevActive || pending || previousPending || history || reconfirm;
                // Colours are set only for records that are both visible by state and user-visible
                // per the detail.
                if (isVisible && diagDetailInfo.IsUserVisible)
                {
                    colorInfo = GetColorForDiagnostic(active, prevActive, pending, previousPending, history, reconfirm);
                }
            }

            // Share of the time since first occurrence spent active: Duration 10 h, FirstTime 60 h
            // and 100 controller hours give PctTimeActive = 10 / 40 * 100 = 25.
            return new DiagnosticInfo(isVisible && diagDetailInfo.IsUserVisible)
            {
                Status = activeStatus.ToDiagStateString(),
                Code = $"{diag.FaultCode}",
                Count = diag.Count,
                ActiveDuration = diag.Duration,
                InactiveForTime = timeSinceLastOccurance,
                RecentDuration = diag.RecentDuration,
                RecentTime = diag.RecentTime,
                FirstTime = diag.FirstTime,
                CntrlHours = cntrlHours,
                DiagInfo = diagDetailInfo,
                TimeSinceFirstOccurance = cntrlHours - diag.FirstTime,
                TimeSinceLastOccurance = cntrlHours - diag.RecentTime - diag.RecentDuration,
                PctTimeActive = (diag.Duration.TotalHours) / (cntrlHours - diag.FirstTime).TotalHours * 100,
                Colors = colorInfo
            };
        }

        /// <summary>
        /// Picks a colour pair by fixed priority (active, previous active, pending, previous
        /// pending, history, reconfirm), so the first true flag wins. Active maps to red, previous
        /// active to green, both pending states and reconfirm to yellow, and history to grey. With
        /// no flag set it returns a fresh (0, 0) pair.
        /// </summary>
        static DiagnosticColorInfo GetColorForDiagnostic(bool active, bool prevActive, bool pending, bool previousPending, bool history, bool reconfirm)
        {
            var retVal = new DiagnosticColorInfo(0, 0);
            if (active)
            {
                retVal = VisToColor[DiagColor.Red];
            }
            else if (prevActive)
            {
                retVal = VisToColor[DiagColor.Green];
            }
            else if (pending)
            {
                retVal = VisToColor[DiagColor.Yellow];
            }
            else if (previousPending)
            {
                retVal = VisToColor[DiagColor.Yellow];
            }
            else if (history)
            {
                retVal = VisToColor[DiagColor.Grey];
            }
            else if (reconfirm)
            {
                retVal = VisToColor[DiagColor.Yellow];
            }

            return retVal;
        }

        static DiagnosticInfo MapFromDiagnosticExt(IDiagnosticBase idb, TimeSpan cntrlHours, CPDiagInfos cpDiagInfos)
        {
            var diag = idb as DiagnosticExt;

            var timeSinceLastOccurance = cntrlHours - (diag.RecentDuration + diag.RecentTime);

            var diagDetailInfo = cpDiagInfos.GetDiagDetailInfo(diag.FaultCode.PrimaryCode, diag.FaultCode.SecondaryCode);

            var visible = false;

            // Reads the extended State enum, which has a ReconfirmingActive value, so all six
            // flags can be set from the record here.
            var state = diag.State.Value;

            var colorInfo = new DiagnosticColorInfo(0, 0);
            if (diagDetailInfo != null)
            {
                var active = state == State.StateEnum.Active && diagDetailInfo.Active != CPDiagnosticVisibility.NotVisible;
                var prevActive = state == State.StateEnum.PreviousActive && diagDetailInfo.PreviousActive != CPDiagnosticVisibility.NotVisible;
                var previousPending = state == State.StateEnum.PreviousPending && diagDetailInfo.PreviousPending != CPDiagnosticVisibility.NotVisible;
                var pending = state == State.StateEnum.Pending && diagDetailInfo.Pending != CPDiagnosticVisibility.NotVisible;
                var history = state == State.StateEnum.History && diagDetailInfo.History != CPDiagnosticVisibility.NotVisible;
                var reconfirm = state == State.StateEnum.ReconfirmingActive && diagDetailInfo.Reconfirm != CPDiagnosticVisibility.NotVisible;

                visible = active || prevActive || pending || previousPending || history || reconfirm;
                // Colours here are picked whenever the state is visible, even if IsUserVisible is
                // false; the returned visibility still requires IsUserVisible.
                if (visible)
                {
                    colorInfo = GetColorForDiagnostic(active, prevActive, pending, previousPending, history, reconfirm);
                }
            }

            return new DiagnosticInfo(visible && diagDetailInfo.IsUserVisible)
            {
                Status = diag.State.Value.ToDiagStateString(),
                Code = $"{diag.FaultCode}",
                Count = diag.Count,
                ActiveDuration = diag.Duration,
                InactiveForTime = timeSinceLastOccurance,
                RecentDuration = diag.RecentDuration,
                RecentTime = diag.RecentTime,
                FirstTime = diag.FirstTime,
                CntrlHours = cntrlHours,
                DiagInfo = diagDetailInfo,
                TimeSinceFirstOccurance = cntrlHours - diag.FirstTime,
                TimeSinceLastOccurance = cntrlHours - diag.RecentTime - diag.RecentDuration,
                PctTimeActive = diag.Duration.TotalHours / (cntrlHours - diag.FirstTime).TotalHours * 100,
                Colors = colorInfo
            };
        }
    }
}
