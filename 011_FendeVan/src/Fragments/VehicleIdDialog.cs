/*
 * Asks the user for a vehicle ID in a dialog and returns the typed text through an awaitable call.
 * ShowAsync shows the dialog and waits, on a thread-pool task, for a ManualResetEvent that the OK
 * or Cancel handler sets. Typed text is flagged when it contains punctuation or whitespace.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Widget;
using Android.Support.V4.App;


namespace FendeVan.Fragments
{
    public class VehicleIdDialog : Android.Support.V4.App.DialogFragment
    {
        EditText _textInput;
        string _vehicleId;
        ManualResetEvent _waitHandle;

        /// <summary>
        /// The returned task finishes only when a button handler calls Set, and the waiting thread
        /// stays blocked until then.
        /// </summary>
        public async Task<string> ShowAsync(Android.Support.V4.App.FragmentManager manager)
        {
            _waitHandle = new ManualResetEvent(false);
            // Kept, not recreated, when the activity is recreated, so the handlers still set the
            // event this task waits on.
            RetainInstance = true;
            Show(manager, "tag");
            var task = new Task<string>(() =>
            {
                _waitHandle.WaitOne();
                return _vehicleId;
            });
            task.Start();
            return await task;
        }
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreateDialog(savedInstanceState);

            var builder = new AlertDialog.Builder(Activity);
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.vehicle_id_user_entry, null);
            if (view != null)
            {
                _textInput = view.FindViewById<EditText>(Resource.Id.vehicleIdText);
                _textInput.AfterTextChanged += _textInput_AfterTextChanged;

                builder.SetView(view)
                       .SetPositiveButton("OK", HandlePositiveButtonClick)
                       .SetNegativeButton("Cancel", HandleNegativeButtonClick);
            }

            return builder.Create();
        }

        /// <summary>
        /// Runs after every edit and flags bad text with an icon and a message. It does not stop OK
        /// from returning the text as typed.
        /// </summary>
        private void _textInput_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            var idText = _textInput.Text;
            if (!CheckId(idText))
            {
                Drawable err = Activity.GetDrawable(Resource.Drawable.abc_ic_clear_material);
                _textInput.SetError("Only A-Z, a-z or 0-9 are allowed.  No spaces or special characters.", err);
            }
        }

        /// <summary>
        /// Returns true when none of the listed punctuation marks or whitespace occur: "AB12"
        /// passes, while "AB 12" or "AB.12" fails.
        /// </summary>
        bool CheckId(string id)
        {
            return !Regex.IsMatch(id, @"\`|\~|\!|\@|\#|\$|\%|\^|\&|\*|\(|\)|\+|\=|\[|\{|\]|\}|\||\\|\'|\<|\,|\.|\>|\?|\/|\""|\;|\:|\s");
        }

        /// <summary>
        /// The text is stored before Set so the waiting task reads it.
        /// </summary>
        void HandlePositiveButtonClick(object sender, DialogClickEventArgs e)
        {
            var dialog = (AlertDialog)sender;
            _vehicleId = _textInput.Text;
            _waitHandle.Set();
        }

        /// <summary>
        /// Nothing is stored here, so the result is whatever _vehicleId already holds, which is
        /// null on a first use.
        /// </summary>
        void HandleNegativeButtonClick(object sender, DialogClickEventArgs e)
        {
            var dialog = (AlertDialog)sender;
            _waitHandle.Set();
            dialog.Dismiss();
        }
    }
}
