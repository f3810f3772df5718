// Stand-in for the Android platform: preferences read from the app's preference XML, shown as rows of a
// list, persisted in the shared preferences (Android.Preferences).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        PreferenceManager()
        {
        }

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return Platform.Preferences;
        }
    }

    public class Preference : Java.Lang.Object
    {
        internal readonly string Key;
        internal readonly string Title;
        readonly int _layout;
        readonly Intent _intent;
        readonly Java.Lang.Object _defaultValue;
        string _summary;
        internal Action Changed;

        protected Preference(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public Preference(Context context) : this(context, null)
        {
        }

        public Preference(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0)
        {
        }

        /// <summary>Reads android:key, title, summary, layout, defaultValue and a nested &lt;intent&gt;.</summary>
        public Preference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
            if (attrs is Xml xml)
            {
                Key = xml["key"];
                Title = xml["title"];
                _summary = xml["summary"];
                _layout = xml["layout"] == null ? 0 : Platform.IdOf("layout", xml["layout"].Substring(xml["layout"].IndexOf('/') + 1));
                var intent = xml.Element.Elements("intent").Select(e => new Xml(e)).FirstOrDefault();
                if (intent != null)
                {
                    _intent = new Intent(intent["action"]) { ClassName = intent["targetClass"] };
                }

                if (xml["defaultValue"] != null)
                {
                    _defaultValue = OnGetDefaultValue(new TypedArray(new[] { xml["defaultValue"] }), 0);
                }
            }
        }

        public Context Context { get; }

        public string Summary
        {
            get => _summary;
            set
            {
                if (value != _summary)
                {
                    _summary = value;
                    Changed?.Invoke();
                }
            }
        }

        protected string GetPersistedString(string defaultReturnValue)
        {
            return Key == null ? defaultReturnValue : Platform.Preferences.GetString(Key, defaultReturnValue);
        }

        protected bool PersistString(string value)
        {
            return Key != null && Platform.Preferences.Edit().PutString(Key, value).Commit();
        }

        /// <summary>Fills the row's @android:id/title and @android:id/summary.</summary>
        protected virtual void OnBindView(View view)
        {
            if (view.Find(v => v.IdName == "title") is TextView title)
            {
                title.Text = Title;
            }

            if (view.Find(v => v.IdName == "summary") is TextView summary)
            {
                summary.Text = Summary;
                summary.Visibility = string.IsNullOrEmpty(Summary) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        protected virtual Java.Lang.Object OnGetDefaultValue(TypedArray a, int index)
        {
            return null;
        }

        protected virtual void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
        }

        /// <summary>A preference from an element of the preference XML, by element name.</summary>
        internal static Preference Inflate(Context context, XElement element)
        {
            var name = element.Name.LocalName;
            var type = name.Contains('.') ? Platform.AppAssembly.GetType(name) : typeof(Preference).Assembly.GetType("Android.Preferences." + name);
            if (type == null || !typeof(Preference).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("Error inflating class " + name);
            }

            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return (Preference)Activator.CreateInstance(type, flags, null, new object[] { context, new Xml(element) }, null);
        }

        /// <summary>The initial value: the persisted one when there is one, else the default.</summary>
        internal void Attach()
        {
            if (Key == null || !Platform.Preferences.Contains(Key))
            {
                if (_defaultValue != null)
                {
                    OnSetInitialValue(false, _defaultValue);
                }
            }
            else
            {
                OnSetInitialValue(true, null);
            }
        }

        internal View MakeRow(ViewGroup parent)
        {
            View row;
            if (_layout != 0)
            {
                row = LayoutInflater.From(Context).Inflate(_layout, parent, false);
            }
            else
            {
                var layout = new LinearLayout(Context);
                layout.AddView(new TextView(Context) { IdName = "title" });
                layout.AddView(new TextView(Context) { IdName = "summary" });
                row = layout;
            }

            OnBindView(row);
            return row;
        }

        /// <summary>A tap on the row: starts its intent, if it has one.</summary>
        internal virtual void Click()
        {
            if (_intent != null)
            {
                Platform.StartActivity(_intent);
            }
        }
    }

    /// <summary>A preference edited in a dialog; OnDialogClosed says whether OK (or a choice) closed it.</summary>
    public abstract class DialogPreference : Preference
    {
        int _whichButton;

        internal DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Dialog Dialog { get; private set; }

        protected virtual void OnDialogClosed(bool positiveResult)
        {
        }

        protected virtual void OnPrepareDialogBuilder(AlertDialog.Builder builder)
        {
        }

        internal virtual View DialogView()
        {
            return null;
        }

        /// <summary>Closes the dialog as its OK button would.</summary>
        internal void Accept()
        {
            _whichButton = -1;
            Dialog.Dismiss();
        }

        internal override void Click()
        {
            _whichButton = -2;
            var builder = new AlertDialog.Builder(Context)
                .SetTitle(Title)
                .SetView(DialogView())
                .SetPositiveButton("OK", (sender, e) => _whichButton = -1)
                .SetNegativeButton("Cancel", (sender, e) => _whichButton = -2);
            OnPrepareDialogBuilder(builder);
            Dialog = builder.Create();
            Dialog.Dismissed += () => OnDialogClosed(_whichButton == -1);
            Dialog.Show();
        }
    }

    /// <summary>Picks one of its entries (shown) and persists the matching entry value.</summary>
    public class ListPreference : DialogPreference
    {
        readonly string[] _entries;
        readonly string[] _entryValues;
        string _value;
        int _clicked;

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _entries = (attrs as Xml)?.Array("entries");
            _entryValues = (attrs as Xml)?.Array("entryValues");
        }

        public string[] GetEntries()
        {
            return _entries;
        }

        public string[] GetEntryValues()
        {
            return _entryValues;
        }

        protected override void OnDialogClosed(bool positiveResult)
        {
            if (positiveResult && _clicked >= 0 && _entryValues != null)
            {
                SetValue(_entryValues[_clicked]);
            }
        }

        protected override Java.Lang.Object OnGetDefaultValue(TypedArray a, int index)
        {
            return a.GetString(index);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            SetValue(restorePersistedValue ? GetPersistedString(_value) : (string)defaultValue);
        }

        /// <summary>A single-choice list of the entries; tapping one chooses it and closes the dialog.</summary>
        protected override void OnPrepareDialogBuilder(AlertDialog.Builder builder)
        {
            _clicked = Array.IndexOf(_entryValues ?? new string[0], _value);
            builder.SetSingleChoiceItems(_entries, _clicked, (sender, e) =>
            {
                _clicked = e.Which;
                Accept();
            });
            builder.SetPositiveButton((string)null, null);
        }

        void SetValue(string value)
        {
            var changed = value != _value;
            _value = value;
            PersistString(value);
            if (changed)
            {
                Changed?.Invoke();
            }
        }
    }

    /// <summary>A text edited in the dialog's EditText @android:id/edit.</summary>
    internal sealed class EditTextPreference : DialogPreference
    {
        string _text;
        EditText _edit;

        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override Java.Lang.Object OnGetDefaultValue(TypedArray a, int index)
        {
            return a.GetString(index);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            _text = restorePersistedValue ? GetPersistedString(_text) : (string)defaultValue;
            PersistString(_text);
        }

        internal override View DialogView()
        {
            _edit = new EditText(Context) { IdName = "edit" };
            _edit.Text = _text;
            return _edit;
        }

        protected override void OnDialogClosed(bool positiveResult)
        {
            if (positiveResult)
            {
                _text = _edit.Text;
                PersistString(_text);
            }
        }
    }

    /// <summary>A framework fragment listing the preferences as rows of the list @android:id/list.</summary>
    public abstract class PreferenceFragment : Fragment
    {
        readonly List<Preference> _preferences = new List<Preference>();
        ListView _list;

        public void AddPreferencesFromResource(int preferencesResId)
        {
            foreach (var element in XDocument.Load(Platform.ResourceFile("xml", preferencesResId)).Root.Elements())
            {
                var preference = Preference.Inflate(HostActivity, element);
                preference.Changed = Invalidate;
                _preferences.Add(preference);
                preference.Attach();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _list = new ListView(HostActivity) { Count = () => _preferences.Count, ItemClick = i => _preferences[i].Click() };
            _list.Id = Platform.ViewId("@android:id/list", out _list.IdName);
            _list.Row = i => _preferences[i].MakeRow(_list);
            return _list;
        }

        /// <summary>Rows are bound again when the screen comes back (values may have changed elsewhere).</summary>
        internal override void Started()
        {
            Invalidate();
        }

        void Invalidate()
        {
            if (_list != null)
            {
                _list.Dirty = true;
            }
        }
    }
}
