// Stand-in for the Android platform: small value and helper types (Android, Android.Runtime, Android.OS,
// Android.Util, Android.Text, Android.Net, Android.Graphics, Android.Locations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using StandIn;

namespace Android
{
    /// <summary>The framework resource ids that the app names.</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }

        public sealed class Drawable
        {
            public const int IcMenuRevert = 17301560;
        }
    }
    /// <summary>The permission names that the app asks for.</summary>
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class
        {
            return (T)(object)instance;
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string GetString(string key, string defaultValue)
        {
            return _values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }
    }

    /// <summary>The device the host plays.</summary>
    public static class Build
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "AndroidHost";
        public static string Id => "HOST";
        public static string Fingerprint => "standin/androidhost/host:1/HOST/1:user/release-keys";
        public static string Serial => "unknown";
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; internal set; } = 1f;
    }

    /// <summary>Log lines go to logcat.txt in the data folder.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            return Platform.Log("D", tag, msg);
        }

        public static int Error(string tag, string msg)
        {
            return Platform.Log("E", tag, msg);
        }
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
        internal AfterTextChangedEventArgs()
        {
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        Uri(string text)
        {
            Value = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        internal readonly int Argb;

        public Color(int argb)
        {
            Argb = argb;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal int ResourceId;
    }
}

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    /// <summary>The host's position comes from env FENDEVAN_LOCATION ("lat,lon,AdminArea"; unset = none).</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal LocationManager()
        {
        }

        public Location GetLastKnownLocation(string provider)
        {
            var fine = Platform.IsGranted("android.permission.ACCESS_FINE_LOCATION");
            if (!fine && !(provider == NetworkProvider && Platform.IsGranted("android.permission.ACCESS_COARSE_LOCATION")))
            {
                throw new Java.Lang.SecurityException($"\"{provider}\" location provider requires ACCESS_FINE_LOCATION permission.");
            }

            var parts = HostLocation();
            return parts == null ? null : new Location(Number(parts[0]), Number(parts[1]));
        }

        internal static string[] HostLocation()
        {
            var value = Environment.GetEnvironmentVariable("FENDEVAN_LOCATION");
            var parts = value?.Split(',', 3, StringSplitOptions.TrimEntries);
            return parts?.Length == 3 ? parts : null;
        }

        internal static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class Location : Java.Lang.Object
    {
        internal Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Address : Java.Lang.Object
    {
        public string AdminArea { get; internal set; }
    }

    /// <summary>Knows one place: the host's location, with its admin area.</summary>
    public class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults)
        {
            var parts = LocationManager.HostLocation();
            IList<Address> found = new List<Address>();
            if (parts != null && maxResults > 0 && Math.Abs(LocationManager.Number(parts[0]) - latitude) < 0.01 && Math.Abs(LocationManager.Number(parts[1]) - longitude) < 0.01)
            {
                found.Add(new Address { AdminArea = parts[2] });
            }

            return Task.FromResult(found);
        }
    }
}
