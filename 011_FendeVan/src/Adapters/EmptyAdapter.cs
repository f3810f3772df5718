/*
 * Fills a RecyclerView with a single card that carries a message, for use in place of a real list
 * when there is nothing to show. The message is fixed at construction and written into the card on
 * every bind. Taps and long presses on the card are passed on through ItemClick and ItemLongClick,
 * like the other list adapters.
 */
using System;

using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace FendeVan.Adapters
{
    class EmptyAdapter: RecyclerView.Adapter
    {
        private readonly string _message;

        public event EventHandler<EmptyAdapterClickEventArgs> ItemClick;
        public event EventHandler<EmptyAdapterClickEventArgs> ItemLongClick;

        public EmptyAdapter(string message)
        {
            _message = message;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutId = Resource.Layout.history_empty_card_view;

            return new EmptyAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false), OnClick, OnLongClick);
        }
        /// <summary>
        /// Position is ignored because there is only ever one row.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var holder = viewHolder as EmptyAdapterViewHolder;
            holder.TextView.Text = _message;
        }
        /// <summary>
        /// Always exactly one row, whatever the message.
        /// </summary>
        public override int ItemCount => 1;

        // Raise an event when the item-click takes place:
        private void OnClick(EmptyAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        private void OnLongClick(EmptyAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
    }
    public class EmptyAdapterViewHolder : RecyclerView.ViewHolder
    {
        // Get references to the views defined in the CardView layout.
        public TextView TextView { get; set; }

        public EmptyAdapterViewHolder(View itemView, Action<EmptyAdapterClickEventArgs> clickListener,
                            Action<EmptyAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            TextView = itemView.FindViewById<TextView>(Resource.Id.historyEmpty_cardText);

            // Position comes from AdapterPosition, which for this single bound row is 0.
            itemView.Click += (sender, e) => clickListener(new EmptyAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new EmptyAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    public class EmptyAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
