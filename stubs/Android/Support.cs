// Stand-in for the Android platform: the support libraries that the app calls (Android.Support.V4.*,
// Android.Support.V7.*, Android.Support.Design.Widget, Android.Support.Transitions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>A support fragment; placed with the activity's SupportFragmentManager.</summary>
    public class Fragment : Java.Lang.Object, IFragment
    {
        readonly FragmentState _state = new FragmentState();
        FragmentManager _childFragmentManager;

        public FragmentActivity Activity => _state.Core?.Activity as FragmentActivity;

        /// <summary>The manager of the fragments nested in this one (a pager's pages): they start and pause with it and go with its view.</summary>
        public FragmentManager ChildFragmentManager => _childFragmentManager ??= new FragmentManager(new FragmentCore { Activity = Activity });

        public Context Context => Activity;

        public Resources Resources => Activity?.Resources ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to a context.");

        public FragmentManager FragmentManager => Activity?.SupportFragmentManager;

        public bool HasOptionsMenu { internal get; set; }

        public Java.Lang.Object EnterTransition { get; set; }

        public Java.Lang.Object ExitTransition { get; set; }

        public void StartActivity(Intent intent)
        {
            Platform.StartActivity(intent);
        }

        public void StartActivity(Intent intent, Bundle options)
        {
            Platform.StartActivity(intent);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Platform.RequestPermissions(Activity, this, permissions, requestCode);
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        internal virtual Android.App.Dialog CreateDialog()
        {
            return null;
        }

        FragmentState IFragment.State => _state;

        bool IFragment.HasMenu => HasOptionsMenu;

        void IFragment.Create()
        {
            OnCreate(null);
        }

        Android.App.Dialog IFragment.CreateDialog()
        {
            return CreateDialog();
        }

        View IFragment.CreateView(LayoutInflater inflater, ViewGroup container)
        {
            return OnCreateView(inflater, container, null);
        }

        void IFragment.Start()
        {
            OnStart();
            _childFragmentManager?.Core.StartAll();
        }

        void IFragment.Pause()
        {
            _childFragmentManager?.Core.StopAll();
            OnPause();
        }

        void IFragment.DestroyView()
        {
            _childFragmentManager?.Core.DestroyAll();
            OnDestroyView();
        }

        void IFragment.Destroy()
        {
            OnDestroy();
        }

        void IFragment.CreateMenu(IMenu menu, MenuInflater inflater)
        {
            OnCreateOptionsMenu(menu, inflater);
        }

        bool IFragment.ItemSelected(IMenuItem item)
        {
            return OnOptionsItemSelected(item);
        }
    }

    /// <summary>Shown with Show: a dialog from OnCreateDialog. Added to a container: an embedded fragment.</summary>
    public class DialogFragment : Fragment
    {
        public bool RetainInstance { get; set; }

        public void Show(FragmentManager manager, string tag)
        {
            var transaction = new Transaction();
            transaction.Ops.Add(new Op(Op.Add, 0, this));
            manager.Core.Commit(transaction);
        }

        public void Dismiss()
        {
            var state = ((IFragment)this).State;
            if (state.Dialog != null)
            {
                state.Dialog.Dismiss();
            }
            else
            {
                RemoveSelf();
            }
        }

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Android.App.Dialog(Activity);
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        internal override Android.App.Dialog CreateDialog()
        {
            var dialog = OnCreateDialog(null);
            dialog.Dismissed += RemoveSelf;
            dialog.Cancelled += () => OnCancel(dialog);
            return dialog;
        }

        void RemoveSelf()
        {
            var core = ((IFragment)this).State.Core;
            core?.Enqueue(() => core.Remove(this, true));
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(Support);
        }

        public FragmentManager SupportFragmentManager { get; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentCore Core;

        internal FragmentManager(FragmentCore core)
        {
            Core = core;
        }

        public int BackStackEntryCount => Core.BackStack.Count;

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(Core);
        }

        public void PopBackStack()
        {
            Core.Enqueue(() => Core.PopNow());
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentCore _core;
        readonly Transaction _transaction = new Transaction();

        internal FragmentTransaction(FragmentCore core)
        {
            _core = core;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            _transaction.Ops.Add(new Op(Op.Add, containerViewId, fragment));
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            return Add(containerViewId, fragment);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _transaction.Ops.Add(new Op(Op.Replace, containerViewId, fragment));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            return Replace(containerViewId, fragment);
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            _transaction.BackStack = true;
            return this;
        }

        public int Commit()
        {
            return _core.Commit(_transaction);
        }
    }

    /// <summary>Shows the pager's current page: GetItem(position) added to the manager inside the pager.</summary>
    public abstract class FragmentStatePagerAdapter : Java.Lang.Object
    {
        public const int PositionNone = -2;
        readonly FragmentManager _manager;
        Fragment _current;

        public FragmentStatePagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract int Count { get; }

        public abstract Fragment GetItem(int position);

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return -1;
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        internal void ShowPage(Android.Support.V4.View.ViewPager pager, int position)
        {
            if (_current != null)
            {
                _manager.Core.Remove(_current, true);
            }

            _current = GetItem(position);
            _manager.Core.Add(_current, pager.Id, pager);
        }
    }

    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        internal ActivityCompat()
        {
        }

        public static void FinishAfterTransition(Android.App.Activity activity)
        {
            activity.Finish();
        }

        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Platform.RequestPermissions(activity, null, permissions, requestCode);
        }
    }

    public class ActivityOptionsCompat : Java.Lang.Object
    {
        ActivityOptionsCompat()
        {
        }

        public static ActivityOptionsCompat MakeSceneTransitionAnimation(Android.App.Activity activity, View sharedElement, string sharedElementName)
        {
            return new ActivityOptionsCompat();
        }

        public Bundle ToBundle()
        {
            return new Bundle();
        }
    }

    public class ShareCompat : Java.Lang.Object
    {
        ShareCompat()
        {
        }

        public class IntentBuilder : Java.Lang.Object
        {
            readonly Intent _intent = new Intent(Intent.ActionSend);
            string _title;

            IntentBuilder()
            {
            }

            public static IntentBuilder From(Android.App.Activity launchingActivity)
            {
                return new IntentBuilder();
            }

            public IntentBuilder SetType(string mimeType)
            {
                _intent.SetType(mimeType);
                return this;
            }

            public IntentBuilder SetChooserTitle(string title)
            {
                _title = title;
                return this;
            }

            public IntentBuilder SetText(string text)
            {
                _intent.PutExtra(Intent.ExtraText, text);
                return this;
            }

            public void StartChooser()
            {
                Platform.StartActivity(Intent.CreateChooser(_intent, _title));
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        internal ContextCompat()
        {
        }

        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Platform.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        FileProvider()
        {
        }

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse($"content://{authority}/files/{Path.GetFileName(file.Path)}");
        }
    }
}

namespace Android.Support.V4.View
{
    using Android.Support.V4.App;

    /// <summary>Shows one page, the current one, made by the adapter on the next frame.</summary>
    public class ViewPager : ViewGroup
    {
        FragmentStatePagerAdapter _adapter;
        bool _populated;
        internal int Current;

        internal ViewPager(Context context) : base(context)
        {
        }

        public FragmentStatePagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                Current = 0;
                _populated = false;
            }
        }

        internal void Select(int index)
        {
            Current = index;
            _populated = false;
        }

        internal override void Layout()
        {
            if (!_populated && _adapter != null && _adapter.Count > 0)
            {
                _populated = true;
                _adapter.ShowPage(this, Current);
            }
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        internal SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        /// <summary>The pull-down gesture: the spinner shows and Refresh is raised.</summary>
        internal void Swipe()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Android.Support.V7.Widget;

    public class AppCompatActivity : FragmentActivity
    {
        /// <summary>The toolbar becomes the action bar; it takes the activity's label unless it has a title.</summary>
        public void SetSupportActionBar(Toolbar toolbar)
        {
            if (!toolbar.TitleSet)
            {
                toolbar.Title = Label;
                toolbar.TitleSet = false;
            }

            Bar = new ActionBar(toolbar);
        }

        public ActionBar SupportActionBar => Bar;
    }

    public class ActionBar : Java.Lang.Object
    {
        internal readonly Toolbar Toolbar;
        internal bool HomeAsUp;

        internal ActionBar(Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            HomeAsUp = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetHomeAsUpIndicator(int resId)
        {
        }
    }

    public class AlertDialog : Android.App.Dialog
    {
        internal AlertDialog(Context context) : base(context)
        {
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>whichButton is -1 (positive), -2 (negative) or -3 (neutral); AppCompat throws for others.</summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            if (whichButton > -1 || whichButton < -3)
            {
                throw new ArgumentException("Button does not exist");
            }

            Buttons[-1 - whichButton] = text;
            Handlers[-1 - whichButton] = handler;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton(-1, text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                return _dialog;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    using Android.Support.V7.View.Menu;
    using View = Android.Views.View;

    public class Toolbar : ViewGroup
    {
        string _title;
        internal bool TitleSet;

        internal Toolbar(Context context) : base(context)
        {
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                TitleSet = true;
            }
        }
    }

    /// <summary>Shows every row: on the frame after a change, each is made and bound by the app's adapter.</summary>
    public class RecyclerView : ViewGroup
    {
        Adapter _adapter;
        bool _dirty;

        internal RecyclerView(Context context) : base(context)
        {
        }

        public void SetLayoutManager(LinearLayoutManager layout)
        {
        }

        public void AddItemDecoration(DividerItemDecoration decor)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Views.Remove(this);
            _adapter = adapter;
            _adapter?.Views.Add(this);
            _dirty = true;
        }

        public Adapter GetAdapter()
        {
            return _adapter;
        }

        internal override void Layout()
        {
            if (!_dirty)
            {
                return;
            }

            _dirty = false;
            Children.Clear();
            for (var position = 0; _adapter != null && position < _adapter.ItemCount; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, 0);
                holder.Position = position;
                _adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged()
            {
                Views.ForEach(v => v._dirty = true);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal readonly View ItemView;
            internal int Position = -1;

            public ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public int AdapterPosition => Position;
        }
    }

    public class LinearLayoutManager : Java.Lang.Object
    {
        public LinearLayoutManager(Context context)
        {
        }

        public int Orientation => 1;
    }

    public class DividerItemDecoration : Java.Lang.Object
    {
        public DividerItemDecoration(Context context, int orientation)
        {
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, View anchor)
        {
            var menu = new MenuBuilder();
            menu.Callback = item => MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
            Menu = menu;
        }

        public IMenu Menu { get; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes)
        {
            new MenuInflater().Inflate(menuRes, Menu);
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            internal MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }
    }
}

namespace Android.Support.V7.View.Menu
{
    using View = Android.Views.View;

    public class MenuBuilder : Java.Lang.Object, IMenu
    {
        internal readonly List<Item> Items = new List<Item>();
        internal Action<IMenuItem> Callback;

        internal MenuBuilder()
        {
        }

        public void Clear()
        {
            Items.Clear();
        }

        public IMenuItem FindItem(int id)
        {
            return Items.FirstOrDefault(i => i.ItemId == id);
        }

        internal void Add(int id, string name, string title)
        {
            Items.Add(new Item(id, name, title));
        }

        internal sealed class Item : Java.Lang.Object, IMenuItem
        {
            internal readonly string Name;
            internal readonly string Title;
            internal bool Visible = true;

            internal Item(int id, string name, string title)
            {
                ItemId = id;
                Name = name;
                Title = title;
            }

            public int ItemId { get; }

            public IMenuItem SetVisible(bool visible)
            {
                Visible = visible;
                return this;
            }
        }
    }

    /// <summary>Opens the menu as the screen's popup; choosing an item closes it and calls the menu's owner.</summary>
    public class MenuPopupHelper : Java.Lang.Object
    {
        readonly MenuBuilder _menu;

        public MenuPopupHelper(Context context, MenuBuilder menu, View anchorView)
        {
            _menu = menu;
        }

        public void SetForceShowIcon(bool forceShow)
        {
        }

        public void Show()
        {
            Platform.Popup = _menu;
        }
    }
}

namespace Android.Support.Design.Widget
{
    using Android.Support.V4.View;
    using View = Android.Views.View;

    public class TabLayout : View
    {
        internal ViewPager Pager;

        internal TabLayout(Context context) : base(context)
        {
        }

        public void SetupWithViewPager(ViewPager viewPager)
        {
            Pager = viewPager;
        }
    }

    public class FloatingActionButton : View
    {
        internal FloatingActionButton(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.Transitions
{
    public class Slide : Java.Lang.Object
    {
    }
}
