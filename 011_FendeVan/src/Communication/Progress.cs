/*
 * Shows one shared indeterminate spinner dialog for the whole app through a lazily created
 * singleton. SetProgress builds the dialog on first use, shows it and updates its message.
 * DismissProgress hides it and clears the setup flag, so the next SetProgress builds a fresh
 * dialog for whichever activity it is given then. All dialog work is posted with RunOnUiThread, so
 * callers may run on background threads.
 */
using Android.App;
using System;

namespace FendeVan.Communication
{
    public class Progress
    {
        private static readonly Lazy<Progress> _instance = new Lazy<Progress>(() => { return new Progress(); });

        /// <summary>
        /// Static and shared by every caller; it belongs to the activity that was passed when it
        /// was last built.
        /// </summary>
        private static ProgressDialog _progress;

        private bool _isSetup=false;

        public static Progress Instance
        {
            get { return _instance.Value; }
        }

        private Progress()
        {
        }

        private void SetupProgressDialog(Activity activity)
        {
            if(!_isSetup)
            {
                activity.RunOnUiThread(() =>
                {
                    _progress = new ProgressDialog(activity) { Indeterminate = true };
                    _progress.SetProgressStyle(ProgressDialogStyle.Spinner);
                    _progress.SetCancelable(true);
                    _progress.SetCanceledOnTouchOutside(false);
                });
                _isSetup = true;
            }
        }

        public void SetProgress(string msg, Activity activity)
        {
            SetupProgressDialog(activity);
            // Show runs only while the dialog is hidden; the message below is updated in every
            // case. The check is posted too, so it runs after the posted creation.
            activity.RunOnUiThread(() =>
            {
                if (!_progress.IsShowing)
                {
                    _progress.Show();
                }
            });

            activity.RunOnUiThread(()=> {

                _progress.SetMessage(msg);
            });
            
        }

        public void DismissProgress(Activity activity)
        {
            SetupProgressDialog(activity);
            activity.RunOnUiThread(() =>
            {
                if (_progress.IsShowing)
                {
                    _progress.Dismiss();
                }
            });

            // Clearing the flag makes the next SetProgress create a new dialog instead of reusing
            // this one.
            _isSetup = false;
        }
    }
}
