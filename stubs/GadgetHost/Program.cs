// Stand-in for the host that runs the gadget: the Silverlight plug-in inside the Sidebar. It
// creates App on the UI thread, raises Startup, then reads commands from standard input, one a
// line, and does the user's and the Sidebar's part for each; at the end of the input it raises
// Exit. The size that the gadget asks the Sidebar for is printed when it changes.
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SilverlightGadgetDocked;
using SilverlightGadgetUtilities;

namespace GadgetHost
{
    public static class Program
    {
        // The name under which Page registers its SilverlightGadgetEvents.
        private const string GadgetEvents = "SilverlightGadgetEventsD";

        public static void Main()
        {
            Application.Start(() => new App());
            Page page = (Page)Application.Current.RootVisual;
            Size size = new Size();
            string line;
            do
            {
                if (!SilverlightGadget.RequestedSize.Equals(size))
                {
                    size = SilverlightGadget.RequestedSize;
                    Console.WriteLine("gadget size: {0} x {1}", size.Width, size.Height);
                }
                line = Console.ReadLine();
                string[] words = (line ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1])));
                }
                else
                {
                    page.Dispatcher.Invoke(() => Run(page, words));
                }
            }
            while (line != null);
            Application.Stop();
        }

        /// <summary>
        /// Runs one command on the UI thread.
        /// </summary>
        private static void Run(Page page, string[] words)
        {
            switch (words[0])
            {
                case "show":
                    Show(page);
                    break;
                case "click":
                case "enter":
                case "leave":
                    string eventName = words[0] == "click" ? "MouseLeftButtonDown" : words[0] == "enter" ? "MouseEnter" : "MouseLeave";
                    ((UIElement)page.FindName(words[1])).Raise(eventName, new MouseButtonEventArgs());
                    break;
                case "dock":
                    SilverlightGadget.Docked = true;
                    HtmlPage.Invoke(GadgetEvents, "OnDock");
                    break;
                case "undock":
                    SilverlightGadget.Docked = false;
                    break;
                case "resize":
                    page.Raise("SizeChanged", new SizeChangedEventArgs(new Size(double.Parse(words[1]), double.Parse(words[2]))));
                    break;
                case "settings":
                    // The settings page writes its fields only when the dialog closes with OK.
                    HtmlPage.Invoke(GadgetEvents, "OnShowSettings");
                    CloseAction action = words[1] == "ok" ? CloseAction.OK : CloseAction.Cancel;
                    if (action == CloseAction.OK)
                    {
                        foreach (string[] pair in words.Skip(2).Select(word => word.Split('=', 2)))
                        {
                            SilverlightGadget.Settings[pair[0]] = pair[1];
                        }
                    }
                    HtmlPage.Invoke(GadgetEvents, "OnSettingsClosed", action);
                    break;
                case "visible":
                    HtmlPage.SetProperty("dockedGadget", "IsVisible", bool.Parse(words[1]));
                    HtmlPage.Invoke(GadgetEvents, "OnVisibilityChanged");
                    break;
                default:
                    Console.WriteLine("unknown command: " + string.Join(" ", words));
                    break;
            }
        }

        /// <summary>
        /// Prints the element and what it holds, leaving out what is collapsed.
        /// </summary>
        private static void Show(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                if (element is Page)
                {
                    Console.WriteLine("page: collapsed");
                }
                return;
            }
            switch (element)
            {
                case UserControl control:
                    Show(control.Content);
                    break;
                case Border border:
                    Console.WriteLine("{0}: {1}", border.Name, Colour(border.Background));
                    Show(border.Child);
                    break;
                case Canvas canvas:
                    canvas.Children.ForEach(Show);
                    break;
                case TextBlock text:
                    Console.WriteLine("{0}: \"{1}\" {2} {3} {4}", text.Name, text.Text, text.FontWeight, Colour(text.Foreground), ToolTipService.GetToolTip(text));
                    break;
                case ProgressBar bar:
                    Console.WriteLine("{0}: {1}", bar.Name, bar.Value);
                    break;
                case Image image:
                    Console.WriteLine("{0}: shown, opacity {1}", image.Name, image.Opacity);
                    break;
            }
        }

        private static string Colour(Brush brush)
        {
            return (brush as SolidColorBrush)?.Color.ToString();
        }
    }
}
