/*
 * Pages a fixed set of fragments in a view pager, with one title per page. Fragments and Titles
 * are parallel lists read by position, so Titles needs an entry for every fragment.
 */
using System.Collections.Generic;
using Android.Support.V4.App;
using Java.Lang;

namespace FendeVan.Adapters
{
    public class ConnectedAdapter : FragmentStatePagerAdapter
    {
        public List<Fragment> Fragments { get; }

        public List<Java.Lang.String> Titles { get; }

        public ConnectedAdapter(FragmentManager fm, List<Fragment> fragments, List<Java.Lang.String> titles) : base(fm)
        {
            Fragments = fragments;
            Titles = titles;
        }

        public override int Count => Fragments.Count;

        public override Fragment GetItem(int position)
        {
            return Fragments[position];
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // Reporting every page as gone makes the pager rebuild all pages whenever the data set
            // changes.
            return PositionNone;
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return Titles[position];
        }
    }
}
