/*
 * Collects vehicle ID, user, site and notes before a history download and hands them back to an
 * awaiting caller. ShowAsync adds the form to the activity's content area on a background task
 * that then blocks on a ManualResetEvent. The toolbar's Accept and Home items fill or cancel the
 * shared HistoryDataDialogInfo and set the event, which lets the task return that info. User and
 * site are prefilled from the form-data store, and the vehicle ID is checked as it is typed.
 */
using Android.App;
using Android.OS;
using EMPocket2._0.Droid;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Comm.Data;
using Android.Util;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using MIVOTO.Core.Data;
using Android.Support.V4.View;
using Android.Support.Transitions;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using R = EMPocket2._0.Droid.Resource;

namespace FendeVan.Fragments
{
    public class HistoryDataDownloadDialog : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Set only by Accept after validation passes, or by Home. Whoever waits in ShowAsync is
        /// blocked until then.
        /// </summary>
        private ManualResetEvent _waitHandle = new ManualResetEvent(false);

        private EditText _textInput;
        private EditText _siteInput;
        private EditText _userInput;
        private EditText _userNotes;

        private IHistoryFormData _formDataPersist;
        /// <summary>
        /// One info object per form instance, filled by ValidateFormInformation and returned by
        /// Info.
        /// </summary>
        private readonly HistoryDataDialogInfo _hddi = new HistoryDataDialogInfo();

        /// <summary>
        /// For the framework when it recreates the form; no caller waits on that instance.
        /// </summary>
        public HistoryDataDownloadDialog() : this(new Communication.StorageHelper())
        {
        }

        public HistoryDataDownloadDialog(IHistoryFormData formData)
        {
            _formDataPersist = formData;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The returned task completes after Accept passes validation, or after Home with IsOk
        /// false.
        /// </summary>
        public async Task<HistoryDataDialogInfo> ShowAsync(Android.Support.V4.App.FragmentManager manager)
        {
            // A fresh, unset handle for each show, so a later show does not return straight away.
            _waitHandle = new ManualResetEvent(false);

            var haveResultTask = new Task<HistoryDataDialogInfo>(() =>
            {
                ExitTransition = new Slide();
                EnterTransition = new Slide();

                var fragmentTransaction = manager.BeginTransaction();
                // Added into the activity's content container with slide transitions instead of
                // through Show.
                fragmentTransaction.Add(Android.Resource.Id.Content, this);
                fragmentTransaction.Commit();
                // Blocks the task's thread-pool thread, not the UI thread, until Accept or Home
                // sets the handle.
                _waitHandle.WaitOne();

                return Info;
            });
            haveResultTask.Start();
            return await haveResultTask;

        }

        public HistoryDataDialogInfo Info => _hddi;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog dlg = base.OnCreateDialog(savedInstanceState);
            // Drops the window title when the fragment is shown as a dialog.
            dlg.RequestWindowFeature((int)WindowFeatures.NoTitle);
            return dlg;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(R.Layout.layout_histdata_dl, container, false);

            var toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(R.Id.histDataDLToolbar);
            // The form's toolbar becomes the activity's action bar, with a back-style home button
            // that OnOptionsItemSelected treats as cancel.
            toolbar.Title = "New Download";
            ((AppCompatActivity)Activity).SetSupportActionBar(toolbar);
            Android.Support.V7.App.ActionBar actionBar = ((AppCompatActivity)Activity).SupportActionBar;
            if (actionBar != null)
            {
                actionBar.SetDisplayHomeAsUpEnabled(true);
                actionBar.SetHomeButtonEnabled(true);
                actionBar.SetHomeAsUpIndicator(Android.Resource.Drawable.IcMenuRevert);
            }
            // Needed so the Accept menu from OnCreateOptionsMenu is shown and its selections reach
            // this fragment.
            HasOptionsMenu = true;

            _textInput = view.FindViewById<EditText>(R.Id.histDataDLVehicleId);
            _textInput.AfterTextChanged += _textInput_AfterTextChanged;
            _userInput = view.FindViewById<EditText>(R.Id.histDataDLUser);
            _siteInput = view.FindViewById<EditText>(R.Id.histDataDLSiteLocation);
            _userNotes = view.FindViewById<EditText>(R.Id.histDataDLNotes);
            // Only user and site are restored from storage; vehicle ID and notes start empty.
            var hddi = _formDataPersist.GetHistoryDataFormData();
            _userInput.Text = hddi.User;
            _siteInput.Text = hddi.Site;
            _textInput.Hint = "Vehicle ID (required)";
            _userInput.Hint = "User";
            _siteInput.Hint = "Site or Location";
            _userNotes.Hint = "Notes (optional)";

            _textInput.RequestFocus();

            return view;
        }

        private void _textInput_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            var value = _textInput.Text;
            if (!CheckId(value))
            {
                var myIcon = Activity.GetDrawable(R.Drawable.ic_dialog_alert);

                // The error only appears when the text fails CheckId, and an empty field passes
                // that check.
                _textInput.SetError("Only A-Z, a-z or 0-9 are allowed.  No spaces or special characters.", myIcon);
            }
        }

        /// <summary>
        /// Ids containing whitespace or one of the listed special characters are not accepted.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool CheckId(string id)
        {
            // Returns false if any of the listed punctuation marks or any whitespace occurs
            // anywhere, so "TRUCK42" passes while "TRUCK 42" and "TRUCK#42" fail.
            return !Regex.IsMatch(id, @"\`|\~|\!|\@|\#|\$|\%|\^|\&|\*|\(|\)|\+|\=|\[|\{" + 
                                    @"|\]|\}|\||\\|\'|\<|\,|\.|\>|\?|\/|\" + "\"" + @"|\;|\:|\s");
        }

        private bool IsNotEmpty(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing first keeps the activity's own menu items out of this form's toolbar.
            menu.Clear();
            Activity.MenuInflater.Inflate(R.Menu.card_dialog_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case R.Id.cardDialogAccept:
                    // On failure nothing is released and the form stays open for the user to
                    // correct.
                    if (ValidateFormInformation())
                    {
                        _waitHandle.Set();
                        Dismiss();
                        return true;
                    }

                    return false;
                case Android.Resource.Id.Home:
                    // Home cancels the form, so IsOk is false when the waiter reads the info.
                    _hddi.IsOk = false;
                    _waitHandle.Set();
                    Dismiss();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private bool ValidateFormInformation()
        {
            // The fields are copied and IsOk is set before checking, so they hold the latest input
            // even when validation fails. The waiter only sees them after a passing check or after
            // Home.
            _hddi.IsOk = true;

            _hddi.Site = _siteInput.Text;
            _hddi.User = _userInput.Text;
            _hddi.VehicleId = _textInput.Text;
            _hddi.Notes = _userNotes.Text;

            // Site, user and vehicle ID must not be empty; vehicle ID must also be free of
            // disallowed characters.
            return IsNotEmpty(_hddi.Site) && IsNotEmpty(_hddi.User) && IsNotEmpty(_hddi.VehicleId) && CheckId(_hddi.VehicleId);
        }
    }
}
