// Stand-in for the Android platform: contexts, intents, preferences, resources, assets and the package
// manager (Android.Content, Android.Content.Res, Android.Content.PM).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";

        internal Context()
        {
        }

        public Resources Resources => Platform.Resources;

        public Resources.Theme Theme => new Resources.Theme();

        public string PackageName => Platform.PackageName;

        public AssetManager Assets => Platform.Assets;

        public PackageManager PackageManager => new PackageManager();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return LayoutInflater.From(this);
                case InputMethodService:
                    return new InputMethodManager();
                case LocationService:
                    return new Android.Locations.LocationManager();
                default:
                    return null;
            }
        }

        /// <summary>A file in the app's files folder (data folder/files).</summary>
        public Stream OpenFileOutput(string name, Android.App.FileCreationMode mode)
        {
            return new FileStream(Path.Combine(Platform.FilesDir, name), FileMode.Create);
        }

        public Drawable GetDrawable(int id)
        {
            return new Drawable { ResourceId = id };
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal string Action;
        internal Android.Net.Uri Data;
        internal string Type;
        internal string Package;
        internal Type Component;
        internal string ClassName;
        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        internal Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.Extras["android.intent.extra.TITLE"] = title;
            chooser.Extras["android.intent.extra.INTENT"] = target;
            return chooser;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        internal string Describe()
        {
            var parts = new List<string> { Action ?? ClassName ?? Component?.FullName };
            if (Data != null)
            {
                parts.Add("data=" + Data);
            }

            if (Type != null)
            {
                parts.Add("type=" + Type);
            }

            if (Package != null)
            {
                parts.Add("package=" + Package);
            }

            foreach (var extra in Extras)
            {
                var value = extra.Value is Intent inner ? "{" + inner.Describe() + "}" : extra.Value is string[] list ? "[" + string.Join(", ", list) + "]" : extra.Value?.ToString();
                parts.Add(extra.Key.Replace("android.intent.extra.", "") + "=" + value);
            }

            return string.Join(" ", parts);
        }
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface IDialogInterface
    {
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string[] GetStringArray(int id)
        {
            return Platform.StringArray(Platform.NameOf("array", id) ?? throw new NotFoundException($"String array resource ID #0x{id:x}"));
        }

        /// <summary>The id of a resource of the app by type and name; 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return Platform.IdOf(defType, name);
        }

        public class Theme : Java.Lang.Object
        {
            internal Theme()
            {
            }

            /// <summary>Reads the app's attributes (Resource.Attribute ids) from the XML element.</summary>
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                var xml = set as Xml;
                return new TypedArray(attrs.Select(a => xml?.Custom(Platform.NameOf("attr", a) ?? "")).ToArray());
            }
        }

        internal sealed class NotFoundException : Exception
        {
            internal NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly string[] _values;

        internal TypedArray(string[] values)
        {
            _values = values;
        }

        public string GetString(int index)
        {
            return _values[index];
        }

        public void Recycle()
        {
        }
    }

    /// <summary>The app's Assets folder beside its assembly.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        static string PathOf(string name)
        {
            return Path.Combine(Platform.AppDir, "Assets", name);
        }

        public string[] List(string path)
        {
            var folder = PathOf(path);
            return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(PathOf(fileName));
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchAll = 131072
    }

    /// <summary>Knows only the app itself: no other app is installed on the host.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return new List<ResolveInfo>();
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = Platform.VersionName };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; internal set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
    }
}
