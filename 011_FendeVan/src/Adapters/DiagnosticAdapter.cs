/*
 * Lists diagnostic fault entries as cards in a RecyclerView. Every card shows the fault code and
 * its description, with "N/A" when the entry has no DiagInfo. The status text, its colours and the
 * time details are written only for entries marked user-visible. Taps and long presses go through
 * the view holder to ItemClick and ItemLongClick.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MIVOTO.Tools.Diagnostics;
using Diagnostics = MIVOTO.Tools.Diagnostics.Diagnostics;
using AndroidColor = Android.Graphics.Color;

namespace FendeVan.Adapters
{
    class DiagnosticAdapter : RecyclerView.Adapter
    {
        public event EventHandler<DiagnosticAdapterClickEventArgs> ItemClick;
        public event EventHandler<DiagnosticAdapterClickEventArgs> ItemLongClick;

        public DiagnosticAdapter(List<Diagnostics.DiagnosticInfo> data)
        {
            Items = data;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutId = Resource.Layout.diagnostic_card_view;

            return new DiagnosticAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false), OnClick, OnLongClick);
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = Items[position];
            var holder = viewHolder as DiagnosticAdapterViewHolder;

            holder.Code.Text = item.Code;
            // DiagInfo may be null; in that case the fallback text fills the description.
            holder.Description.Text = item.DiagInfo?.Description ?? "N/A";
            var timeDetails = item.TimeDetail;
            // The status colours come from the entry's own font and back colour values, each
            // turned into an Android colour.
            if (item.IsUserVisible)
            {
                holder.Status.Text = item.Status;
                holder.Status.SetTextColor(new AndroidColor(item.Colors.FontColor));
                holder.Status.SetBackgroundColor(new AndroidColor(item.Colors.BackColor));
                holder.TimeDetails.Text = timeDetails;
            }
        }
        public override int ItemCount => Items.Count;

        /// <summary>
        /// Read on every count and bind, so a replaced list takes effect at the next binding.
        /// </summary>
        public List<Diagnostics.DiagnosticInfo> Items { get; set; }

        // Raise an event when the item-click takes place:
        private void OnClick(DiagnosticAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        private void OnLongClick(DiagnosticAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
    }
}
