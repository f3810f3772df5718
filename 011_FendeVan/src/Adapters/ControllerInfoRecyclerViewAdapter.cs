/*
 * Shows a fixed array of controller title/value pairs in a RecyclerView, using the same row layout
 * as the ListView adapter. Each view holder caches the row's two text views. When it is created,
 * it also hooks the row's click and long-click to callbacks that raise ItemClick and
 * ItemLongClick. The events carry MyRecyclerViewAdapterClickEventArgs with the row view and the
 * position the row holds when touched, which indexes the array passed to the constructor.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace FendeVan.Adapters
{
    public class ControllerInfoRecyclerViewAdapter : RecyclerView.Adapter
    {
        private ControllerInfoValue[] items;

        public event EventHandler<MyRecyclerViewAdapterClickEventArgs> ItemClick;
        public event EventHandler<MyRecyclerViewAdapterClickEventArgs> ItemLongClick;

        /// <summary>
        /// The array is kept as given, and the row count follows its length, so it must not be
        /// null.
        /// </summary>
        public ControllerInfoRecyclerViewAdapter(ControllerInfoValue[] data)
        {
            items = data;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutId = Resource.Layout.vode_list_item;

            return new ControllerInfoRecyclerViewAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false), OnClick, OnLongClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];
            var holder = viewHolder as ControllerInfoRecyclerViewAdapterViewHolder;

            // Title goes into the "content" view and Value into the "details" view.
            holder.IdView.Text = item.Title;
            holder.ContentView.Text = item.Value;
        }

        public override int ItemCount => items.Length;

        // Raise an event when the item-click takes place:
        private void OnClick(MyRecyclerViewAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }

        private void OnLongClick(MyRecyclerViewAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
    }

    public class ControllerInfoRecyclerViewAdapterViewHolder : RecyclerView.ViewHolder
    {
        // Get references to the views defined in the CardView layout.
        public TextView IdView { get; set; }

        public TextView ContentView { get; set; }


        public ControllerInfoRecyclerViewAdapterViewHolder(View itemView, Action<MyRecyclerViewAdapterClickEventArgs> clickListener,
                            Action<MyRecyclerViewAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            // Locate and cache view references:
            IdView = itemView.FindViewById<TextView>(Resource.Id.content);
            ContentView = itemView.FindViewById<TextView>(Resource.Id.details);

            // AdapterPosition is read at touch time, so a recycled holder reports the row it
            // currently shows.
            itemView.Click += (sender, e) => clickListener(new MyRecyclerViewAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new MyRecyclerViewAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    public class ControllerInfoRecyclerViewAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
