/*
 * Shows an indeterminate spinner with a line of text, and exposes an IProgress<string> whose
 * reports replace that text. Progress is null until OnCreateView runs, and each new view gets a
 * new reporter tied to its own TextView.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Support.V4.App;
using Android.Support.V7.Widget;

using Android.Content;

using MIVOTO.Mobile.Comm;

namespace FendeVan.Fragments
{
    public class ConnectingFragmentcs : Android.Support.V4.App.Fragment
    {
        private IProgress<string> _progress;
        public IProgress<string> Progress => _progress;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_connecting, container, false);
            var progressBar = view.FindViewById<ProgressBar>(Resource.Id.connecting_progress_bar);
            progressBar.Indeterminate = true;

            var text = view.FindViewById<TextView>(Resource.Id.loading_text);

            // Progress<string> captures the UI thread's synchronization context when it is created
            // here, so reports made from background work update the TextView on the UI thread.
            _progress = new Progress<string>((p) =>
            {
                text.Text = p;
            });

            return view;
        }
    }
}
