/*
 * Shows the list of connection types and opens the matching detail screen on a tap. OnCreateView
 * builds a vertical RecyclerView with dividers, and SetAdapterList attaches a DlaChooserAdapter
 * with a click handler. Adapter_ItemClick passes the tapped position to a new
 * DlaSelectionDetailFragment.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using EMPocket2._0.Droid;
using FendeVan.Adapters;
using R = EMPocket2._0.Droid.Resource;
using System;

namespace FendeVan.Fragments
{
    public class DlaSelectionFragment : Android.Support.V4.App.Fragment
    {
        private string TAG = "DlaSelectionFragment";
        private RecyclerView _recyclerView;
        private LinearLayoutManager _linearLayoutManager;
        private DlaChooserAdapter _dlaChooserAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Android.Util.Log.Debug(TAG, "OnCreate");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Util.Log.Debug(TAG, "OnCreateView");
            var view = inflater.Inflate(R.Layout.layout_chooser_listview, container, false);
            _recyclerView = view.FindViewById<RecyclerView>(R.Id.chooserRecyclerView);
            _linearLayoutManager = new LinearLayoutManager(view.Context);
            _recyclerView.SetLayoutManager(_linearLayoutManager);
            var dividerItemDecoration = new DividerItemDecoration(_recyclerView.Context, _linearLayoutManager.Orientation);
            _recyclerView.AddItemDecoration(dividerItemDecoration);

            SetAdapterList(_recyclerView);

            return view;
        }

        private void SetAdapterList(RecyclerView recyclerView)
        {
            // The RecyclerView was just inflated, so it has no adapter yet, and a new one is
            // created and attached.
            _dlaChooserAdapter = (DlaChooserAdapter)recyclerView.GetAdapter();
            if (_dlaChooserAdapter == null)
            {
                var adapter = new DlaChooserAdapter();
                adapter.ItemClick += Adapter_ItemClick;
                recyclerView.SetAdapter(adapter);
            }
        }

        private void Adapter_ItemClick(object sender, DlaChooserAdapterClickEventArgs e)
        {
            // The tapped position becomes the detail screen's selection index, which that screen
            // passes to discovery and saves with the chosen device.
            var newSelection = new DlaSelectionDetailFragment(e.Position);

            // The detail screen replaces whatever is in the main connection frame, and the
            // back-stack entry lets Back return to this list.
            Activity.SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.MainConnectionFrameLayout, newSelection, "addDlaDetail")
                .AddToBackStack("dladetail")
                .Commit();
        }
    }
}
