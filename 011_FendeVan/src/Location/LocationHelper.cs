/*
 * Finds the state or province the device is in, from its last known position and the geocoder.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.Support.V4.App;

namespace MIVOTO.Mobile.Location
{
    public class LocationHelper
    {
        private readonly FragmentActivity _activity;

        public LocationHelper(FragmentActivity activity, Fragment fragment)
        {
            _activity = activity;
        }

        /// <summary>
        /// The admin area (state or province) of the last known position, or null when the
        /// position or its address is not known.
        /// </summary>
        public async Task<string> TryGetAdminAreaAsync()
        {
            try
            {
                var manager = (LocationManager)_activity.GetSystemService(Context.LocationService);
                var position = manager.GetLastKnownLocation(LocationManager.NetworkProvider) ?? manager.GetLastKnownLocation(LocationManager.GpsProvider);
                if (position == null)
                {
                    return null;
                }

                var addresses = await new Geocoder(_activity).GetFromLocationAsync(position.Latitude, position.Longitude, 1);
                return addresses.FirstOrDefault()?.AdminArea;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
