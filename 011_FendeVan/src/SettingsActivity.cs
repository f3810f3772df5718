/*
 * Hosts the settings screen. It inflates its layout, places a new SettingsFragment in the
 * fragment_settings container, and uses the top toolbar as the action bar with an Up arrow.
 * Pressing Up finishes the activity and returns to the screen that started it.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;

namespace FendeVan
{
    [Activity(Label = "Settings", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_settings);
            // Uses the platform FragmentManager rather than the support one, so SettingsFragment
            // has to be a framework fragment for this call to accept it.
            FragmentManager.BeginTransaction().Replace(Resource.Id.fragment_settings, new SettingsFragment(this)).Commit();
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar_top);

            this.SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // After Finish, the item is still passed on to the base handler below.
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
