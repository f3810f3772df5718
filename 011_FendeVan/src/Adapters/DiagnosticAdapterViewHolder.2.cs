using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace FendeVan.Adapters
{
    /// <summary>
    /// Holds the views of one fault row. Only Code, Description, Status and TimeDetails are looked
    /// up here, so Count, Duration and DurationLabel stay null unless set elsewhere.
    /// </summary>
    public class DiagnosticAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView Code { get; set; }
        public TextView Description { get; set; }
        public TextView Count { get; set; }
        public TextView Duration { get; set; }
        public TextView Status { get; set; }
        public TextView DurationLabel { get; set; }
        public TextView TimeDetails { get; set; }
        
        /// <summary>
        /// Both listeners are called without a null check, so callers must pass non-null actions.
        /// </summary>
        public DiagnosticAdapterViewHolder(View itemView, Action<DiagnosticAdapterClickEventArgs> clickListener,
                            Action<DiagnosticAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            Code = itemView.FindViewById<TextView>(Resource.Id.txtCode);
            Description = itemView.FindViewById<TextView>(Resource.Id.txtDescription);
            Status = itemView.FindViewById<TextView>(Resource.Id.txtStatus);
            TimeDetails  = itemView.FindViewById<TextView>(Resource.Id.txtTimeDetails);
            // AdapterPosition is read when the tap happens, not when the holder is built, so a
            // recycled holder reports the row it shows now; it can be -1 while the list is being
            // relaid out.
            itemView.Click += (sender, e) => clickListener(new DiagnosticAdapterClickEventArgs {View = itemView, Position = AdapterPosition});
            itemView.LongClick += (sender, e) => longClickListener(new DiagnosticAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }

    public class DiagnosticAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
