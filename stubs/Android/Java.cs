// Stand-in for the Android platform: the Java types that the app calls (Java.Lang, Java.IO, Java.Text).
using System.IO;
using System.Runtime.InteropServices;

namespace Java.Lang
{
    /// <summary>The root of every platform object; ints and strings convert to it as in Xamarin.</summary>
    public class Object
    {
        internal object Value;

        public static implicit operator Object(int value)
        {
            return new Object { Value = value };
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static explicit operator string(Object value)
        {
            return value?.ToString();
        }

        public static explicit operator int(Object value)
        {
            return (int)value.Value;
        }

        public override string ToString()
        {
            return Value?.ToString() ?? GetType().FullName;
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        public String(string value)
        {
            Value = value;
        }
    }

    public static class JavaSystem
    {
        /// <summary>Loads lib{name}.so from the app's folder.</summary>
        public static void LoadLibrary(string libname)
        {
            NativeLibrary.Load(Path.Combine(StandIn.Platform.AppDir, "lib" + libname + ".so"));
        }
    }

    internal sealed class SecurityException : System.Exception
    {
        internal SecurityException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        internal readonly string Path;

        public File(string pathname)
        {
            Path = pathname;
        }

        public bool SetReadable(bool readable, bool ownerOnly)
        {
            return System.IO.File.Exists(Path);
        }
    }
}

namespace Java.Text
{
    // The app imports this namespace and uses nothing from it.
    internal static class Unused
    {
    }
}
