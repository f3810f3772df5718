// Stand-in for the Android platform: views kept in memory, inflated from the app's layout XML at run time,
// menus, and the plain widgets (Android.Views, Android.Views.InputMethods, Android.Widget).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Support.V7.View.Menu;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public class View : Java.Lang.Object
    {
        sealed class Token : IBinder
        {
        }

        static readonly IBinder WindowBinder = new Token();
        internal int Id;
        internal string IdName;
        internal ViewGroup Parent;
        internal Android.Graphics.Color? Background;

        internal View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public event EventHandler Click;

        public event EventHandler LongClick;

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>Null while the view is not in a window.</summary>
        public IBinder WindowToken => Attached ? WindowBinder : null;

        internal View Root => Parent == null ? this : Parent.Root;

        internal bool Attached => Platform.Activities.Any(a => a.Content == Root) || Platform.Dialogs.Any(d => d.Holds(Root));

        public bool RequestFocus()
        {
            Platform.Focus = this;
            return true;
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            Background = color;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return Find(v => v.Id == id);
        }

        internal View Find(Func<View, bool> match)
        {
            if (match(this))
            {
                return this;
            }

            return (this as ViewGroup)?.Children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);
        }

        internal bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        internal bool PerformLongClick()
        {
            var handler = LongClick;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        /// <summary>What a layout or draw pass does for this view (binding rows, pages, painting).</summary>
        internal virtual void Layout()
        {
        }

        /// <summary>One frame: lays out the visible views under view.</summary>
        internal static void Frame(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }

            view.Layout();
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToArray())
                {
                    Frame(child);
                }
            }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>The children the screen shows.</summary>
        internal virtual IEnumerable<View> Shown => Children.Where(c => c.Visibility == ViewStates.Visible);

        internal void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            Children.Add(child);
            child.Parent = this;
        }

        internal void RemoveView(View child)
        {
            if (Children.Remove(child))
            {
                child.Parent = null;
            }
        }
    }

    /// <summary>Creates views from the app's layout XML (Resources/layout/NAME.xml), by element name.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Func<Context, View>> Kinds = new Dictionary<string, Func<Context, View>>
        {
            ["Button"] = c => new Button(c),
            ["TextView"] = c => new TextView(c),
            ["EditText"] = c => new EditText(c),
            ["ImageView"] = c => new ImageView(c),
            ["ProgressBar"] = c => new ProgressBar(c),
            ["RadioButton"] = c => new RadioButton(c),
            ["LinearLayout"] = c => new LinearLayout(c),
            ["FrameLayout"] = c => new FrameLayout(c),
            ["android.support.v7.widget.RecyclerView"] = c => new Android.Support.V7.Widget.RecyclerView(c),
            ["android.support.v4.widget.SwipeRefreshLayout"] = c => new Android.Support.V4.Widget.SwipeRefreshLayout(c),
            ["android.support.v4.view.ViewPager"] = c => new Android.Support.V4.View.ViewPager(c),
            ["android.support.design.widget.TabLayout"] = c => new Android.Support.Design.Widget.TabLayout(c),
            ["android.support.v7.widget.Toolbar"] = c => new Android.Support.V7.Widget.Toolbar(c),
            ["SkiaSharp.Views.Android.SKCanvasView"] = c => new SkiaSharp.Views.Android.SKCanvasView(c)
        };

        readonly Context _context;

        LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(XDocument.Load(Platform.ResourceFile("layout", resource)).Root);
            if (root == null || !attachToRoot)
            {
                return view;
            }

            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            if (!Kinds.TryGetValue(element.Name.LocalName, out var make))
            {
                throw new InvalidOperationException($"Binary XML file: Error inflating class {element.Name.LocalName}");
            }

            var xml = new Xml(element);
            var view = make(_context);
            if (xml["id"] != null)
            {
                view.Id = Platform.ViewId(xml["id"], out view.IdName);
            }

            view.Visibility = xml["visibility"] == "gone" ? ViewStates.Gone : xml["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (view is TextView text)
            {
                text.Text = xml["text"];
                text.Hint = xml["hint"];
            }

            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child));
            }

            return view;
        }
    }

    public interface IMenu
    {
        void Clear();
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
    }

    /// <summary>Reads the app's menu XML (Resources/menu/NAME.xml): items with id and title.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater()
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in XDocument.Load(Platform.ResourceFile("menu", menuRes)).Descendants("item"))
            {
                var xml = new Xml(item);
                var id = Platform.ViewId(xml["id"], out var name);
                ((MenuBuilder)menu).Add(id, name, xml["title"]);
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return windowToken != null;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        string _text;
        internal string Error;

        internal TextView(Context context) : base(context)
        {
        }

        /// <summary>Every change clears the error, then raises AfterTextChanged (as a TextWatcher sees it).</summary>
        public string Text
        {
            get => _text ?? "";
            set
            {
                _text = value;
                Error = null;
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        internal Android.Graphics.Color? TextColor;

        public void SetTextColor(Android.Graphics.Color color)
        {
            TextColor = color;
        }

        public void SetError(string error, Drawable icon)
        {
            Error = error;
        }
    }

    public class EditText : TextView
    {
        internal EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        internal Button(Context context) : base(context)
        {
        }
    }

    public class RadioButton : Button
    {
        internal RadioButton(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }
    }

    public class ImageView : View
    {
        internal int ImageResource;

        internal ImageView(Context context) : base(context)
        {
        }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
        }
    }

    public class ProgressBar : View
    {
        internal ProgressBar(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }
    }

    internal class LinearLayout : ViewGroup
    {
        internal LinearLayout(Context context) : base(context)
        {
        }
    }

    /// <summary>Children stacked: the screen shows the last visible one, on top.</summary>
    internal class FrameLayout : ViewGroup
    {
        internal FrameLayout(Context context) : base(context)
        {
        }

        internal override IEnumerable<View> Shown => base.Shown.TakeLast(1);
    }

    /// <summary>The rows of a preference screen or of a dialog's list; rebuilt on the frame after a change.</summary>
    internal sealed class ListView : ViewGroup
    {
        internal Func<int> Count;
        internal Func<int, View> Row;
        internal Action<int> ItemClick;
        internal bool Dirty = true;

        internal ListView(Context context) : base(context)
        {
        }

        internal override void Layout()
        {
            if (!Dirty)
            {
                return;
            }

            Dirty = false;
            Children.Clear();
            for (var i = 0; i < Count(); i++)
            {
                AddView(Row(i));
            }
        }

        /// <summary>A tap on row index: the row's own click listener takes it, else the list's.</summary>
        internal void Tap(int index)
        {
            if (!Children[index].PerformClick())
            {
                ItemClick?.Invoke(index);
            }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Platform.Show("toast: " + _text);
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context _context;
        readonly int _resource;
        readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _context = context;
            _resource = textViewResourceId;
            _objects = objects;
        }

        public override int Count => _objects.Count;

        public override T this[int position] => _objects[position];

        public override Java.Lang.Object GetItem(int position)
        {
            return _objects[position]?.ToString();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            if (view is TextView text)
            {
                text.Text = _objects[position]?.ToString();
            }

            return view;
        }
    }
}
