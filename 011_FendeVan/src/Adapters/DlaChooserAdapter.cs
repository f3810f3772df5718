/*
 * Lists the supported data link adapters as cards, each with its name and a picture. The four
 * choices are built once in the constructor. At bind time each card's image is found by looking up
 * the Resource.Drawable field whose name equals ImageName. Taps and long presses go through the
 * view holder to the ItemClick and ItemLongClick events, along with the position the card holds
 * when it is touched.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;


namespace FendeVan.Adapters
{
    class DlaChooserAdapter:RecyclerView.Adapter
    {
        private DlaChooserInfo[] _items;

        public event EventHandler<DlaChooserAdapterClickEventArgs> ItemClick;

        public event EventHandler<DlaChooserAdapterClickEventArgs> ItemLongClick;

        public DlaChooserAdapter()
        {
            BuildNeededData();
        }

        private void BuildNeededData()
        {
            // This order is the display order, and the Position in click events indexes this
            // array.
            _items = new[]
            {
                new DlaChooserInfo("NEXIQ Blue-Link Mini", "btmini"),
                new DlaChooserInfo("NEXIQ USB-Link2" ,"usblink2"),
                new DlaChooserInfo("INLINE Mini", "inlinemini"),
                new DlaChooserInfo("INLINE 7", "inline7"),
            };
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutId = Resource.Layout.dla_chooser_card_view;


            return new DlaChooserAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(layoutId, parent, false), OnClick, OnLongClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = Items[position];
            var holder = viewHolder as DlaChooserAdapterViewHolder;

            holder.DlaDescription.Text = item.Name;

            // ImageName must match a drawable resource name exactly; otherwise GetField returns
            // null and the next line throws.
            var field = typeof(Resource.Drawable).GetField(item.ImageName);

            // The field is static, so no instance is passed.
            var value = (int)field.GetValue(null);
            holder.DlaImage.SetImageResource(value);
        }

        public override int ItemCount => Items.Length;

        public DlaChooserInfo[] Items => _items;

        // Raise an event when the item-click takes place:
        private void OnClick(DlaChooserAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }

        private void OnLongClick(DlaChooserAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
    }

    public class DlaChooserAdapterViewHolder : RecyclerView.ViewHolder
    {
        // Get references to the views defined in the CardView layout.
        public TextView DlaDescription { get; set; }

        public ImageView DlaImage { get; set; }

        public DlaChooserAdapterViewHolder(View itemView, Action<DlaChooserAdapterClickEventArgs> clickListener,
                            Action<DlaChooserAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            DlaDescription = itemView.FindViewById<TextView>(Resource.Id.dlaDescription);
            DlaImage = itemView.FindViewById<ImageView>(Resource.Id.dlaImage);

            // Handlers are attached once per holder; because AdapterPosition is read at tap time,
            // a recycled holder reports the row it currently shows.
            itemView.Click += (sender, e) => clickListener(new DlaChooserAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new DlaChooserAdapterClickEventArgs { View = itemView, Position = AdapterPosition });

        }
    }

    public class DlaChooserAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
