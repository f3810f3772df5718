/*
 * A preference row that displays the icon of the chosen communication adapter. The persisted value
 * is an index string into the Adapter string array, whose entries are drawable field names. On
 * bind, the index is turned into a name and the drawable id is found by reflection on
 * Resource.Drawable.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Preference = Android.Preferences.Preference;

namespace FendeVan
{
    public class DlaPreference : Preference
    {
        /// <summary>
        /// Null until OnBindView has run.
        /// </summary>
        ImageView _icon;
        private string _selectedIconFile;

        /// <summary>
        /// Xamarin needs this constructor to wrap an instance that Java created.
        /// </summary>
        protected DlaPreference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public DlaPreference(Context context) : base(context)
        {
        }

        public DlaPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DlaPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public DlaPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected override void OnBindView(View view)
        {
            base.OnBindView(view);

            _icon = view.FindViewById<ImageView >(Resource.Id.dlaIcon);

          
            var dlaArray = Context.Resources.GetStringArray(Resource.Array.Adapter);

            // An empty string means no adapter has been stored, so the icon from the layout is
            // left unchanged.
            var dlaValue = this.GetPersistedString("");
            if (!String.IsNullOrEmpty(dlaValue))
            {
                // A persisted "2" selects dlaArray[2]. A non-numeric value makes Convert.ToInt32
                // throw, and an index past the array end throws IndexOutOfRangeException.
                _selectedIconFile = dlaArray[Convert.ToInt32(dlaValue)];
                UpdateIcon();
            }

       }

        public void SetIcon(string selectedIconFile)
        {
            _selectedIconFile = selectedIconFile;
            UpdateIcon();
        }

        private void UpdateIcon()
        {
            // GetField returns null when no drawable has that name, so GetValue then throws.
            var iconId = (int)typeof(Resource.Drawable)
                .GetField(_selectedIconFile)
                .GetValue(null);

            // Before a view is bound, the name is only recorded. The next OnBindView replaces it
            // from the persisted index whenever one is stored.
            _icon?.SetImageResource(iconId);
        }
    }
}
