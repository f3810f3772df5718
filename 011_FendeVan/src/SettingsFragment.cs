/*
 * The settings: the data link adapter (its row opens DlaActivity and shows the chosen adapter's
 * icon), the adapter icon list, and the CAN baud rate and channel used by the next connection.
 */
using Android.App;
using Android.OS;
using Android.Preferences;

namespace FendeVan
{
    public class SettingsFragment : PreferenceFragment
    {
        public SettingsFragment(Activity activity)
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AddPreferencesFromResource(Resource.Xml.preferences);
        }
    }
}
