using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.App;

namespace FendeVan.Fragments
{
    /// <summary>
    /// Lets the user pick one controller by name and returns the index tapped.
    /// </summary>
    public class MultiControllerSelectorDialog : DialogFragment
    {
        private readonly string[] _items;
        private ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private int _selected;

        /// <summary>
        /// For the framework when it recreates the dialog; that instance has no items and no
        /// caller waiting on it.
        /// </summary>
        public MultiControllerSelectorDialog()
        {
        }

        public MultiControllerSelectorDialog(string[] items)
        {
            _items = items;
        }

        /// <summary>
        /// The returned index is the position in the items array, or -1 when the dialog is
        /// cancelled (back or a touch outside) without a choice.
        /// </summary>
        public async Task<int> ShowAsync(FragmentManager manager)
        {
            _waitHandle = new ManualResetEvent(false);
            
            Show(manager, "tag");

            // WaitOne runs on a worker task because it blocks and the tap handler that releases it
            // runs on the UI thread.
            var task = new Task<int>(() =>
            {
                _waitHandle.WaitOne();
                return _selected;
            });
            task.Start();
            return await task;
        }

        public override Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateDialog(savedInstanceState);
            var builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle("Multiple Controllers Found: Select Target");
            builder.SetItems(_items, (e, args) =>
            {
                _selected = args.Which;
                _waitHandle.Set();
            });
            return builder.Create();
        }

        public override void OnCancel(Android.Content.IDialogInterface dialog)
        {
            _selected = -1;
            _waitHandle.Set();
            base.OnCancel(dialog);
        }
    }
}
