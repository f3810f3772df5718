/*
 * Hosts DlaSelectionFragment, where the communication adapter is chosen, under a toolbar titled
 * "Adapter Selection". The Name attribute gives the activity a fixed Java class name instead of a
 * generated one. Up goes back one fragment while the back stack has entries, and closes the
 * activity otherwise.
 */
using Android.App;
using Android.Support.V4.App;
using Android.Support.V7.App;
using FendeVan.Fragments;
using Fragment = Android.Support.V4.App.Fragment;

namespace FendeVan
{
    [Activity(Label = "DlaActivity",
              Name = "com.mivoto.pelnoto.DlaActivity",
              ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]

    public class DlaActivity : AppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // The theme must be set before base.OnCreate inflates anything.
            SetTheme(Resource.Style.AppTheme_PopupOverlay);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_DLA);

            // The first fragment is not added to the back stack, so Up on it sees a count of 0 and
            // finishes.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.DlaFragment, new DlaSelectionFragment())
                .Commit();

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = "Adapter Selection";
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {

            if (item.ItemId == Android.Resource.Id.Home)
            {
                if (SupportFragmentManager.BackStackEntryCount>0)
                {
                    SupportFragmentManager.PopBackStack();
                }
                else
                {
                    Finish();
                }
                
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
