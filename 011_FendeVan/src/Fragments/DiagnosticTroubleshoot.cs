/*
 * Shows troubleshooting text for one diagnostic. OnCreateView fills one label with the description
 * and steps built by GenerateTroubleShootingInfo, and a second view with the code followed by its
 * detail.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MIVOTO.Tools.Diagnostics.Diagnostics;
using MIVOTO.Tools.Diagnostics.Model;
using EMPocket2._0.Droid;
using R = EMPocket2._0.Droid.Resource;
using System.Text;

namespace FendeVan.Fragments
{
    public class DiagnosticTroubleshoot : Android.Support.V4.App.Fragment
    {
        private readonly DiagnosticInfo _diagnosticInfo;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public DiagnosticTroubleshoot(DiagnosticInfo diag)
        {
            _diagnosticInfo = diag;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(R.Layout.layout_diag_troubleshoot, container, false);
            var troubleShoot = view.FindViewById<TextView>(R.Id.diagTroubleshootLabel);
            var code = view.FindViewById<TextView>(R.Id.diagDetail0);
            troubleShoot.Text = GenerateTroubleShootingInfo(_diagnosticInfo.DiagInfo);
            // Code and detail are separated by two spaces. When DiagInfo is null the detail part
            // is empty, so only the code and the spaces show.
            code.Text = _diagnosticInfo.Code + "  " + _diagnosticInfo.DiagInfo?.Detail;

            return view;
        }

        private string GenerateTroubleShootingInfo(CPDiagnosticCodeInfo info)
        {
            // With no code info the label is left empty instead of reading the fields below.
            if (info == null) { return ""; }
            var sb = new StringBuilder();
            // The description always comes first and is followed by a blank line, even when it is
            // empty.
            sb.AppendLine(info.Description);
            sb.AppendLine();

            // Each of the five troubleshooting steps is added in order only when it is non-empty,
            // each followed by a blank line. With only TS1 and TS3 set, the text is description,
            // TS1, TS3, separated by blank lines.
            if (!string.IsNullOrEmpty(info.TS1))
            {
                sb.AppendLine(info.TS1);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(info.TS2))
            {
                sb.AppendLine(info.TS2);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(info.TS3))
            {
                sb.AppendLine(info.TS3);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(info.TS4))
            {
                sb.AppendLine(info.TS4);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(info.TS5))
            {
                sb.AppendLine(info.TS5);
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
