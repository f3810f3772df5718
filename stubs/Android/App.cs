// Stand-in for the Android platform: activities, the application, dialogs and framework fragments
// (Android.App).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.View.Menu;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Application : Context
    {
        internal Application()
        {
        }

        public static Context Context => Platform.Application;
    }

    public class Activity : Context
    {
        internal readonly FrameLayout Content;
        internal readonly FragmentCore Framework = new FragmentCore();
        internal readonly FragmentCore Support = new FragmentCore();
        internal readonly string Label;
        internal readonly int Generation = Ui.Generation;
        internal Android.Support.V7.App.ActionBar Bar;
        internal bool Started;

        public Activity()
        {
            Content = new FrameLayout(this) { Id = Android.Resource.Id.Content, IdName = "content" };
            Framework.Activity = Support.Activity = this;
            FragmentManager = new FragmentManager(Framework);
            Label = GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? Platform.AppLabel;
        }

        public Intent Intent { get; set; }

        public FragmentManager FragmentManager { get; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater => new MenuInflater();

        /// <summary>
        /// The focused view of this activity's window. When it has left the window, focus goes (touch mode)
        /// to the first visible view focusable in touch mode (an EditText or a RecyclerView), if any.
        /// </summary>
        public View CurrentFocus
        {
            get
            {
                if (Platform.Focus?.Root != Content)
                {
                    Platform.Focus = FocusableInTouchMode(Content) ?? Platform.Focus;
                }

                return Platform.Focus?.Root == Content ? Platform.Focus : null;
            }
        }

        static View FocusableInTouchMode(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return null;
            }

            if (view is EditText || view is Android.Support.V7.Widget.RecyclerView)
            {
                return view;
            }

            return (view as ViewGroup)?.Shown.Select(FocusableInTouchMode).FirstOrDefault(v => v != null);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void SetTheme(int resid)
        {
        }

        public void SetContentView(int layoutResID)
        {
            Content.Children.Clear();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Content.FindViewById<T>(id);
        }

        public void Finish()
        {
            Ui.Post(() => Platform.Finish(this));
        }

        /// <summary>Runs inline on the UI thread, else posts to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Generation != Ui.Generation)
            {
                return;
            }

            if (Ui.OnUiThread)
            {
                action();
            }
            else
            {
                Ui.Post(action);
            }
        }

        public void StartActivity(Intent intent)
        {
            Platform.StartActivity(intent);
        }

        // The lifecycle as the host drives it.

        internal void PerformCreate()
        {
            OnCreate(null);
            ExecutePending();
            PerformRestart();
        }

        internal void PerformRestart()
        {
            Started = true;
            Framework.StartAll();
            Support.StartAll();
        }

        internal void PerformStop()
        {
            Started = false;
            Support.StopAll();
            Framework.StopAll();
        }

        internal void PerformDestroy()
        {
            PerformStop();
            Support.DestroyAll();
            Framework.DestroyAll();
        }

        internal bool ExecutePending()
        {
            return Support.ExecutePending() | Framework.ExecutePending();
        }

        internal void Frame()
        {
            View.Frame(Content);
            foreach (var dialog in Platform.Dialogs.Where(d => d.Owner == this).ToArray())
            {
                dialog.Frame();
            }
        }

        internal string Heading => Bar?.Title ?? Label;

        IEnumerable<IFragment> MenuFragments => Support.Added.Concat(Framework.Added).Where(f => f.HasMenu).ToArray();

        /// <summary>The options menu: the activity's items, then those of fragments that have a menu.</summary>
        internal MenuBuilder OptionsMenu()
        {
            var menu = new MenuBuilder();
            OnCreateOptionsMenu(menu);
            foreach (var fragment in MenuFragments)
            {
                fragment.CreateMenu(menu, MenuInflater);
            }

            return menu;
        }

        internal bool SelectOptionsItem(IMenuItem item)
        {
            return OnOptionsItemSelected(item) || MenuFragments.Any(f => f.ItemSelected(item));
        }
    }

    /// <summary>A window over the activity: an alert (title, message, list, view, buttons) or a progress spinner.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Context Context;
        internal readonly Activity Owner;
        internal string Title;
        internal string Message;
        internal string[] Items;
        internal IListAdapter Adapter;
        internal int Checked = -1;
        internal bool SingleChoice;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal readonly string[] Buttons = new string[3];
        internal readonly EventHandler<DialogClickEventArgs>[] Handlers = new EventHandler<DialogClickEventArgs>[3];
        internal View ContentView;
        internal ListView List;
        internal bool Cancelable = true;
        internal Action Dismissed;
        internal Action Cancelled;

        internal Dialog(Context context)
        {
            Context = context;
            Owner = context as Activity ?? Platform.Top;
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (IsShowing)
            {
                return;
            }

            if (Adapter != null && List == null)
            {
                List = new ListView(Context) { Count = () => Adapter.Count, ItemClick = ClickItem };
                List.Row = i => Adapter.GetView(i, null, List);
            }

            IsShowing = true;
            Platform.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }

            IsShowing = false;
            Platform.Dialogs.Remove(this);
            Dismissed?.Invoke();
        }

        /// <summary>Back (when cancelable): the cancel listener, then Dismiss.</summary>
        internal void Cancel()
        {
            Cancelled?.Invoke();
            Dismiss();
        }

        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        internal bool Holds(View root)
        {
            return root == ContentView || root == List;
        }

        internal void Frame()
        {
            if (ContentView != null)
            {
                View.Frame(ContentView);
            }

            if (List != null)
            {
                View.Frame(List);
            }
        }

        /// <summary>A button (0 positive, 1 negative, 2 neutral): its handler gets the dialog, then it closes.</summary>
        internal void ClickButton(int slot)
        {
            Handlers[slot]?.Invoke(this, new DialogClickEventArgs(-1 - slot));
            Dismiss();
        }

        /// <summary>A list item: the handler gets the dialog and the index; a plain list then closes.</summary>
        internal void ClickItem(int index)
        {
            if (SingleChoice)
            {
                Checked = index;
            }

            ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
            if (!SingleChoice)
            {
                Dismiss();
            }
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            Message = message;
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
                return SetButton(0, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(1, text, handler);
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.ItemHandler = handler;
                return this;
            }

            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Adapter = adapter;
                _dialog.ItemHandler = handler;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.ContentView = view;
                return this;
            }

            internal Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SingleChoice = true;
                _dialog.Checked = checkedItem;
                return SetItems(items, handler);
            }

            Builder SetButton(int slot, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons[slot] = text;
                _dialog.Handlers[slot] = handler;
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

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }
    }

    /// <summary>A framework fragment; placed with the activity's (framework) FragmentManager.</summary>
    public class Fragment : Java.Lang.Object, IFragment
    {
        readonly FragmentState _state = new FragmentState();

        internal Activity HostActivity => _state.Core?.Activity;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        internal virtual void Started()
        {
        }

        FragmentState IFragment.State => _state;

        bool IFragment.HasMenu => false;

        void IFragment.Create()
        {
            OnCreate(null);
        }

        Dialog IFragment.CreateDialog()
        {
            return null;
        }

        View IFragment.CreateView(LayoutInflater inflater, ViewGroup container)
        {
            return OnCreateView(inflater, container, null);
        }

        void IFragment.Start()
        {
            Started();
        }

        void IFragment.Pause()
        {
        }

        void IFragment.DestroyView()
        {
        }

        void IFragment.Destroy()
        {
        }

        void IFragment.CreateMenu(IMenu menu, MenuInflater inflater)
        {
        }

        bool IFragment.ItemSelected(IMenuItem item)
        {
            return false;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentCore _core;

        internal FragmentManager(FragmentCore core)
        {
            _core = core;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(_core);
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

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _transaction.Ops.Add(new Op(Op.Replace, containerViewId, fragment));
            return this;
        }

        public int Commit()
        {
            return _core.Commit(_transaction);
        }
    }
}
