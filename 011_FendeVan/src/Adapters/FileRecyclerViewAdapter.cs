/*
 * A view holder for one list row that looks up six child views once and turns taps, long presses
 * and presses of the row's button into callbacks. Each callback gets an event-args object that
 * names the row view and its adapter position at the moment of the press. Only the button press
 * also passes the button itself.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MIVOTO.FileVaultResult;

namespace FendeVan.Adapters
{
    public class MyRecyclerViewAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView IdView { get; set; }
        public TextView SiteView { get; set; }
        public TextView DateView { get; set; }
        public ProgressBar Progress { get; set; }
        public Button MoreButton { get; set; }
        public ImageView ImgView { get; set; }

        /// <summary>
        /// Each callback is built when the event fires, so a recycled holder reports the row it
        /// currently shows. AdapterPosition can be RecyclerView.NoPosition (-1) while the row is
        /// being removed or laid out again.
        /// </summary>
        public MyRecyclerViewAdapterViewHolder(View itemView, Action<MyRecyclerViewAdapterClickEventArgs> clickListener,
                            Action<MyRecyclerViewAdapterClickEventArgs> longClickListener, Action<MyRecyclerViewAdapterClickEventArgs> moreOptionsListener) : base(itemView)
        {
            IdView = itemView.FindViewById<TextView>(Resource.Id.fileCarrier);
            SiteView = itemView.FindViewById<TextView>(Resource.Id.file_Error_Code);
            DateView = itemView.FindViewById<TextView>(Resource.Id.fileDateCreated);
            ImgView = itemView.FindViewById<ImageView>(Resource.Id.fileUploadImg);
            Progress = itemView.FindViewById<ProgressBar>(Resource.Id.fileUploadProgress);
            MoreButton = itemView.FindViewById<Button>(Resource.Id.morebutton);
            itemView.Click += (sender, e) => clickListener(new MyRecyclerViewAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new MyRecyclerViewAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            // Only this event fills MoreButtonRef. The row tap and long press leave it null.
            MoreButton.Click += (sender, e) => moreOptionsListener(new MyRecyclerViewAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition, MoreButtonRef = MoreButton });
        }
    }

    public class MyRecyclerViewAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        /// <summary>
        /// The value of AdapterPosition when the event fired, so it can be -1 as well as an index
        /// into the adapter's data.
        /// </summary>
        public int Position { get; set; }
        public Button MoreButtonRef { get; set; }
    }
}
