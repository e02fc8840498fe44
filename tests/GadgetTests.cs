using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Input;
using System.Windows.Media;
using SilverlightGadgetUtilities;
using Xunit;

// The gadget has one UI thread and one Application, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SilverlightGadgetDocked.Tests
{
    /// <summary>
    /// Starts the gadget as the plug-in does and works it from the test thread.
    /// </summary>
    internal static class Gadget
    {
        /// <summary>
        /// Creates App, raises Startup and gives its RootVisual, with WebClient's requests sent to
        /// the proxy on loopback.
        /// </summary>
        public static Page Start(string proxy)
        {
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Application.Start(() => new App());
            return (Page)Application.Current.RootVisual;
        }

        /// <summary>
        /// Waits until the condition, read on the UI thread, holds; fails after 10 s.
        /// </summary>
        public static void Until(Page page, Func<bool> condition)
        {
            bool met = false;
            for (int tries = 0; tries < 100 && !met; tries++)
            {
                Thread.Sleep(tries == 0 ? 0 : 100);
                page.Dispatcher.Invoke(() => met = condition());
            }
            Assert.True(met, "tbTime shows \"" + page.tbTime.Text + "\"");
        }

        /// <summary>
        /// Raises the mouse event on the element, then waits until tbTime shows the text.
        /// </summary>
        public static void Mouse(Page page, UIElement element, string eventName, string shows = null)
        {
            page.Dispatcher.Invoke(() => element.Raise(eventName, new MouseButtonEventArgs()));
            Until(page, () => shows == null || page.tbTime.Text == shows);
        }

        /// <summary>
        /// The Sidebar calls the gadget library's events object that Page registered.
        /// </summary>
        public static void Sidebar(Page page, string method, params object[] args)
        {
            page.Dispatcher.Invoke(() => HtmlPage.Invoke("SilverlightGadgetEventsD", method, args));
        }
    }

    public class GadgetTests
    {
        /// <summary>
        /// Nothing listens there, so the figures fail.
        /// </summary>
        private const string NoServer = "http://127.0.0.1:1";

        [Fact]
        public void SettingsOkAppliesTheColoursAndCancelOrAnEmptyOrBadColourDoesNot()
        {
            Page page = Gadget.Start(NoServer);
            Gadget.Until(page, () => page.tbTime.Text == "API No Answer (T-T)");
            Func<string> colours = () => string.Join(" ", ((SolidColorBrush)page.tbTime.Foreground).Color,
                ((SolidColorBrush)page.tbCapacityAndUsage.Foreground).Color, ((SolidColorBrush)page.border.Background).Color);
            Action<string, string, CloseAction> close = (forecolor, backcolor, action) =>
            {
                SilverlightGadget.Settings["forecolor"] = forecolor;
                SilverlightGadget.Settings["backcolor"] = backcolor;
                Gadget.Sidebar(page, "OnSettingsClosed", action);
            };
            string before = colours();
            try
            {
                close("Red", "#102030", CloseAction.Cancel);
                Assert.Equal(before, colours());
                close("Red", "#102030", CloseAction.OK);
                Assert.Equal("#FFFF0000 #FFFF0000 #FF102030", colours());
                close("", "#80FFFFFF", CloseAction.OK);
                Assert.Equal("#FFFF0000 #FFFF0000 #FF102030", colours());
                close("NoSuchColour", "#80FFFFFF", CloseAction.OK);
                Assert.Equal("#FFFF0000 #FFFF0000 #FF102030", colours());
            }
            finally
            {
                close("", "", CloseAction.Cancel);
            }
        }

        [Fact]
        public void SizeIsPushedAtStartOnDockAndOnSizeChangedOnlyWhileDocked()
        {
            SilverlightGadget.SetGadgetSize(0, 0);
            Page page = Gadget.Start(NoServer);
            Size size = new Size(page.Width, page.Height);
            Assert.Equal(size, SilverlightGadget.RequestedSize);
            SilverlightGadget.SetGadgetSize(0, 0);
            Gadget.Sidebar(page, "OnDock");
            Assert.Equal(size, SilverlightGadget.RequestedSize);

            page.Dispatcher.Invoke(() => page.Raise("SizeChanged", new SizeChangedEventArgs(new Size(140, 90))));
            Assert.Equal(new Size(140, 90), SilverlightGadget.RequestedSize);
            SilverlightGadget.Docked = false;
            page.Dispatcher.Invoke(() => page.Raise("SizeChanged", new SizeChangedEventArgs(new Size(200, 200))));
            SilverlightGadget.Docked = true;
            Assert.Equal(new Size(140, 90), SilverlightGadget.RequestedSize);
        }

        [Fact]
        public void OfflineStartDoesNotBlockTheUIThread()
        {
            // unshare -n: the host has only loopback, which is down.
            Process host = Process.Start(new ProcessStartInfo("unshare", "-n dotnet GadgetHost.dll") { RedirectStandardInput = true });
            host.StandardInput.Close();
            Assert.True(host.WaitForExit(5000));
            Assert.Equal(0, host.ExitCode);
        }

        [Fact]
        public void AnUnhandledExceptionIsReportedToTheBrowserAndTheUIThreadGoesOn()
        {
            Page page = Gadget.Start(NoServer);
            TextWriter standardError = Console.Error;
            StringWriter error = new StringWriter();
            Console.SetError(error);
            page.Dispatcher.BeginInvoke(() => throw new InvalidOperationException("boom"));
            page.Dispatcher.Invoke(() => { });
            Console.SetError(standardError);
            Assert.Contains("throw new Error(\"Unhandled Error in Silverlight 2 Application boom", error.ToString());
        }
    }
}
