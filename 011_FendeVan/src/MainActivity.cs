/*
 * The launcher: holds HomeFragment in mainHomeFragment under a toolbar whose options menu opens
 * Settings. Each Comm it makes talks to controllers through the app's compatibility files and
 * stores history through StorageHelper.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using FendeVan.Communication;
using FendeVan.Fragments;
using MIVOTO.Mobile.Comm;

namespace FendeVan
{
    [Activity(Label = "FendeVan", MainLauncher = true, Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            SetSupportActionBar(FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));

            SupportFragmentManager.BeginTransaction()
                .Add(Resource.Id.mainHomeFragment, new HomeFragment(InitilizeComm(), this), "homeFrag")
                .Commit();
        }

        /// <summary>
        /// A new Comm, for a fresh start after a failed connection.
        /// </summary>
        public Comm InitilizeComm()
        {
            return new Comm(new FindCompatibilityHelper(this), new StorageHelper());
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.main_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_settings)
            {
                StartActivity(new Intent(this, typeof(SettingsActivity)));
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
