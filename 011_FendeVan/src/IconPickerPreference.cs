/*
 * A ListPreference that replaces the standard choice dialog with rows that each show an icon, a
 * name and a radio button. Entries hold the display names and entry values hold the drawable
 * names. The persisted value is the chosen row's index as a string. Opening the dialog builds
 * IconItem rows with the current index checked. Tapping a row checks only that row and dismisses
 * the dialog, and OnDialogClosed then persists the index and refreshes the icon and summary.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Preference = Android.Preferences.Preference;

namespace FendeVan
{
    class IconPickerPreference : ListPreference
    {
        readonly Context _context;
        ImageView _icon;
        List<IconItem> _icons;
        readonly ISharedPreferences _preferences;
        Resources _resources;
        private string _selectedIconFile;
        private string _defaultIconFile;
        /// <summary>
        /// This indexes both GetEntries and GetEntryValues, so both arrays need at least this many
        /// items.
        /// </summary>
        private int _currentIndex;


        public IconPickerPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
            _resources = context.Resources;
            _preferences = PreferenceManager.GetDefaultSharedPreferences(context);

            // Reads the first attribute of the attrs_icon styleable. Recycling in finally returns
            // the TypedArray even if GetString throws.
            var styledAttributes =_context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.attrs_icon, 0, 0);

            try
            {
                _defaultIconFile = styledAttributes.GetString(0);
            }
            finally
            {
                styledAttributes.Recycle();
            }
        }

        protected override void OnBindView(View view)
        {
            base.OnBindView(view);
            
            var entries = GetEntryValues();

            // A current index of 1 shows the drawable named by the second entry value.
            _selectedIconFile = entries[_currentIndex];
            _icon = view.FindViewById<ImageView>(Resource.Id.dlaIcon);
         
            UpdateIcon();
            SetSummary(_currentIndex);
        }

        protected override void OnDialogClosed(bool positiveResult)
        {
            base.OnDialogClosed(positiveResult);

            // _icons is null until the dialog has been opened once.
            if (_icons != null)
            {
                var index = 0;
                // This runs whatever positiveResult is. After Cancel, the row checked when the
                // dialog opened is still checked, so the current choice is applied again.
                foreach (IconItem icon in _icons)
                {
                    if (icon.IsChecked)
                    {
                        _preferences.Edit().PutString("AdapterKey", icon.File).Commit();

                        this.PersistString(index.ToString());

                        _currentIndex = index;
                        _selectedIconFile = icon.File;
                        UpdateIcon();
                        // This gives the same text as SetSummary, taken from the display name.
                        Summary = "The selected adapter is " + icon.NAME;

                        break;
                    }

                    index++;
                }
            }
        }

        protected override Java.Lang.Object OnGetDefaultValue(TypedArray a, int index)
        {
           // The default value must be an integer string, because SetValue parses it.
           return a.GetString(index);

        }

        private void SetValue(string val)
        {
            // A non-integer string throws FormatException, and a null default throws
            // ArgumentNullException.
            _currentIndex = int.Parse(val);

            this.PersistString(val);

            SetSummary(_currentIndex);
        }

        private void SetSummary(int index)
        {
            var entries = GetEntries();
            Summary = "The selected adapter is " + entries[index];
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            // When restoring with nothing persisted, index "0", the first entry, is used.
            SetValue(restorePersistedValue ? this.GetPersistedString("0") : (string)defaultValue);
        }



        protected override void OnPrepareDialogBuilder(AlertDialog.Builder builder)
        {
            // With only Cancel and no positive button, the choice is made by tapping a row.
            builder.SetNegativeButton("Cancel", (EventHandler<DialogClickEventArgs>)null);
            builder.SetPositiveButton((string)null, (EventHandler<DialogClickEventArgs>)null);

            // This is rebuilt on every opening, so the radio checks reflect _currentIndex. The
            // entry values must be at least as many as the entries.
            _icons = new List<IconItem>();
            var entries = GetEntries();
            var entryvalues = GetEntryValues();
            var i = 0;
            foreach (var s in entries)
            {
                _icons.Add(new IconItem(s, entryvalues[i], i == _currentIndex));
                i++;
            }

            var customListPreferenceAdapter = new CustomListPreferenceAdapter(_context, Resource.Layout.custom_listpref_layout, _icons, this);

            // This listener only logs. Selection is handled by the row Click handlers set in
            // GetView.
            builder.SetAdapter(customListPreferenceAdapter, (sender, args) =>
            {
                Console.WriteLine(sender.ToString());
            });
        }

        private void UpdateIcon()
        {
            // If no drawable field has the name, GetField returns null and GetValue throws.
            var iconId = (int) typeof(Resource.Drawable)
                .GetField(_selectedIconFile)
                .GetValue(null);

            _icon.SetImageResource(iconId);

        }

        /// <summary>
        /// One dialog row: display name, drawable name and checked state. IsChecked is mutable
        /// because a tap rewrites it.
        /// </summary>
        class IconItem
        {
            public IconItem(string name, string file, bool isChecked)
            {
                NAME = name;
                File = file;
                IsChecked = isChecked;
            }

            public bool IsChecked { get; set; }
            public string NAME { get; }
            public string File { get; }
        }

        /// <summary>
        /// Holds a row's three child views. They are looked up again on every GetView call.
        /// </summary>
        private class ViewHolder
        {
            public ViewHolder(ImageView iconImage, TextView iconName, RadioButton radioButton)
            {
                IconImage = iconImage;
                IconName = iconName;
                RadioButton = radioButton;
            }

            public ImageView IconImage { get; }

            public TextView IconName { get; }

            public RadioButton RadioButton { get; }
        }

        class CustomListPreferenceAdapter : ArrayAdapter<IconItem>
        {
            readonly Context _context;
            readonly IList<IconItem> _icons;
            readonly int _resource;
            IconPickerPreference _pref;

            public CustomListPreferenceAdapter(Context context, int textViewResourceId, IList<IconItem> objects, IconPickerPreference pref)
                : base(context, textViewResourceId, objects)
            {
                _context = context;
                _resource = textViewResourceId;
                _icons = objects;
                _pref = pref;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                

                var view = convertView ?? LayoutInflater.From(parent.Context).Inflate(_resource, parent, false);

                var holder = GetViewHolder(view);

                var icon = _icons[position];
                holder.IconName.Text = icon.NAME;

               
                // Resolves the drawable by name at runtime and returns 0 when none matches.
                var resourceId = _context.Resources.GetIdentifier(icon.File, "drawable", _context.PackageName);
                holder.IconImage.SetImageResource(resourceId);
                holder.RadioButton.Checked = icon.IsChecked;



                view.Tag = position;
                if (convertView == null)
                {
                    // A tap checks only the position the row now shows (its Tag, rewritten above
                    // when the row is reused) and closes the dialog, which leads OnDialogClosed
                    // to apply it.
                    view.Click += (sender, args) =>
                    {
                        for (var i = 0; i < _icons.Count; i++)
                        {
                            _icons[i].IsChecked = i == (int)view.Tag;
                        }

                        _pref.Dialog.Dismiss();
                    };
                }

                return view;
            }

            static ViewHolder GetViewHolder(View convertView)
            {
                return new ViewHolder(
                    convertView.FindViewById<ImageView>(Resource.Id.prefIconName),
                    convertView.FindViewById<TextView>(Resource.Id.prefAdapterName),
                    convertView.FindViewById<RadioButton>(Resource.Id.prefIconRadioButton));
            }
        }

    }
    
}
