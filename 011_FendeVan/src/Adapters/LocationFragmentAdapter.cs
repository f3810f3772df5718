/*
 * Shows an array of contacts as rows, each with a region name and a contact name.
 * OnCreateViewHolder inflates the row layout and gives the holder four private methods. The holder
 * calls them on a row tap, a long press or a call or e-mail button press, and each method raises
 * the matching public event. Event args carry the adapter position read when the press happens, so
 * a subscriber finds the contact with Items[args.Position].
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MIVOTO.Mobile.Location;

namespace FendeVan.Adapters
{
    /// <summary>
    /// Exposes row tap, long press and call- and e-mail-button presses as events; the host subscribes to these
    /// rather than to the views.
    /// </summary>
    class TechServiceContactAdapter : RecyclerView.Adapter
    {
        public event EventHandler<TechServiceContactAdapterClickEventArgs> ItemClick;
        public event EventHandler<TechServiceContactAdapterClickEventArgs> ItemLongClick;
        public event EventHandler<TechServiceContactAdapterClickEventArgs> CallButtonClick;
        public event EventHandler<TechServiceContactAdapterClickEventArgs> EmailButtonClick;
        /// <summary>
        /// Assigning a new array does not refresh the list by itself. ItemCount and
        /// OnBindViewHolder simply read whichever array is current when RecyclerView next asks.
        /// </summary>
        public TechServiceContact[] Items { get; set; }

        public TechServiceContactAdapter(TechServiceContact[] data)
        {
            Items = data;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            int layoutId = Resource.Layout.item_techservice_contact;
            var itemView = LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false);
            // The holder keeps these four delegates for its whole life. Any handler subscribed
            // after creation is still reached, because the private methods read the events at
            // press time.
            var vh = new TechServiceContactAdapterViewHolder(itemView, OnClick, OnLongClick, CallClick, EmailClick);
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // RecyclerView passes a position from 0 to ItemCount - 1. For an array of 3 contacts,
            // rows bind positions 0, 1 and 2.
            var item = Items[position];
            var holder = viewHolder as TechServiceContactAdapterViewHolder;
            // Each contact needs a non-null Region, or binding this row fails.
            holder.Region.Text = item.Region.Name;
            holder.Name.Text = item.Name;
        }

        public override int ItemCount => Items.Length;

        /// <summary>
        /// The null-conditional invoke drops a press when no host has subscribed, instead of
        /// throwing.
        /// </summary>
        void OnClick(TechServiceContactAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(TechServiceContactAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
        void EmailClick(TechServiceContactAdapterClickEventArgs args) => EmailButtonClick?.Invoke(this, args);
        void CallClick(TechServiceContactAdapterClickEventArgs args) => CallButtonClick?.Invoke(this, args);
    }

    public class TechServiceContactAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView Region { get; set; }
        public TextView Name { get; set; }
        public Button CallButton { get; set; }
        public Button EmailButton { get; set; }

        /// <summary>
        /// The delegate order is click, long click, call, then e-mail. OnCreateViewHolder passes
        /// its methods in that same order.
        /// </summary>
        public TechServiceContactAdapterViewHolder(View itemView, Action<TechServiceContactAdapterClickEventArgs> clickListener,
                            Action<TechServiceContactAdapterClickEventArgs> longClickListener, Action<TechServiceContactAdapterClickEventArgs> callClick,
                            Action<TechServiceContactAdapterClickEventArgs> emailClick) : base(itemView)
        {
            Region = itemView.FindViewById<TextView>(Resource.Id.techServiceContact_Region);
            Name = itemView.FindViewById<TextView>(Resource.Id.techServiceContact_Name);
            CallButton = itemView.FindViewById<Button>(Resource.Id.techContact_Call_Btn);
            EmailButton = itemView.FindViewById<Button>(Resource.Id.techContact_Email_Btn);
            // Position is read when the view is pressed, not when the holder is made. It may be -1
            // during removal, so a handler that indexes Items needs to check it first.
            itemView.Click += (sender, e) => clickListener(new TechServiceContactAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new TechServiceContactAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            CallButton.Click += (sender, e) => callClick(new TechServiceContactAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            EmailButton.Click += (sender, e) => emailClick(new TechServiceContactAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    /// <summary>
    /// No button reference is carried. The call and e-mail presses are told apart only by which
    /// event fires.
    /// </summary>
    public class TechServiceContactAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
