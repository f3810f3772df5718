/*
 * Lists discovered adapters for the connection type chosen on the previous screen and lets the
 * user save one as the default. OnCreateView sets up the list and swipe-to-refresh, and OnStart
 * runs ManualRefresh on a thread-pool thread. Both refresh paths call FindDevicesAsync with the
 * saved selection, then SetList, which keeps only available devices. Tapping an item asks for
 * confirmation, writes the adapter name and selection to shared preferences and closes the
 * activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Comm.RP1210;
using EMPocket2._0.Droid;
using FendeVan.Adapters;
using Android.Preferences;
using Android.Util;

namespace FendeVan.Fragments
{
    public class DlaSelectionDetailFragment : Android.Support.V4.App.Fragment
    {
        private RecyclerView _recyclerView;
        private LinearLayoutManager _linearLayoutManager;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private DlaChooserDetailAdapter _adapter;
        /// <summary>
        /// Index of the connection type chosen in the previous list; passed to FindDevices and
        /// saved as pref_chooserAlt. Kept in the saved state, so a recreated fragment keeps it.
        /// </summary>
        private int _selection;

        public DlaSelectionDetailFragment(int selection)
        {
            _selection = selection;
        }

        /// <summary>
        /// Used by the system when it recreates the fragment; OnCreate restores the selection.
        /// </summary>
        public DlaSelectionDetailFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                // The index is stored as text, and a missing key falls back to "0".
                _selection = int.Parse(savedInstanceState.GetString("selection", "0"));
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("selection", _selection.ToString());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_chooserdetail_swiperecyclerview, container, false);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.chooseDetailRecyclerView);
            _linearLayoutManager = new LinearLayoutManager(view.Context);
            _recyclerView.SetLayoutManager(_linearLayoutManager);
            var dividerItemDecoration = new DividerItemDecoration(_recyclerView.Context, _linearLayoutManager.Orientation);
            _recyclerView.AddItemDecoration(dividerItemDecoration);

            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.chooseDetailSwipeRefreshLayout);
            // The layout shows its own spinner on a swipe, so SwipeRefresh only has to turn it off
            // once the list is set.
            _swipeRefreshLayout.Refresh += async (sender, args) =>
            {
                await SwipeRefresh();
            };

            // The adapter starts empty and is only attached to the list in SetList, after the
            // first discovery finishes.
            _adapter = new DlaChooserDetailAdapter(new List<DiscoveredDevice>());
            _adapter.ItemClick += _adapter_ItemClick;

            return view;
        }

        private async void _adapter_ItemClick(object sender, DlaChooserDetailAdapterClickEventArgs e)
        {
            var adapther = (DlaChooserDetailAdapter)sender;
            // The position indexes the adapter's current item list, which SetList has already
            // filtered to available devices.
            var discoveredDevice = adapther.Items[e.Position];
            var dialog = new YesNoDialog("Set as Default", "Cancel", $"Set {discoveredDevice.Name} as Default Adapter?");
            // Nothing is saved when the user picks Cancel, and the list stays open.
            if (await dialog.ShowAsync(FragmentManager))
            {
                var pref = PreferenceManager.GetDefaultSharedPreferences(Activity);
                var editor = pref.Edit();
                editor.PutString("dlaName", discoveredDevice.Name);
                // The selection is saved with the device name so the chosen connection type is
                // remembered along with it.
                editor.PutString("pref_chooserAlt", _selection.ToString());
                // Commit writes the preferences before the activity is finished.
                editor.Commit();
                Activity.Finish();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Discovery runs off the UI thread each time the fragment starts, so returning to the
            // screen searches again.
            Task.Run(ManualRefresh);
        }

        private async Task SwipeRefresh()
        {
            SetList(await FindDevicesAsync(_selection));
            _swipeRefreshLayout.Refreshing = false;
        }

        private async Task ManualRefresh()
        {
            // ManualRefresh runs on a thread-pool thread, so the spinner is toggled through the UI
            // thread.
            Activity.RunOnUiThread(() => { _swipeRefreshLayout.Refreshing = true; });
            SetList(await FindDevicesAsync(_selection));
            Activity.RunOnUiThread(() => { _swipeRefreshLayout.Refreshing = false; });
        }

        private void SetList(DLAInfo devices)
        {
            // Unavailable devices are dropped here. The adapter is then re-attached on the UI
            // thread so the list is rebuilt from the new items.
            _adapter.Items = devices.DLAs.Where(x => x.Available).ToList();
            Activity.RunOnUiThread(() => { _recyclerView.SetAdapter(_adapter); });

        }

        /// <summary>
        /// Waits up to 10 seconds for discovery and shows a help alert when no available device is
        /// found or the wait runs out.
        /// </summary>
        private async Task<DLAInfo> FindDevicesAsync(int optionValue)
        {
            var timedOut = false;

            var dla = new DLA(new Rp1210Api(Activity));
            // The discovery call is wrapped in an unstarted task so that, once started, the
            // timeout wait can be applied to it.
            var task = new Task<DLAInfo>(() => dla.FindDevices(optionValue.ToString()));
            try
            {
                task.Start();
                await task.TimeoutAfter(TimeSpan.FromMilliseconds(10000));
            }
            catch (TimeoutException)
            {
                // A timeout only sets the flag. Discovery keeps running and its result is still
                // used below.
                timedOut = true;
            }

           

            // After a timeout, this awaits discovery until it actually finishes, without blocking
            // the UI thread, so the method can still take longer than 10 seconds. Only devices
            // that answer are listed.
            if (!(await task).DLAs.Any(x => x.Available) || timedOut)
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Bluetooth: Make sure the adapter is listed in your list of available Bluetooth devices.");
                sb.AppendLine();
                sb.AppendLine("Wi-Fi: Make sure the adapter is on the same network as your device.");

                Activity.RunOnUiThread(() => { ShowAlert("No Adapters Found", sb.ToString()); });
            }
            // The task has already completed at this point, so reading Result does not wait.
            return task.Result;
        }

        private void ShowAlert(string title, string message)
        {
            var builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            // The button has no action of its own and only closes the alert.
            builder.SetPositiveButton("Ok", (sender, args) =>
            {
                
            });
            builder.Show();
        }
    }
}
