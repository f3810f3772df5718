/*
 * Inflates the same home_view layout as HomeFragment, but through the framework Fragment class,
 * and wires no handlers to any of its buttons.
 */
using Android.App;
using Android.OS;
using Android.Views;
using MIVOTO.Mobile.Comm;

namespace FendeVan.Fragments
{
	public class MainActivityFragment : Android.App.Fragment
	{

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
            return inflater.Inflate(Resource.Layout.home_view, container, false);
		}
	}
}
