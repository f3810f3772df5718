/*
 * Feeds a RecyclerView with a list of history records. Each row is inflated from one layout and
 * filled with the vehicle id, capture time, site and status views. Taps on a row are raised as
 * adapter events. Holders forward clicks through the three private methods, which pass them to
 * ItemClick, ItemLongClick or MoreOptionsClick with the adapter as sender; with no subscriber the
 * click is dropped.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

using MIVOTO.Mobile.Comm;
using MIVOTO.Mobile.Comm.Data;
using MIVOTO.Tools.Diagnostics;

namespace FendeVan.Adapters
{
    public class HistoryDataAdapter : RecyclerView.Adapter
    {
        public event EventHandler<MyRecyclerViewAdapterClickEventArgs> ItemClick;
        public event EventHandler<MyRecyclerViewAdapterClickEventArgs> ItemLongClick;
        public event EventHandler<MyRecyclerViewAdapterClickEventArgs> MoreOptionsClick;
        public List<HistoryDataMeta> Items { get; set; }

        public HistoryDataAdapter(List<HistoryDataMeta> data)
        {
            Items = data;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int layoutId = Resource.Layout.rvHistory;

            View itemView = LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false);

            return new MyRecyclerViewAdapterViewHolder(itemView, OnClick, OnLongClick, OnMoreOptionsClick);
        }

        /// <summary>
        /// This method is to bind the content
        /// with the layout as soon as its ready.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = Items[position];
            var holder = viewHolder as MyRecyclerViewAdapterViewHolder;
            holder.IdView.Text = item.DialogInfo.VehicleId ?? "";

            // DateTime.Parse reads CapturedOn with the current culture and throws if it cannot,
            // failing the bind; the result is converted to local time before formatting.
            holder.DateView.Text = DateTime.Parse(item.CapturedOn).ToLocalTime().ToString("yyyy MMMM dd  HH:mm:ss");

            holder.SiteView.Text = item.DialogInfo.Site;

            // The spinner and the more-options button take turns: while a record downloads only
            // the spinner is visible, so its menu cannot be opened.
            holder.Progress.Visibility = item.IsDownloading ? ViewStates.Visible : ViewStates.Gone;
            holder.MoreButton.Visibility = item.IsDownloading ? ViewStates.Gone : ViewStates.Visible;
            holder.ImgView.Visibility = item.IsUploaded ? ViewStates.Visible : ViewStates.Gone;
        }

        public override int ItemCount => Items.Count;

        void OnClick(MyRecyclerViewAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(MyRecyclerViewAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
        void OnMoreOptionsClick(MyRecyclerViewAdapterClickEventArgs args) => MoreOptionsClick?.Invoke(this, args);
    }
}
