/*
 * Shows the details of one diagnostic fault. It reads a JSON-serialized DiagnosticInfo from the
 * launching intent's "diag" extra and passes it to a DiagDetailFragment placed in the layout. The
 * toolbar is titled with the fault's code, and its Up button closes the activity.
 */
using Android.App;
using Android.Support.V7.App;
using MIVOTO.Tools.Diagnostics;
using Diagnostics = MIVOTO.Tools.Diagnostics.Diagnostics;
using FendeVan.Fragments;
using Newtonsoft.Json;
using Android.OS;

namespace FendeVan
{
    [Activity(Label = "Diagnostic Details",
              ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DiagDetailActivity : AppCompatActivity
    {
        public Diagnostics.DiagnosticInfo DiagInfo { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme is applied before base.OnCreate and SetContentView so that the inflated
            // views use it.
            SetTheme (Resource.Style.AppTheme_PopupOverlay);
            base.OnCreate(savedInstanceState);

            var jsonStr = Intent.GetStringExtra("diag");
            DiagInfo = JsonConvert.DeserializeObject<Diagnostics.DiagnosticInfo>(jsonStr);

            SetContentView(Resource.Layout.Activity_DiagDetail);
            // This must follow SetContentView, because the DiagDetailFragment container only
            // exists once the layout is inflated.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.DiagDetailFragment, new DiagDetailFragment(DiagInfo))
                .Commit();

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // A code of "123" gives the title "123  Details", with two spaces.
            SupportActionBar.Title = DiagInfo.Code + "  Details";

        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {

            if (item.ItemId == Android.Resource.Id.Home)
            {
                // This finishes the activity and plays the exit transition where one is defined,
                // instead of going through the parent activity.
                Android.Support.V4.App.ActivityCompat.FinishAfterTransition(this);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
