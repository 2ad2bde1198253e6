// Stand-in for the phone itself, which cannot be had here: one UI thread, the start of an app, the
// user's input (tap, select, back, switch, show) and the screen, printed as text.
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public static class Phone
    {
        static readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;

        /// <summary>
        /// True once the app has closed, by Back from its first page or by an unhandled exception.
        /// </summary>
        public static bool IsClosed { get; private set; }

        /// <summary>
        /// Creates the app on the UI thread, raises Launching and navigates to the first page.
        /// </summary>
        public static void Start(Func<Application> createApp, string uri)
        {
            Thread ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
            dispatcher.Thread = ui;
            ui.Start();
            Run(() =>
            {
                createApp();
                PhoneApplicationService.Current.OnLaunching();
                PhoneApplicationFrame.Created.Navigate(new Uri(uri, UriKind.Relative));
            });
        }

        /// <summary>
        /// Runs one typed command on the UI thread and returns the screen after it.
        /// </summary>
        public static string Input(string command)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Run(() =>
            {
                PhoneApplicationPage page = (PhoneApplicationPage)Frame.Content;
                object element = words.Length > 1 ? page.FindName(words[1]) : null;
                if (words.Length > 1 && element == null)
                {
                    Console.WriteLine("No element named " + words[1]);
                    return;
                }
                switch (words.FirstOrDefault())
                {
                    case "tap":
                        if (element is Button)
                        {
                            if (((Button)element).IsEnabled)
                                ((Button)element).OnClick();
                        }
                        else
                            ((UIElement)element).OnTap();
                        break;
                    case "select":
                        if (element is Pivot)
                            ((Pivot)element).SelectedIndex = int.Parse(words[2]);
                        else
                            ((ListBox)element).SelectedIndex = int.Parse(words[2]);
                        break;
                    case "back":
                        CancelEventArgs e = new CancelEventArgs();
                        page.OnBackKeyPress(e);
                        if (e.Cancel)
                            break;
                        if (Frame.CanGoBack)
                            Frame.GoBack();
                        else
                        {
                            PhoneApplicationService.Current.OnClosing();
                            IsClosed = true;
                        }
                        break;
                    case "switch":
                        PhoneApplicationService.Current.OnSwitch();
                        break;
                    case "show":
                        break;
                    default:
                        Console.WriteLine("commands: tap NAME, select NAME INDEX, back, switch, show");
                        break;
                }
            });
            string screen = "";
            if (!IsClosed)
                Run(() => screen = Screen());
            return screen;
        }

        static PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)Application.Current.RootVisual; }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UIContext());
            while (true)
            {
                Action a = dispatcher.Take();
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    // On the phone an unhandled exception ends the app; here the loop keeps taking
                    // work and only IsClosed is set.
                    if (Application.Current == null || !Application.Current.OnUnhandledException(e))
                    {
                        Console.WriteLine("Unhandled exception, the app closes: " + e);
                        IsClosed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread and waits until it has nothing more queued.
        /// </summary>
        static void Run(Action a)
        {
            dispatcher.BeginInvoke(a);
            do
            {
                using (ManualResetEventSlim idle = new ManualResetEventSlim())
                {
                    dispatcher.BeginInvoke(idle.Set);
                    idle.Wait();
                }
            }
            while (dispatcher.Pending > 0 && !IsClosed);
        }

        static string Screen()
        {
            StringBuilder text = new StringBuilder();
            object page = Frame.Content;
            text.AppendLine(page.GetType().Name);
            Print(text, (FrameworkElement)page, 1);
            return text.AppendLine().ToString();
        }

        /// <summary>
        /// One line per text, indented by depth, named elements as NAME:, a ListBox's items as [i].
        /// </summary>
        static void Print(StringBuilder text, FrameworkElement e, int depth)
        {
            if (e.Visibility == Visibility.Collapsed)
                return;
            string line = null;
            if (e is TextBlock)
            {
                TextBlock t = (TextBlock)e;
                line = t.Text + (t.Foreground is System.Windows.Media.SolidColorBrush ? " " + ((System.Windows.Media.SolidColorBrush)t.Foreground).Color : "");
            }
            else if (e is Button)
                line = ((Button)e).Content + (((Button)e).IsEnabled ? "" : " [disabled]");
            else if (e is PivotItem)
                line = Convert.ToString(((PivotItem)e).Header);
            if (e.Name != null)
                line = e.Name + ": " + line;
            if (line != null)
                text.Append(' ', depth * 2).AppendLine(line.TrimEnd().Replace("\n", "\n" + new string(' ', depth * 2)));
            depth += line == null ? 0 : 1;

            if (e is ListBox)
            {
                ListBox list = (ListBox)e;
                for (int i = 0; i < list.Containers.Count; i++)
                {
                    StringBuilder item = new StringBuilder();
                    Print(item, list.Containers[i], 0);
                    text.Append(' ', depth * 2).AppendLine(("[" + i + "] " + string.Join(" ", item.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))).TrimEnd());
                }
            }
            else if (e is Pivot)
                Print(text, (FrameworkElement)((Pivot)e).SelectedItem, depth);
            else if (!(e is Button))
                foreach (FrameworkElement child in e.LogicalChildren)
                    Print(text, child, depth);
        }

        /// <summary>
        /// Lets BackgroundWorker complete on the UI thread.
        /// </summary>
        class UIContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }
        }
    }
}
