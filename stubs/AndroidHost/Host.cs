// The host that plays Android's part for the app on the stand-in platform (stubs/Android): it starts the
// launcher activity, owns the UI thread, runs typed commands and prints the screen after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.View.Menu;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SkiaSharp.Views.Android;
using StandIn;

namespace AndroidHost
{
    /// <summary>
    /// One run of the app. Start() launches it; Run(command) does one command and returns the screen:
    /// click ID, longclick ID, type ID TEXT, item LIST INDEX [CHILD_ID], swipe ID, tab PAGER INDEX,
    /// menu ITEM_ID, dialog BUTTON_TEXT_OR_INDEX, back, up, wait MS, show, quit. One host at a time.
    /// </summary>
    public sealed class Host : IDisposable
    {
        const int QuietMs = 150;
        const int MaxIdleWaitMs = 3000;
        const int UiTimeoutMs = 10000;
        static readonly string[] Folders = { "XDG_DATA_HOME", "XDG_DOCUMENTS_DIR" };
        readonly Dictionary<string, string> _savedEnvironment = new Dictionary<string, string>();
        bool _running;

        /// <summary>The data folder: $FENDEVAN_DATA, else $HOME/.fendevan.</summary>
        public string DataDir { get; private set; }

        public static int Main(string[] args)
        {
            using (var host = new Host())
            {
                Console.Write(host.Start());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim() != "")
                    {
                        Console.WriteLine("> " + line.Trim());
                        Console.Write(host.Run(line));
                    }
                }
            }

            // As Android ends an app's process with all its threads, the host ends it even while the
            // app's own threads (such as the RP1210 receiver) still run.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>Starts the app's launcher activity and returns the first screen.</summary>
        public string Start()
        {
            var data = Environment.GetEnvironmentVariable("FENDEVAN_DATA");
            DataDir = Path.GetFullPath(string.IsNullOrEmpty(data) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fendevan") : data);
            var app = Assembly.Load("FendeVan");
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no activity with MainLauncher = true.");
            Platform.Start(app, DataDir);

            // While the app runs, LocalApplicationData and Personal are its files folder, as on Xamarin.Android.
            foreach (var name in Folders)
            {
                _savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
                Environment.SetEnvironmentVariable(name, Platform.FilesDir);
            }

            Ui.Start();
            _running = true;
            Ui.Invoke(() => Platform.StartActivity(new Intent(Platform.Application, launcher)), UiTimeoutMs);
            return Run("show");
        }

        /// <summary>Runs one command on the UI thread, lets the UI settle briefly and returns the screen.</summary>
        public string Run(string command)
        {
            var words = (command ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length == 0 ? "show" : words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string note = null;
            if (!_running)
            {
                return "(the host is not running)\n";
            }

            if (verb == "quit")
            {
                Dispose();
                return "";
            }

            if (verb == "wait")
            {
                Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 0);
            }
            else if (verb != "show")
            {
                try
                {
                    if (!Ui.Invoke(() => Execute(verb, rest), UiTimeoutMs))
                    {
                        note = $"the UI thread did not answer within {UiTimeoutMs / 1000} s (application not responding)";
                    }
                }
                catch (HostError e)
                {
                    note = e.Message;
                }
            }

            Ui.WaitIdle(QuietMs, MaxIdleWaitMs);
            string screen = null;
            if (!Ui.Invoke(() => screen = Render(note), UiTimeoutMs))
            {
                screen = (note == null ? "" : "error: " + note + "\n") + "(the UI thread is blocked: application not responding)\n";
            }

            return screen;
        }

        public void Dispose()
        {
            if (!_running)
            {
                return;
            }

            _running = false;
            Ui.Stop();
            foreach (var saved in _savedEnvironment)
            {
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            }
        }

        sealed class HostError : Exception
        {
            internal HostError(string message) : base(message)
            {
            }
        }

        // Commands (on the UI thread).

        static void Execute(string verb, string rest)
        {
            try
            {
                Command(verb, rest);
            }
            catch (HostError)
            {
                throw;
            }
            catch (Exception e)
            {
                Platform.Crashed(e);
            }
        }

        static void Command(string verb, string rest)
        {
            var activity = Platform.Top ?? throw new HostError("the app is not running");
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var dialog = TopDialog(activity);
            if (Platform.Popup != null && verb != "menu" && verb != "back")
            {
                throw new HostError("a popup menu is open: choose with 'menu ITEM_ID' or close it with 'back'");
            }

            switch (verb)
            {
                case "click":
                case "longclick":
                    var view = Find(activity, Arg(args, 0, "ID"));
                    if (!view.Enabled)
                    {
                        throw new HostError(view.IdName + " is disabled");
                    }

                    if (verb == "click" ? !view.PerformClick() : !view.PerformLongClick())
                    {
                        throw new HostError(view.IdName + " does not react to a " + verb);
                    }

                    break;
                case "type":
                    var parts = rest.Split(' ', 2);
                    if (!(Find(activity, Arg(parts, 0, "ID")) is EditText edit))
                    {
                        throw new HostError(parts[0] + " is not an EditText");
                    }

                    edit.RequestFocus();
                    edit.Text = parts.Length > 1 ? parts[1] : "";
                    break;
                case "item":
                    Item(activity, Arg(args, 0, "LIST"), Number(args, 1, "INDEX"), args.Length > 2 ? args[2] : null);
                    break;
                case "swipe":
                    var swipe = Find(activity, Arg(args, 0, "ID")) as SwipeRefreshLayout ?? throw new HostError(args[0] + " is not a SwipeRefreshLayout");
                    swipe.Swipe();
                    break;
                case "tab":
                    var target = Find(activity, Arg(args, 0, "PAGER"));
                    var pager = target as ViewPager ?? (target as TabLayout)?.Pager ?? throw new HostError(args[0] + " is not a ViewPager");
                    var tab = Number(args, 1, "INDEX");
                    if (pager.Adapter == null || tab < 0 || tab >= pager.Adapter.Count)
                    {
                        throw new HostError($"{args[0]} has no page {tab}");
                    }

                    pager.Select(tab);
                    break;
                case "menu":
                    Menu(activity, Arg(args, 0, "ITEM_ID"));
                    break;
                case "dialog":
                    Choose(dialog ?? throw new HostError("no dialog is open"), Arg(new[] { rest }, 0, "BUTTON_TEXT_OR_INDEX"));
                    break;
                case "back":
                    if (Platform.Popup != null)
                    {
                        Platform.Popup = null;
                    }
                    else if (dialog != null)
                    {
                        if (dialog.Cancelable)
                        {
                            dialog.Cancel();
                        }
                    }
                    else if (!activity.Support.PopNow() && !activity.Framework.PopNow())
                    {
                        activity.Finish();
                    }

                    break;
                case "up":
                    if (activity.Bar?.HomeAsUp != true || dialog != null)
                    {
                        throw new HostError("there is no Up button");
                    }

                    activity.SelectOptionsItem(new MenuBuilder.Item(Android.Resource.Id.Home, "home", "Up"));
                    break;
                default:
                    throw new HostError("unknown command: " + verb);
            }
        }

        static string Arg(string[] args, int index, string name)
        {
            return index < args.Length && args[index] != "" ? args[index] : throw new HostError("missing " + name);
        }

        static int Number(string[] args, int index, string name)
        {
            return int.TryParse(Arg(args, index, name), out var value) ? value : throw new HostError(name + " must be a number");
        }

        static Dialog TopDialog(Activity activity)
        {
            return Platform.Dialogs.LastOrDefault(d => d.Owner == activity);
        }

        /// <summary>The views the user can touch: the open dialog's, else the activity's visible ones.</summary>
        static IEnumerable<View> Touchable(Activity activity)
        {
            var dialog = TopDialog(activity);
            var roots = dialog == null ? new[] { activity.Content } : new[] { dialog.ContentView, dialog.List };
            return roots.Where(r => r != null).SelectMany(Visible);
        }

        static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }

            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Shown.ToArray().SelectMany(Visible))
                {
                    yield return child;
                }
            }
        }

        static View Find(Activity activity, string id)
        {
            return Touchable(activity).FirstOrDefault(v => v.IdName == id)
                ?? throw new HostError($"no visible view {id}" + (TopDialog(activity) != null ? " in the open dialog" : ""));
        }

        static void Item(Activity activity, string id, int index, string childId)
        {
            var list = Find(activity, id);
            if (!(list is RecyclerView || list is ListView))
            {
                throw new HostError(id + " is not a list");
            }

            var rows = ((ViewGroup)list).Children;
            if (index < 0 || index >= rows.Count)
            {
                throw new HostError($"{id} has no row {index} (it has {rows.Count})");
            }

            if (childId != null)
            {
                var child = Visible(rows[index]).FirstOrDefault(v => v.IdName == childId) ?? throw new HostError($"row {index} of {id} has no visible {childId}");
                if (!child.Enabled || !child.PerformClick())
                {
                    throw new HostError(childId + " does not react to a click");
                }
            }
            else if (list is ListView listView)
            {
                listView.Tap(index);
            }
            else if (!rows[index].PerformClick())
            {
                throw new HostError($"row {index} of {id} does not react to a click");
            }
        }

        static void Menu(Activity activity, string id)
        {
            var popup = Platform.Popup;
            var menu = popup ?? activity.OptionsMenu();
            var item = menu.Items.FirstOrDefault(i => i.Visible && i.Name == id) ?? throw new HostError($"no menu item {id}" + (popup != null ? " in the popup menu" : ""));
            if (popup != null)
            {
                Platform.Popup = null;
                popup.Callback?.Invoke(item);
            }
            else
            {
                activity.SelectOptionsItem(item);
            }
        }

        static void Choose(Dialog dialog, string choice)
        {
            var button = Array.FindIndex(dialog.Buttons, b => b != null && string.Equals(b, choice, StringComparison.OrdinalIgnoreCase));
            if (button >= 0)
            {
                dialog.ClickButton(button);
                return;
            }

            var count = dialog.List?.Children.Count ?? dialog.Items?.Length ?? 0;
            if (!int.TryParse(choice, out var index) || index < 0 || index >= count)
            {
                throw new HostError($"the dialog has no button \"{choice}\"" + (count > 0 ? $" and no item {choice} (it has {count})" : ""));
            }

            if (dialog.List != null)
            {
                dialog.List.Tap(index);
            }
            else
            {
                dialog.ClickItem(index);
            }
        }

        // The screen (on the UI thread).

        static string Render(string note)
        {
            var text = new StringBuilder();
            if (note != null)
            {
                text.AppendLine("error: " + note);
            }

            var activity = Platform.Top;
            if (activity == null)
            {
                text.AppendLine("(the app is closed)");
            }
            else
            {
                text.AppendLine($"== {activity.GetType().Name}: {activity.Heading}" + (activity.Bar?.HomeAsUp == true ? "  [up]" : "") + " ==");
                var menu = activity.OptionsMenu().Items.Where(i => i.Visible).ToList();
                if (menu.Count > 0)
                {
                    text.AppendLine("menu: " + string.Join("  ", menu.Select(i => $"{i.Name} \"{i.Title}\"")));
                }

                foreach (var child in activity.Content.Shown)
                {
                    Views(text, child, 1);
                }

                foreach (var dialog in Platform.Dialogs.Where(d => d.Owner == activity))
                {
                    RenderDialog(text, dialog);
                }

                if (Platform.Popup != null)
                {
                    text.AppendLine("popup: " + string.Join("  ", Platform.Popup.Items.Where(i => i.Visible).Select(i => $"{i.Name} \"{i.Title}\"")));
                }
            }

            lock (Platform.Shown)
            {
                Platform.Shown.ForEach(line => text.AppendLine(line));
                Platform.Shown.Clear();
            }

            Platform.Crashes.ForEach(crash => text.AppendLine("crash: " + crash));
            Platform.Crashes.Clear();
            return text.ToString();
        }

        static void RenderDialog(StringBuilder text, Dialog dialog)
        {
            if (dialog is ProgressDialog)
            {
                text.AppendLine($"progress: \"{dialog.Message}\"");
                return;
            }

            text.AppendLine("dialog:" + (dialog.Title == null ? "" : $" \"{dialog.Title}\""));
            if (dialog.Message != null)
            {
                text.AppendLine("  " + Quote(dialog.Message, 2));
            }

            for (var i = 0; dialog.Items != null && i < dialog.Items.Length; i++)
            {
                text.AppendLine($"  [{i}] " + (dialog.SingleChoice ? (i == dialog.Checked ? "(x) " : "( ) ") : "") + dialog.Items[i]);
            }

            if (dialog.List != null)
            {
                Rows(text, dialog.List, 1);
            }

            if (dialog.ContentView != null)
            {
                Views(text, dialog.ContentView, 1);
            }

            var buttons = dialog.Buttons.Where(b => b != null).ToList();
            if (buttons.Count > 0)
            {
                text.AppendLine("  buttons: " + string.Join(" ", buttons.Select(b => $"[{b}]")));
            }
        }

        static void Views(StringBuilder text, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }

            var line = Describe(view);
            if (line != null)
            {
                text.Append(' ', 2 * depth).AppendLine(Quote(line, 2 * depth + 2));
                depth++;
            }

            if (view is RecyclerView || view is ListView)
            {
                Rows(text, (ViewGroup)view, depth);
            }
            else if (view is ViewGroup group)
            {
                foreach (var child in group.Shown)
                {
                    Views(text, child, depth);
                }
            }
        }

        static void Rows(StringBuilder text, ViewGroup list, int depth)
        {
            for (var i = 0; i < list.Children.Count; i++)
            {
                text.Append(' ', 2 * depth).AppendLine($"[{i}]");
                Views(text, list.Children[i], depth + 1);
            }
        }

        /// <summary>One line for a view: type, id and what it shows; null for plain layouts.</summary>
        static string Describe(View view)
        {
            if (view is LinearLayout || view is FrameLayout)
            {
                return null;
            }

            var line = new StringBuilder(view.GetType().Name).Append(' ').Append(view.IdName ?? "-");
            switch (view)
            {
                case EditText edit:
                    line.Append($" text=\"{edit.Text}\"");
                    if (edit.Hint != null)
                    {
                        line.Append($" hint=\"{edit.Hint}\"");
                    }

                    if (edit.Error != null)
                    {
                        line.Append($" error=\"{edit.Error}\"");
                    }

                    break;
                case RadioButton radio:
                    line.Append(radio.Checked ? " (x)" : " ( )");
                    break;
                case TextView label when label.Text != "":
                    line.Append($" \"{label.Text.TrimEnd()}\"");
                    break;
                case ImageView image:
                    line.Append(" image=" + (Platform.NameOf("drawable", image.ImageResource) ?? (image.ImageResource == 0 ? "none" : image.ImageResource.ToString())));
                    break;
                case SKCanvasView canvas:
                    line.Append(" png=" + (canvas.PngPath ?? "(not drawn yet)"));
                    break;
                case Toolbar toolbar when toolbar.Title != null:
                    line.Append($" \"{toolbar.Title}\"");
                    break;
                case SwipeRefreshLayout swipe when swipe.Refreshing:
                    line.Append(" (refreshing)");
                    break;
                case TabLayout tabs when tabs.Pager?.Adapter != null:
                    for (var i = 0; i < tabs.Pager.Adapter.Count; i++)
                    {
                        var title = tabs.Pager.Adapter.GetPageTitleFormatted(i)?.ToString() ?? i.ToString();
                        line.Append(i == tabs.Pager.Current ? $" [{title}]" : " " + title);
                    }

                    break;
            }

            if ((view as TextView)?.TextColor is Android.Graphics.Color text)
            {
                line.Append($" color=#{text.Argb:X8}");
            }

            if (view.Background is Android.Graphics.Color back)
            {
                line.Append($" background=#{back.Argb:X8}");
            }

            if (!view.Enabled)
            {
                line.Append(" (disabled)");
            }

            return line.ToString();
        }

        static string Quote(string text, int indent)
        {
            return text.Replace("\r", "").TrimEnd('\n').Replace("\n", "\n" + new string(' ', indent));
        }
    }
}
