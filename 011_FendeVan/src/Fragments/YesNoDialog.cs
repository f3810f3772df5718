/*
 * Shows a message with two caller-labelled buttons and returns, through an awaitable call, whether
 * the yes button was pressed. It follows the same pattern as VehicleIdDialog: a thread-pool task
 * blocks on a ManualResetEvent until a button handler records the choice and sets the event; a
 * cancel (back or a touch outside) sets it with no as the choice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace FendeVan.Fragments
{
    public class YesNoDialog : Android.Support.V4.App.DialogFragment
    {
        readonly string _yesButton;
        readonly string _noButton;
        readonly string _message;
        bool _isYesSelected;
        ManualResetEvent _waitHandle;

        public YesNoDialog(string yesButton, string noButton, string message)
        {
            _yesButton = yesButton;
            _noButton = noButton;
            _message = message;
        }

        public async Task<bool> ShowAsync(Android.Support.V4.App.FragmentManager manager)
        {
            // A new, unsignalled event is made on every call, so each showing waits for its own
            // button press.
            _waitHandle = new ManualResetEvent(false);
            Show(manager, "tag");
            var task = new Task<bool>(() =>
            {
                _waitHandle.WaitOne();
                return _isYesSelected;
            });
            task.Start();
            return await task;
        }


        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreateDialog(savedInstanceState);

            var builder = new AlertDialog.Builder(Activity);
            builder.SetMessage(_message)
                   .SetPositiveButton(_yesButton, HandlePositiveButtonClick)
                   .SetNegativeButton(_noButton, HandleNegativeButtonClick);

            return builder.Create();
        }

        void HandlePositiveButtonClick(object sender, DialogClickEventArgs e)
        {
            var dialog = (AlertDialog)sender;
            // The choice is written before Set so the released task returns it.
            _isYesSelected = true;
            _waitHandle.Set();
        }

        void HandleNegativeButtonClick(object sender, DialogClickEventArgs e)
        {
            var dialog = (AlertDialog)sender;
            // Records no for the negative button, then dismisses the dialog explicitly.
            _isYesSelected = false;
            _waitHandle.Set();
            dialog.Dismiss();
        }

        /// <summary>
        /// Back or a touch outside the dialog counts as no, so the waiting task still finishes.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            _waitHandle.Set();
            base.OnCancel(dialog);
        }
    }
}
