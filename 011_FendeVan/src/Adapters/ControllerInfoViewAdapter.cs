/*
 * Shows controller info as title/value pairs in ListView rows. GetView reuses recycled rows: a
 * holder stored in each row's Tag caches its two text views, so FindViewById runs only when a row
 * is first inflated. The indexer returns the pair at a position, and Count reports no rows when
 * the list is null.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;


namespace FendeVan.Adapters
{
    public class ControllerInfoValue
    {
        public ControllerInfoValue(string title, string value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get;  }

        public string Value { get; }


    }

    class ControllerInfoViewAdapter: BaseAdapter<ControllerInfoValue>
    {
        List<ControllerInfoValue> _values;
        readonly Context _context;

        public ControllerInfoViewAdapter(Context context, List<ControllerInfoValue> values)
        {
            _context = context;
            _values = values;
        }

        /// <summary>
        /// Returns the position itself, boxed as a Java object, rather than the pair; use the
        /// indexer to get the data.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override ControllerInfoValue this[int position] => _values[position];

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ControllerInfoViewAdapterViewHolder holder = null;

            // A convertView without a holder in its Tag is treated as if there were no view, and a
            // new row is inflated.
            if (view != null)
                holder = view.Tag as ControllerInfoViewAdapterViewHolder;

            if (holder == null)
            {
                holder = new ControllerInfoViewAdapterViewHolder();
                var inflater = _context.GetSystemService(Context.LayoutInflaterService).JavaCast<LayoutInflater>();
                int layoutId = Resource.Layout.vode_list_item;
                view = inflater.Inflate(layoutId, parent, false);
                holder.IdView = view.FindViewById<TextView>(Resource.Id.content);
                holder.ContentView = view.FindViewById<TextView>(Resource.Id.details);
                view.Tag = holder;
            }

            // Title goes into the "content" view and Value into the "details" view.
            holder.IdView.Text = this[position].Title;
            holder.ContentView.Text = this[position].Value;

            return view;
        }

        public override int Count => _values?.Count ?? 0;
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can be stored in View.Tag.
    /// </summary>
    class ControllerInfoViewAdapterViewHolder : Java.Lang.Object
    {
        //Your adapter views to re-use
        public TextView IdView { get; set; }

        public TextView ContentView { get; set; }

    }
}
