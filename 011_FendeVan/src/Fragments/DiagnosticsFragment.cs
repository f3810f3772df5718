/*
 * Shows the diagnostics held by a communication object as a list, with pull-to-refresh, a
 * confirmed clear action and a "Refreshed … ago" label. The constructor captures the object's
 * diagnostics container and loads a CP info file once. Each rebuild maps every entry through
 * DiagInfoMapper, keeps the user-visible ones, and shows either the diagnostics adapter or an
 * empty-state adapter. A one-second timer, started in OnCreateView and stopped in OnDestroyView,
 * keeps the label current from a refresh time that survives recreation through the saved instance
 * state. Tapping a row passes that entry as JSON to a detail activity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using FendeVan.Adapters;
using MIVOTO.Mobile.Comm;
using MIVOTO.Tools.Diagnostics.Diagnostics;
using Android.Runtime;
using Android.Support.V4.App;
using System;
using MIVOTO.Core.Extensions;
using MIVOTO.Mobile.Comm.Data;
using Newtonsoft.Json;
using MIVOTO.Tools.Diagnostics.Model;
using System.Timers;

namespace FendeVan.Fragments
{
    public class DiagnosticsFragment : Fragment
    {
        private string TAG = "DiagnosticsFragment";

        /// <summary>
        /// SetDiagnostics reads DiagCollection and Hours from this captured object on every call
        /// rather than asking comm for a new one.
        /// </summary>
        public DiagnosticCommInfo DiagInfo { get; }

        private RecyclerView _recyclerView;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private readonly IStorageHelper _storageHelper;
        /// <summary>
        /// Loaded once per fragment instance and handed to the mapper for every diagnostic entry.
        /// </summary>
        private readonly CPDiagInfos _cpDiagTsInfo;

        private Comm _comm;

        private Button _clearButton;

        private DiagnosticAdapter _myDiagAdapter;
        private EmptyAdapter _myEmptyAdapter;

        /// <summary>
        /// Adapter_ItemClick indexes this list by adapter position, so it must be the same filtered
        /// list the adapter was given.
        /// </summary>
        private List<DiagnosticInfo> _diagnosticInfos = new List<DiagnosticInfo>();

        private LinearLayoutManager _linearLayoutManager;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        /// switches to the UI thread.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Kept in round-trip "O" format so it can go into a Bundle as a string and be read back by
        /// DateTime.Parse in SetRefreshTime.
        /// </summary>
        private string _refreshTime = DateTime.Now.ToString("O");
        private TextView _refreshText;



        public DiagnosticsFragment(Comm comm, IStorageHelper storageHelper)
        {
            DiagInfo = comm.Diagnostics;
            _comm = comm;
            _storageHelper = storageHelper;
            // GetDiagInfos reads _comm and _storageHelper, so it has to run after both are
            // assigned.
            _cpDiagTsInfo = GetDiagInfos();
            Log.Debug(TAG, "Constructor");
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // On recreation the label keeps counting from the last real refresh rather than
            // starting at zero; without a saved value it falls back to now.
            if(savedInstanceState != null)
            {
                _refreshTime = savedInstanceState.GetString("refreshTime", DateTime.Now.ToString("O"));
            }

            Log.Debug(TAG, "OnCreate");
            // Created here but started only once a view exists, so ticks never reach a null
            // _refreshText.
            _timer = new Timer(1000);
            _timer.Elapsed += RefreshTimerElapsed;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("refreshTime", _refreshTime);
        }

        public override void OnPause()
        {
            base.OnPause();
            Log.Debug(TAG, "OnPause");
        }

        private async void RefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Any exception here, such as when Activity is no longer available, is written to
                // the console instead of escaping the timer thread.
                Activity.RunOnUiThread((() =>
                {
                    SetRefreshTime();
                }));


            }
            catch
            (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        #region Lifecycle

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Debug(TAG, "OnCreateView");

            var view = inflater.Inflate(Resource.Layout.fragment_diagnostics, container, false);

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            _linearLayoutManager = new LinearLayoutManager(view.Context);
            _recyclerView.SetLayoutManager(_linearLayoutManager);
            DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(_recyclerView.Context, _linearLayoutManager.Orientation);
            _recyclerView.AddItemDecoration(dividerItemDecoration);

            _refreshText = view.FindViewById<TextView>(Resource.Id.refreshTextView);

            _clearButton = view.FindViewById<Button>(Resource.Id.clearDiagnostics);
            _clearButton.Click += _clearButton_Click;


            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.main_content);
            // SwipeRefresh turns the spinner off itself once the list is rebuilt.
            _swipeRefreshLayout.Refresh += async delegate { await SwipeRefresh(); };

            _myDiagAdapter = new DiagnosticAdapter(_diagnosticInfos);
            _myDiagAdapter.ItemClick += Adapter_ItemClick;

            _myEmptyAdapter = new EmptyAdapter("No Diagnostics :-)");

            // Fills the list from whatever DiagInfo already holds, before any read from the
            // device.
            SetDiagnostics(_recyclerView);
            SetRefreshTime();
            _timer.Start();
            return view;
        }

        private async Task SwipeRefresh()
        {
            // The list is rebuilt from DiagInfo whether or not the read reports success.
            await RefreshDiagnostics();
            SetDiagnostics(_recyclerView);
            _swipeRefreshLayout.Refreshing = false;
            _refreshTime = DateTime.Now.ToString("O");
            SetRefreshTime();
        }

        private void SetRefreshTime()
        {
            // The stored string parses back to local time, so the difference is the elapsed time
            // since the last refresh.
            TimeSpan ts = DateTime.Now - DateTime.Parse(_refreshTime);
            _refreshText.Text = "Refreshed "+ FormatTS(ts) + " ago";
        }

        /// <summary>
        /// Whole seconds are shown up to 120, whole minutes above, both truncated: 0.4 s gives "0
        /// second", 45.9 s gives "45 seconds", 120 s gives "120 seconds", 179 s gives 179/60 = 2
        /// and "2 minutes".
        /// </summary>
        private string FormatTS(TimeSpan ts)
        {
            string tsDisplay = string.Format("{0}{1}",
                    (int)ts.TotalSeconds,
                    (int)ts.TotalSeconds > 1 ? " seconds" : " second");
            if (ts.TotalSeconds > 120)
            {
                int minutes = (int)(ts.TotalSeconds / 60);
                tsDisplay = string.Format("{0}{1}",
                    minutes,
                    minutes > 1 ? " minutes" : " minute");
            }
            return tsDisplay;
        }

        #endregion
        private async void _clearButton_Click(object sender, EventArgs e)
        {
            YesNoDialog dialog = new YesNoDialog("Yes", "No", "Clear Diagnostics?");
            if (await dialog.ShowAsync(Activity.SupportFragmentManager))
            {
                // After the device is cleared the spinner is shown by hand, because setting the
                // list's data does not trigger the swipe gesture.
                await _comm.TryClearDiagnostics();
                _swipeRefreshLayout.Refreshing = true;
                await SwipeRefresh();
            }
        }

        public override void OnDestroyView()
        {
            Log.Debug(TAG, "OnDestroyView");
            // Stopping here keeps ticks from writing to a destroyed view; the next OnCreateView
            // starts the timer again.
            _timer.Stop();
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            Log.Debug(TAG, "OnDestroy");
            base.OnDestroy();
        }
        #region SetupView Methods
        private async Task<bool> RefreshDiagnostics()
        {
            return await _comm.TryReadDiagnostics();
        }

        private void SetDiagnostics(RecyclerView recyclerView)
        {
            // 1. Get collection of IDiagnosticBase objecst from comm
            // 2. Run them through mapper to get DiagnosticInfo objects
            // 3. Set recyclerview

            _diagnosticInfos = DiagInfo
                .DiagCollection
                .Select(x => DiagInfoMapper.MapFromIDiagnosticBase(x.Value, DiagInfo.Hours, _cpDiagTsInfo))
                .Where(x => x.IsUserVisible).ToList();

            // The same adapter instance is reused: its items are replaced and it is set on the
            // RecyclerView again so the new list is drawn.
            if (_diagnosticInfos.Any())
            {
                _myDiagAdapter.Items = _diagnosticInfos;
                recyclerView.SetAdapter(_myDiagAdapter);
            }
            else
            {
                recyclerView.SetAdapter(_myEmptyAdapter);
            }
        }
        private void Adapter_ItemClick(object sender, DiagnosticAdapterClickEventArgs e)
        {
            Intent intent = new Intent(Context, typeof(DiagDetailActivity));
            // Intent extras carry strings, so the tapped entry travels as JSON under the key
            // "diag".
            string dtc = JsonConvert.SerializeObject(_diagnosticInfos[e.Position]);
            intent.PutExtra("diag", dtc);

            TextView testTextView = e.View.FindViewById<TextView>(Resource.Id.textView_status_icon);
            // The tapped row is the shared element, paired with the detail screen through the
            // transition name.
            ActivityOptionsCompat options = ActivityOptionsCompat.
            MakeSceneTransitionAnimation(Activity, e.View, "diag_activity_transition");
            StartActivity(intent, options.ToBundle());
        }

        #endregion

        #region Private Methods
        private CPDiagInfos GetDiagInfos()
        {
            // The file name is the controller's ServiceID plus ".txt", passed together with
            // "CP.txt" to the storage helper.
            string tsFileName = _comm.ControllerInfo.ServiceID + ".txt";
            return _storageHelper.GetCPInfoFile(tsFileName, "CP.txt");
        }

        #endregion
    }
}
