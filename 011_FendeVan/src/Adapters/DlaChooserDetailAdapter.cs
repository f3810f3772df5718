/*
 * Lists the devices found during discovery, one text card per device showing its name. Items is
 * read on every count and bind, so assigning a new list changes what later bindings show. Taps and
 * long presses on a card reach ItemClick and ItemLongClick with the card's view and current
 * adapter position, which indexes Items.
 */
using System;
using System.Collections.Generic;

using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MIVOTO.Mobile.Comm;

namespace FendeVan.Adapters
{
    class DlaChooserDetailAdapter : RecyclerView.Adapter
    {
        public event EventHandler<DlaChooserDetailAdapterClickEventArgs> ItemClick;
        public event EventHandler<DlaChooserDetailAdapterClickEventArgs> ItemLongClick;

        /// <summary>
        /// Keeps the caller's list itself, so changes the caller makes to it show up in rows once
        /// they are rebound.
        /// </summary>
        public DlaChooserDetailAdapter(List<DiscoveredDevice> data)
        {
            Items = data;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutId = Resource.Layout.dla_chooser_card_text_view;

            return new DlaChooserDetailAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false), OnClick, OnLongClick);
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = Items[position];

            var holder = viewHolder as DlaChooserDetailAdapterViewHolder;
            holder.TextView.Text = item.Name;
        }
        /// <summary>
        /// An empty list gives no rows; a null list throws here.
        /// </summary>
        public override int ItemCount => Items.Count;

        public List<DiscoveredDevice> Items { get; set; }

        // Raise an event when the item-click takes place:
        private void OnClick(DlaChooserDetailAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        private void OnLongClick(DlaChooserDetailAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
    }
    public class DlaChooserDetailAdapterViewHolder : RecyclerView.ViewHolder
    {
        // Get references to the views defined in the CardView layout.
        public TextView TextView { get; set; }

        public DlaChooserDetailAdapterViewHolder(View itemView, Action<DlaChooserDetailAdapterClickEventArgs> clickListener,
                            Action<DlaChooserDetailAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            TextView = itemView.FindViewById<TextView>(Resource.Id.cardText);

            // Position is read when the card is touched, so it stays correct after the holder is
            // recycled.
            itemView.Click += (sender, e) => clickListener(new DlaChooserDetailAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new DlaChooserDetailAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    public class DlaChooserDetailAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
