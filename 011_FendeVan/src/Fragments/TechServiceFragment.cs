/*
 * A framework Fragment that leaves view creation to the base class, which returns null by default,
 * so it shows no view of its own.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace FendeVan.Fragments
{
    public class TechServiceFragment : Android.App.Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
