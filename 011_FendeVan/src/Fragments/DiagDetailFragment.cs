/*
 * Shows one diagnostic item as two tabbed pages, Troubleshoot and Analysis, each a child fragment
 * built from the same DiagnosticInfo. OnCreateView inflates the layout, rebuilds Titles and
 * Fragments, and gives both lists to a pager adapter that the tab strip follows. Both lists are
 * replaced on every OnCreateView, so a recreated view gets new page fragments rather than reusing
 * the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using MIVOTO.Tools.Diagnostics.Diagnostics;
using Java.Lang;
using Android.Support.V4.View;
using Android.Support.Design.Widget;

namespace FendeVan.Fragments
{
    public class DiagDetailFragment : Fragment
    {
        private const string TAG = "DiagDetailFragment";

        /// <summary>
        /// Set only by the constructor and passed to both child pages, so they all describe the
        /// same item.
        /// </summary>
        public DiagnosticInfo DiagInfo { get;}
        public List<string> Titles { get; set; }

        public List<Fragment> Fragments { get; set; }

        public DiagDetailFragment(DiagnosticInfo diagInfo)
        {
            DiagInfo = diagInfo;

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

            var view = inflater.Inflate(Resource.Layout.fragment_diag_detail, container, false);

            var viewPager = view.FindViewById<ViewPager>(Resource.Id.diag_detail_viewpager);
            var tabLayout = view.FindViewById<TabLayout>(Resource.Id.diag_detail_tabs);

            // Must run before the adapter is built, because the adapter reads Titles and Fragments
            // in the next statement.
            PrepareDataResources();

            // The adapter uses the child manager, so the pages go with this fragment's view. Titles
            // are turned into Java strings in the same order as Fragments, so tab i is labelled
            // Titles[i].
            var adapter = new FendeVan.Adapters.ConnectedAdapter(ChildFragmentManager, Fragments, Titles.Select(x => new Java.Lang.String(x)).ToList());
            viewPager.Adapter = adapter;
            // SetupWithViewPager creates one tab per adapter page and takes each tab's label from
            // the adapter's page title for that position.
            tabLayout.SetupWithViewPager(viewPager);

            return view;
        }

        /// <summary>
        /// Keeps the two lists parallel by index: 0 is Troubleshoot in both lists and 1 is
        /// Analysis. The adapter pairs titles and pages by position.
        /// </summary>
        private void PrepareDataResources()
        {
            var titles = new List<string>();
            titles.Add("Troubleshoot");
            titles.Add("Analysis");
            Titles = titles;

            var fragments = new List<Fragment>();
            fragments.Add(new DiagnosticTroubleshoot(DiagInfo));
            fragments.Add(new DiagnosticAnalysis(DiagInfo));
            Fragments = fragments;
        }
    }
}
