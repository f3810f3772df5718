// Stand-in for the Android platform: the machinery behind the API (the UI thread and its looper, the
// activity stack, the app's resources and files, preferences, permissions, and what the screen shows
// besides views: dialogs, popup menus, toasts, intents that left the app and crashes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.View.Menu;
using Android.Util;

namespace StandIn
{
    /// <summary>The one UI thread: runs posted work in order, then the pending fragment transactions and a frame.</summary>
    internal static class Ui
    {
        static readonly object Gate = new object();
        static Queue<Action> _queue = new Queue<Action>();
        static Thread _thread;
        static bool _busy;
        static long _lastActive;
        static int _generation;

        internal static bool OnUiThread => Thread.CurrentThread == _thread;

        internal static int Generation => _generation;

        internal static void Start()
        {
            lock (Gate)
            {
                _generation++;
                _queue = new Queue<Action>();
            }

            var ready = new ManualResetEventSlim();
            var generation = _generation;
            _thread = new Thread(() => Loop(generation, ready)) { IsBackground = true, Name = "main" };
            _thread.Start();
            ready.Wait();
        }

        internal static void Stop()
        {
            var thread = _thread;
            lock (Gate)
            {
                _generation++;
                Monitor.PulseAll(Gate);
            }

            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }
        }

        internal static void Post(Action action)
        {
            lock (Gate)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it; false when it did not end in time.</summary>
        internal static bool Invoke(Action action, int timeoutMs)
        {
            if (OnUiThread)
            {
                action();
                return true;
            }

            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            if (!done.Wait(timeoutMs))
            {
                return false;
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }

            return true;
        }

        /// <summary>Waits until no UI work has run for quietMs, but at most maxMs.</summary>
        internal static void WaitIdle(int quietMs, int maxMs)
        {
            var end = Environment.TickCount64 + maxMs;
            lock (Gate)
            {
                while (true)
                {
                    var now = Environment.TickCount64;
                    var idleFor = now - _lastActive;
                    if (now >= end || (_queue.Count == 0 && !_busy && idleFor >= quietMs))
                    {
                        return;
                    }

                    var wait = _queue.Count == 0 && !_busy ? quietMs - idleFor : end - now;
                    Monitor.Wait(Gate, (int)Math.Max(1, Math.Min(wait, end - now)));
                }
            }
        }

        static void Loop(int generation, ManualResetEventSlim ready)
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(generation));
            ready.Set();
            while (true)
            {
                Action action;
                lock (Gate)
                {
                    while (_generation == generation && _queue.Count == 0)
                    {
                        Monitor.Wait(Gate);
                    }

                    if (_generation != generation)
                    {
                        return;
                    }

                    action = _queue.Dequeue();
                    _busy = true;
                }

                Platform.Guard(action);
                Platform.Guard(Platform.AfterStep);
                lock (Gate)
                {
                    _busy = false;
                    _lastActive = Environment.TickCount64;
                    Monitor.PulseAll(Gate);
                }
            }
        }

        sealed class UiContext : SynchronizationContext
        {
            readonly int _owner;

            internal UiContext(int generation)
            {
                _owner = generation;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                if (_owner == _generation)
                {
                    Ui.Post(() => d(state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state), Timeout.Infinite);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    /// <summary>The state of the running app as Android keeps it.</summary>
    internal static class Platform
    {
        internal static string DataDir;
        internal static string FilesDir;
        internal static string AppDir;
        internal static string PackageName;
        internal static string VersionName;
        internal static string AppLabel;
        internal static Assembly AppAssembly;
        internal static Application Application;
        internal static Android.Content.Res.Resources Resources;
        internal static Android.Content.Res.AssetManager Assets;
        internal static SharedPreferences Preferences;
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Shown = new List<string>();
        internal static readonly List<string> Crashes = new List<string>();
        internal static MenuBuilder Popup;
        internal static Android.Views.View Focus;
        static readonly Dictionary<string, Dictionary<string, int>> Ids = new Dictionary<string, Dictionary<string, int>>();
        static readonly object LogGate = new object();
        static readonly HashSet<string> Granted = new HashSet<string>();
        static readonly Dictionary<string, int> AndroidIds = new Dictionary<string, int> { ["content"] = Android.Resource.Id.Content, ["home"] = Android.Resource.Id.Home };

        internal static Activity Top => Activities.LastOrDefault();

        /// <summary>Resets everything for the app in assembly app, with its data in dataDir.</summary>
        internal static void Start(Assembly app, string dataDir)
        {
            AppAssembly = app;
            AppDir = Path.GetDirectoryName(app.Location);
            DataDir = dataDir;
            FilesDir = Path.Combine(dataDir, "files");
            Directory.CreateDirectory(FilesDir);
            Activities.Clear();
            Dialogs.Clear();
            Shown.Clear();
            Crashes.Clear();
            Popup = null;
            Focus = null;
            Ids.Clear();
            var manifest = Path.Combine(AppDir, "AndroidManifest.xml");
            var root = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            PackageName = (string)root?.Attribute("package") ?? app.GetName().Name;
            VersionName = (string)root?.Attribute(Xml.Android + "versionName") ?? "1.0";
            AppLabel = (string)root?.Element("application")?.Attribute(Xml.Android + "label") ?? app.GetName().Name;
            Application = new Application();
            Resources = new Android.Content.Res.Resources();
            Assets = new Android.Content.Res.AssetManager();
            Preferences = new SharedPreferences(Path.Combine(dataDir, "shared_prefs", PackageName + "_preferences.xml"));
            Granted.Clear();
            if (File.Exists(GrantedFile))
            {
                Granted.UnionWith(File.ReadAllLines(GrantedFile).Where(x => x != ""));
            }
        }

        internal static void Show(string line)
        {
            lock (Shown)
            {
                Shown.Add(line);
            }
        }

        static string GrantedFile => Path.Combine(DataDir, "permissions.txt");

        /// <summary>Runs app code; what it throws is what crashes the app on Android.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crashed(e);
            }
        }

        internal static void Crashed(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }

            var where = e.StackTrace?.Split('\n').Select(x => x.Trim()).FirstOrDefault(x => !x.StartsWith("at StandIn.") && !x.StartsWith("at System."));
            Crashes.Add($"{e.GetType().FullName}: {e.Message}" + (where == null ? "" : " (" + where + ")"));
            Log("E", "AndroidRuntime", e.ToString());
        }

        internal static int Log(string level, string tag, string message)
        {
            if (DataDir != null)
            {
                lock (LogGate)
                {
                    File.AppendAllText(Path.Combine(DataDir, "logcat.txt"), $"{DateTime.Now:HH:mm:ss.fff} {level}/{tag}: {message}\n");
                }
            }

            return 0;
        }

        /// <summary>After each UI step: the pending fragment transactions, then a frame of the top activity.</summary>
        internal static void AfterStep()
        {
            for (var i = 0; i < 5; i++)
            {
                var any = false;
                foreach (var activity in Activities.ToArray())
                {
                    any |= activity.ExecutePending();
                }

                Top?.Frame();
                if (!any)
                {
                    break;
                }
            }
        }

        // The app's generated resource class, EMPocket2._0.Droid.Resource, read by reflection.
        static Dictionary<string, int> Table(string kind)
        {
            if (!Ids.TryGetValue(kind, out var table))
            {
                var name = kind == "attr" ? "Attribute" : char.ToUpperInvariant(kind[0]) + kind.Substring(1);
                var type = AppAssembly.GetType("EMPocket2._0.Droid.Resource+" + name);
                table = type == null ? new Dictionary<string, int>() : type.GetFields().Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
                Ids[kind] = table;
            }

            return table;
        }

        internal static int IdOf(string kind, string name)
        {
            return Table(kind).TryGetValue(name, out var id) ? id : 0;
        }

        internal static string NameOf(string kind, int id)
        {
            return Table(kind).FirstOrDefault(x => x.Value == id).Key;
        }

        /// <summary>The file of a resource: Resources/{kind}/{field name}.xml beside the app.</summary>
        internal static string ResourceFile(string kind, int id)
        {
            var name = NameOf(kind, id) ?? throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} ({kind})");
            return Path.Combine(AppDir, "Resources", kind, name + ".xml");
        }

        /// <summary>A view id from "@+id/name", "@id/name" or "@android:id/name".</summary>
        internal static int ViewId(string reference, out string name)
        {
            name = reference.Substring(reference.IndexOf('/') + 1);
            if (!reference.StartsWith("@android:"))
            {
                return IdOf("id", name);
            }

            if (!AndroidIds.TryGetValue(name, out var id))
            {
                AndroidIds[name] = id = 0x01020100 + AndroidIds.Count;
            }

            return id;
        }

        internal static string[] StringArray(string name)
        {
            var values = Path.Combine(AppDir, "Resources", "values");
            var array = Directory.Exists(values)
                ? Directory.GetFiles(values, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements("string-array")).FirstOrDefault(e => (string)e.Attribute("name") == name)
                : null;
            return array?.Elements("item").Select(x => x.Value).ToArray() ?? throw new Android.Content.Res.Resources.NotFoundException("String array " + name);
        }

        // Activities.

        internal static Type ActivityType(Intent intent)
        {
            if (intent.Component != null || intent.ClassName == null)
            {
                return intent.Component;
            }

            return AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && (t.GetCustomAttribute<ActivityAttribute>()?.Name == intent.ClassName || t.FullName == intent.ClassName));
        }

        /// <summary>Starts the activity the intent names, or records an intent that leaves the app.</summary>
        internal static void StartActivity(Intent intent)
        {
            var type = ActivityType(intent);
            if (type == null)
            {
                Show("intent: " + intent.Describe());
                return;
            }

            Ui.Post(() =>
            {
                var previous = Top;
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                Activities.Add(activity);
                previous?.PerformStop();
                activity.PerformCreate();
            });
        }

        internal static void Finish(Activity activity)
        {
            if (!Activities.Contains(activity))
            {
                return;
            }

            var wasTop = activity == Top;
            Activities.Remove(activity);
            activity.PerformDestroy();
            foreach (var dialog in Dialogs.Where(d => d.Owner == activity).ToArray())
            {
                Dialogs.Remove(dialog);
            }

            if (wasTop)
            {
                Popup = null;
                Top?.PerformRestart();
            }
        }

        // Permissions: asked with a system dialog, kept in permissions.txt in the data folder.

        internal static bool IsGranted(string permission)
        {
            lock (Granted)
            {
                return Granted.Contains(permission);
            }
        }

        internal static void RequestPermissions(Activity activity, Android.Support.V4.App.Fragment fragment, string[] permissions, int requestCode)
        {
            void Deliver()
            {
                var results = permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
                if (fragment != null)
                {
                    fragment.OnRequestPermissionsResult(requestCode, permissions, results);
                }
                else
                {
                    activity.OnRequestPermissionsResult(requestCode, permissions, results);
                }
            }

            var missing = permissions.Where(p => !IsGranted(p)).ToArray();
            if (missing.Length == 0)
            {
                Ui.Post(Deliver);
                return;
            }

            var dialog = new AlertDialog.Builder(activity)
                .SetTitle("Permission request")
                .SetMessage($"Allow {AppLabel} to use {string.Join(", ", missing)}?")
                .SetPositiveButton("Allow", (s, e) =>
                {
                    lock (Granted)
                    {
                        Granted.UnionWith(missing);
                        File.WriteAllLines(GrantedFile, Granted);
                    }
                })
                .SetNegativeButton("Deny", (s, e) => { })
                .Create();
            dialog.Dismissed += () => Ui.Post(Deliver);
            Ui.Post(dialog.Show);
        }
    }

    /// <summary>The attributes of one XML element of a layout or preference screen.</summary>
    internal sealed class Xml : IAttributeSet
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        internal readonly XElement Element;

        internal Xml(XElement element)
        {
            Element = element;
        }

        internal string this[string name] => (string)Element.Attribute(Android + name);

        /// <summary>An attribute of the app's own namespace (or any), by local name.</summary>
        internal string Custom(string name)
        {
            return Element.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.Namespace != Android)?.Value;
        }

        internal string[] Array(string name)
        {
            var value = this[name];
            return value == null ? null : value.StartsWith("@array/") ? Platform.StringArray(value.Substring(7)) : new[] { value };
        }
    }

    /// <summary>Shared preferences, kept as Android keeps them: a map in an XML file.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string _file;
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal SharedPreferences(string file)
        {
            _file = file;
            if (File.Exists(file))
            {
                foreach (var e in XDocument.Load(file).Root.Elements("string"))
                {
                    _values[(string)e.Attribute("name")] = e.Value;
                }
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : defValue;
            }
        }

        internal bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        internal void Put(IEnumerable<KeyValuePair<string, string>> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                {
                    _values[change.Key] = change.Value;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                new XElement("map", _values.Select(x => new XElement("string", new XAttribute("name", x.Key), x.Value))).Save(_file);
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _owner;
            readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

            internal Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                _owner.Put(_changes);
                return true;
            }
        }
    }
}
