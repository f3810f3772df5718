// Stand-in for the Android platform: what the framework and support fragment managers share (fragment
// states, transactions committed from any thread and run on the UI thread, the back stack).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;

namespace StandIn
{
    /// <summary>What a fragment manager calls on a fragment (framework or support).</summary>
    internal interface IFragment
    {
        FragmentState State { get; }
        bool HasMenu { get; }
        void Create();
        Dialog CreateDialog();
        View CreateView(LayoutInflater inflater, ViewGroup container);
        void Start();
        void Pause();
        void DestroyView();
        void Destroy();
        void CreateMenu(IMenu menu, MenuInflater inflater);
        bool ItemSelected(IMenuItem item);
    }

    internal sealed class FragmentState
    {
        internal FragmentCore Core;
        internal int ContainerId;
        internal ViewGroup Container;
        internal View View;
        internal Dialog Dialog;
        internal bool Created;
        internal bool Started;
    }

    internal sealed class Op
    {
        internal const int Add = 0;
        internal const int Replace = 1;
        internal const int Remove = 2;
        internal readonly int Kind;
        internal readonly int ContainerId;
        internal readonly IFragment Fragment;
        internal List<IFragment> Removed = new List<IFragment>();

        internal Op(int kind, int containerId, IFragment fragment)
        {
            Kind = kind;
            ContainerId = containerId;
            Fragment = fragment;
        }
    }

    internal sealed class Transaction
    {
        internal readonly List<Op> Ops = new List<Op>();
        internal bool BackStack;
    }

    /// <summary>One fragment manager of an activity.</summary>
    internal sealed class FragmentCore
    {
        internal Activity Activity;
        internal readonly List<IFragment> Added = new List<IFragment>();
        internal readonly List<Transaction> BackStack = new List<Transaction>();
        readonly List<Action> _pending = new List<Action>();

        /// <summary>Thread-safe; the work runs on the UI thread before its next step.</summary>
        internal void Enqueue(Action work)
        {
            lock (_pending)
            {
                _pending.Add(work);
            }

            if (!Ui.OnUiThread)
            {
                Ui.Post(() => { });
            }
        }

        internal int Commit(Transaction transaction)
        {
            Enqueue(() => Run(transaction));
            return transaction.BackStack ? BackStack.Count : -1;
        }

        internal bool ExecutePending()
        {
            var any = false;
            while (true)
            {
                Action[] batch;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return any;
                    }

                    batch = _pending.ToArray();
                    _pending.Clear();
                }

                any = true;
                foreach (var work in batch)
                {
                    Platform.Guard(work);
                }
            }
        }

        void Run(Transaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                if (op.Kind == Op.Replace)
                {
                    op.Removed = Added.Where(f => f.State.ContainerId == op.ContainerId).ToList();
                    op.Removed.ForEach(f => Remove(f, !transaction.BackStack));
                }

                if (op.Kind == Op.Remove)
                {
                    Remove(op.Fragment, !transaction.BackStack);
                }
                else
                {
                    Add(op.Fragment, op.ContainerId, null);
                }
            }

            if (transaction.BackStack)
            {
                BackStack.Add(transaction);
            }
        }

        /// <summary>Undoes the last back stack transaction now; false when the stack is empty.</summary>
        internal bool PopNow()
        {
            ExecutePending();
            if (BackStack.Count == 0)
            {
                return false;
            }

            var transaction = BackStack[BackStack.Count - 1];
            BackStack.RemoveAt(BackStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                if (op.Kind == Op.Remove)
                {
                    Add(op.Fragment, op.ContainerId, null);
                    continue;
                }

                Remove(op.Fragment, true);
                op.Removed.ForEach(f => Add(f, op.ContainerId, null));
            }

            return true;
        }

        /// <summary>Attaches the fragment: OnCreate, OnCreateView into the container (or OnCreateDialog), OnStart.</summary>
        internal void Add(IFragment fragment, int containerId, ViewGroup container)
        {
            var state = fragment.State;
            state.Core = this;
            state.ContainerId = containerId;
            Added.Add(fragment);
            if (!state.Created)
            {
                state.Created = true;
                fragment.Create();
            }

            if (container == null && containerId != 0)
            {
                container = Activity.FindViewById<View>(containerId) as ViewGroup
                    ?? throw new ArgumentException($"No view found for id {Platform.NameOf("id", containerId) ?? containerId.ToString()} for fragment {fragment.GetType().Name}");
            }

            state.Container = container;
            state.Dialog = container == null ? fragment.CreateDialog() : null;
            state.View = fragment.CreateView(Activity.LayoutInflater, container);
            if (state.View != null && container != null)
            {
                container.AddView(state.View);
            }
            else if (state.Dialog != null && state.View != null)
            {
                state.Dialog.ContentView = state.View;
            }

            if (Activity.Started)
            {
                Start(fragment);
            }
        }

        /// <summary>Detaches the fragment: OnPause, OnDestroyView and, when destroy, OnDestroy.</summary>
        internal void Remove(IFragment fragment, bool destroy)
        {
            var state = fragment.State;
            if (!Added.Remove(fragment))
            {
                return;
            }

            Stop(fragment);
            if (state.Dialog != null)
            {
                state.Dialog.Dismissed = null;
                state.Dialog.Dismiss();
                state.Dialog = null;
            }

            state.Container?.RemoveView(state.View);
            state.View = null;
            fragment.DestroyView();
            if (destroy)
            {
                state.Created = false;
                fragment.Destroy();
                state.Core = null;
            }
        }

        void Start(IFragment fragment)
        {
            if (!fragment.State.Started)
            {
                fragment.State.Started = true;
                fragment.Start();
                fragment.State.Dialog?.Show();
            }
        }

        void Stop(IFragment fragment)
        {
            if (fragment.State.Started)
            {
                fragment.State.Started = false;
                fragment.Pause();
            }
        }

        internal void StartAll()
        {
            Added.ToList().ForEach(Start);
        }

        internal void StopAll()
        {
            Added.ToList().ForEach(Stop);
        }

        internal void DestroyAll()
        {
            Added.ToList().ForEach(f => Remove(f, true));
        }
    }
}
