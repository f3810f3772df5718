/*
 * Hosts a three-tab pager for a connected controller. OnCreateView inflates the layout, calls
 * PrepareDataResources to build the tab titles and child fragments, and hands both to a
 * ConnectedAdapter attached to the ViewPager, with the TabLayout tied to that pager. All three
 * pages share the Comm passed to the constructor, along with one StorageHelper created each time
 * the view is built.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using MIVOTO.Mobile.Comm;
using FendeVan.Adapters;
using FendeVan.Communication;
using Fragment = Android.Support.V4.App.Fragment;
using R = EMPocket2._0.Droid.Resource;
using System.Collections.Generic;
using System.Linq;
using Android.Util;

namespace FendeVan.Fragments
{
    public class ConnectedFragment : Android.Support.V4.App.Fragment
    {
        private  const string TAG = "ConnectedFragment";

        public List<string> Titles { get; set; }
        public List<Android.Support.V4.App.Fragment> Fragments { get; set; }

        private readonly Comm _comm;

        public ConnectedFragment(Comm comm)
        {
            _comm = comm;
            Log.Debug(TAG, "Constructor");
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Log.Debug(TAG, "OnDestroyView");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Debug(TAG, "OnCreateView");
            var view = inflater.Inflate(R.Layout.layout_tabbed_viewpager, container, false);
            var viewPager = view.FindViewById<ViewPager>(R.Id.connectedViewPager);
            var tabLayout = view.FindViewById<Android.Support.Design.Widget.TabLayout>(R.Id.connectedTabLayout);

            PrepareDataResources();
            // ChildFragmentManager keeps the pages nested inside this fragment, and the titles are
            // wrapped as Java strings for the adapter.
            var adapter = new ConnectedAdapter(ChildFragmentManager, Fragments, Titles.Select(x => new Java.Lang.String(x)).ToList());
            viewPager.Adapter = adapter;
            tabLayout.SetupWithViewPager(viewPager);

            return view;
        }

        /// <summary>
        /// Runs on every OnCreateView, so each recreated view gets new title and page lists. Both
        /// lists are kept in the same order: Diagnostics, History, Info.
        /// </summary>
        private void PrepareDataResources()
        {
            var storageHelper = new StorageHelper();
            Titles = new List<string>
            {
                "Diagnostics",
                "History",
                "Info"
            };

            Fragments = new List<Android.Support.V4.App.Fragment>
            {
                new DiagnosticsFragment(_comm, storageHelper),
                new HistoryDataFragment(_comm, storageHelper),
                new ControllerInfoFragment(_comm.ControllerInfo, _comm.DashID, storageHelper)
            };
        }
    }
}
