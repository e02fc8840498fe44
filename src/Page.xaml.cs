/*
 * Shows power usage against capacity in a docked gadget, from two web requests: a list of hourly
 * JSON entries for the day, and a comma-separated latest reading. Dispatcher timers,
 * network-address changes, the constructor and closing settings with OK start the fetches.
 * GetUsage fills dataUsage and maxIndex, GetUsageLatest fills dataUsageLatest and jumps to the
 * newest slot, and DisplayUsage renders the slot that currentIndex points at. The back and forward
 * arrows move currentIndex and play slide storyboards whose completion calls DisplayUsage, while a
 * 15-second timer returns the view to the newest slot.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SilverlightGadgetUtilities;
using System.Windows.Browser;
using System.Json;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Threading;

namespace SilverlightGadgetDocked
{
    public partial class Page : UserControl
    {
        SilverlightGadgetEvents evHelper;

        public Page()
        {
            InitializeComponent();

            // The helper raises the gadget host's docking, settings and visibility events as .NET
            // events; its constructor takes the name string as given.
            evHelper = new SilverlightGadgetEvents("SilverlightGadgetEventsD");
            evHelper.VisibilityChanged += new EventHandler(evHelper_VisibilityChanged);
            evHelper.SettingsClosed += new EventHandler<SettingsClosingEventArgs>(evHelper_SettingsClosed);
            evHelper.SettingsClosing += new EventHandler<SettingsClosingEventArgs>(evHelper_SettingsClosing);
            evHelper.ShowSettings += new EventHandler(evHelper_ShowSettings);
            evHelper.Dock += new EventHandler(evHelper_Dock);

            // Sizes the host to the control's own size when it starts docked; later resizes go
            // through UserControl_SizeChanged and evHelper_Dock.
            if (SilverlightGadget.Docked)
            {
                SilverlightGadget.SetGadgetSize(Width, Height);
            }
            // Exposes this page to page script under that name, so script can read and set the
            // ScriptableMember IsVisible.
            HtmlPage.RegisterScriptableObject("dockedGadget", this);

            SilverlightGadget.FlyoutPage = "flyout.html";
            SilverlightGadget.SettingsUI = "Settings.html";

            // For Slide Demo
            timerBack.Interval = new TimeSpan(0, 0, 15);
            // Returns the view to the newest slot if the user has left it on an older one;
            // timerBack is not started here, only by the arrow handlers, so each click restarts
            // the 15-second count.
            timerBack.Tick += (s, args) =>
                {
                    if (dataUsage != null && maxIndex > 0 && currentIndex < maxIndex)
                    {
                        currentIndex = maxIndex;
                        sbSlideForwardOut.Begin();
                    }
                };
            // Refetches the hourly list every 30 minutes and the latest reading every 5 minutes.
            timerLoad.Interval = new TimeSpan(0, 30, 0);
            timerLoad.Tick += (s, args) => { GetUsage(); };
            timerLoad.Start();
            timerLoadLatest.Interval = new TimeSpan(0, 5, 0);
            timerLoadLatest.Tick += (s, args) => { GetUsageLatest(); };
            timerLoadLatest.Start();
            
            #region Setup Anime Events
            sbSlideBackOut.Completed += new EventHandler(sbSlideBackOut_Completed);
            sbSlideBackIn.Completed += new EventHandler(sbSlideBackIn_Completed);
            sbSlideForwardOut.Completed += new EventHandler(sbSlideForwardOut_Completed);
            sbSlideForwardIn.Completed += new EventHandler(sbSlideForwardIn_Completed);

            // Leaves the progress bar at the final keyframe value once the expand animation ends,
            // instead of whatever the storyboard last set.
            sbExpandBar.Completed += (s, args) =>
                {
                    pbUsage.Value = kfValue.Value;
                };
            #endregion

            #region NetworkChange
            // The handler hops onto the UI thread through the Dispatcher, because the text blocks
            // and storyboards it touches belong to that thread; it refetches only when some
            // network is up.
            NetworkChange.NetworkAddressChanged += (s, args) =>
                {
                    Action DoAction = () =>
                        {
                            ClearPanel();
                            tbTime.Text = "Getting Data...";
                            GetUsage();
                            GetUsageLatest();
                        };
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        this.Dispatcher.BeginInvoke(DoAction);
                    }
                };
            #endregion

            // The initial fetch; the two replies can arrive in either order, and both end up
            // setting currentIndex to maxIndex.
            ClearPanel();
            tbTime.Text = "Getting Data...";
            GetUsage();
            GetUsageLatest();
        }

        #region Docked Gadget Events

        void evHelper_Dock(object sender, EventArgs e)
        {
            SilverlightGadget.SetGadgetSize(Width, Height);
        }

        public void evHelper_ShowSettings(object sender, EventArgs e)
        {
        }

        void evHelper_SettingsClosing(object sender, SettingsClosingEventArgs e)
        {
        }

        /// <summary>
        /// Only an OK close reapplies the colours and refetches both sources; a cancel leaves the
        /// panel as it was.
        /// </summary>
        void evHelper_SettingsClosed(object sender, SettingsClosingEventArgs e)
        {
            if (e.Action == CloseAction.OK)
            {
                SetColor();
                GetUsage();
                GetUsageLatest();
            }
        }

        void evHelper_VisibilityChanged(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Keeps the host's gadget size matched to the control while docked; undocked size changes
        /// are ignored.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SilverlightGadget.Docked)
            {
                SilverlightGadget.SetGadgetSize(e.NewSize.Width, e.NewSize.Height);
            }
        }

        [ScriptableMember]
        public bool IsVisible
        {
            get
            {
                return (Visibility == Visibility.Visible);
            }
            // Hiding collapses the control, so it takes no layout space.
            set
            {
                Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        #region Data Influence Code

        /// <summary>
        /// All three are DispatcherTimer, so their Tick handlers run on the UI thread and may touch
        /// the controls directly.
        /// </summary>
        private DispatcherTimer timerLoad = new DispatcherTimer();
        private DispatcherTimer timerLoadLatest = new DispatcherTimer();
        private DispatcherTimer timerBack = new DispatcherTimer();

        /// <summary>
        /// Hourly entries with usage above zero, in reply order; null until a reply parses, or
        /// after a parse failure.
        /// </summary>
        private JsonArray dataUsage;
        /// <summary>
        /// The last raw comma-separated reading; null or empty both mean there is no latest
        /// reading.
        /// </summary>
        private string dataUsageLatest;
        /// <summary>
        /// Indices 0 to maxIndex - 1 select an entry of dataUsage, and maxIndex itself means the
        /// latest reading, or the last hourly entry when there is none.
        /// </summary>
        private int currentIndex;
        private int maxIndex;

        private void GetUsage()
        {
            // Checks the network up to twice, without waiting, as this runs on the UI thread.
            // retry reaches 0 only when both checks fail.
            int retry = 2;
            for (; retry > 0; retry--)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    break;
                }
            }
            if (retry == 0)
            {
                ClearPanel();
                tbTime.Text = "Network Offline (T-T)";
                return;
            }
            WebClient webClient = new WebClient();
            try
            {
                DateTime dt = DateTime.Now;
                // Before 01:00 the previous day's list is asked for; at 00:30 on the 5th it
                // fetches the 4th.
                if (DateTime.Now.Hour < 1)
                {
                    dt = dt.AddDays(-1);
                }
                // Appends the current time down to milliseconds, so each request URL differs.
                string url = string.Format("http://tepco-usage-api.appspot.com/{0}/{1}/{2}.json?taldador", dt.Year, dt.Month, dt.Day) + string.Format("{0:yyMMddHHmmssfff}", dt);
                webClient.OpenReadCompleted += (sender, e) =>
                    {
                        try
                        {
                            // A view on the newest slot stays there, whichever reply came first.
                            bool onNewest = currentIndex == maxIndex;
                            maxIndex = 0;
                            dataUsage = null;
                            JsonArray jsn = JsonValue.Load(e.Result) as JsonArray;
                            if (jsn != null && jsn.Count > 0)
                            {
                                // Entries with zero usage are dropped, so maxIndex counts only
                                // hours that have a reading.
                                if (jsn.Where(x => (int)x["usage"] > 0).Count() > 0)
                                {
                                    dataUsage = new JsonArray();
                                    int maxHour = 0;
                                    double tenMan, peakPercent;
                                    tenMan = 0;
                                    peakPercent = 0;
                                    foreach (JsonValue j in jsn.Where(x => (int)x["usage"] > 0))
                                    {
                                        dataUsage.Add(j);
                                        // The strict comparison keeps the earliest of tied peaks;
                                        // the tooltip gets its hour in local time and the percent
                                        // as usage over capacity, so 4000 of 5000 gives 80.0.
                                        if (tenMan < (double)j["usage"])
                                        {
                                            DateTime dtPeakTime = DateTime.Parse((string)j["entryfor"]);
                                            maxHour = dtPeakTime.ToLocalTime().Hour;
                                            tenMan = (double)j["usage"];
                                            peakPercent = (double)j["usage"] / (double)j["capacity"] * 100;
                                        }
                                    }
                                    // This handler does not call DisplayUsage; the new list is
                                    // first rendered by the next latest-reading reply or the next
                                    // slide.
                                    maxIndex = dataUsage.Count();
                                    if (onNewest)
                                    {
                                        currentIndex = maxIndex;
                                    }
                                    ToolTipService.SetToolTip(tbCapacityAndUsage, string.Format("本日のピーク({0}時台)\n{1}万kW・{2:0.0}%",
                                        maxHour, tenMan, peakPercent));
                                }
                            }
                        }
                        catch { dataUsage = null; }
                    };
                webClient.OpenReadAsync(new Uri(url));
            }
            catch
            {
            }
        }

        private void GetLatestUsage()
        {
            int retry = 2;
            for (; retry > 0; retry--)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    break;
                }
            }
            if (retry == 0)
            {
                ClearPanel();
                tbTime.Text = "Network is Offline (T-T)";
                return;
            }
            WebClient webClient = new WebClient();
            try
            {
                string url = "http://tepco-usage-api.appspot.com/latest.json?taldador" + string.Format("{0:HHmmssff}", DateTime.Now);
                webClient.OpenReadCompleted += (sender, e) =>
                    {
                        try
                        {
                            dataUsage = new JsonArray { JsonValue.Load(e.Result) };
                            if (dataUsage != null && dataUsage.Count() > 0)
                            {
                                currentIndex = dataUsage.Count() - 1;
                                DisplayUsage();
                            }
                        }
                        catch
                        {
                            ClearPanel();
                            tbTime.Text = "API No Answer (T-T)";
                        }
                    };
                webClient.OpenReadAsync(new Uri(url));
            }
            catch
            {
                ClearPanel();
                tbTime.Text = "API No Answer (T-T)";
            }
        }

        private void GetUsageLatest()
        {
            int retry = 2;
            for (; retry > 0; retry--)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    break;
                }
            }
            if (retry == 0)
            {
                ClearPanel();
                tbTime.Text = "Network is Offline (T-T)";
                return;
            }
            WebClient webClient = new WebClient();
            try
            {
                // The same time suffix as in GetUsage keeps each request URL distinct.
                string url = "http://tepco-usage-api.appspot.com/quick.txt?taldador" + string.Format("{0:yyMMddHHmmssfff}", DateTime.Now);
                webClient.DownloadStringCompleted += (sender, e) =>
                    {
                        try
                        {
                            string result = e.Result;
                            // Needs at least time, usage and capacity fields, in that order, as
                            // DisplayUsage reads them by position.
                            if (result.Split(',').Count() >= 3)
                            {
                                dataUsageLatest = result;
                                // Each successful reading, every five minutes, moves the view back
                                // to the newest slot.
                                currentIndex = maxIndex;
                                DisplayUsage();
                            }
                            else
                            {
                                dataUsageLatest = "";
                                ClearPanel();
                                tbTime.Text = "API No Answer (T-T)";
                            }
                        }
                        catch
                        {
                            dataUsageLatest = "";
                            ClearPanel();
                            tbTime.Text = "API No Answer (T-T)";
                        }
                    };
                webClient.DownloadStringAsync(new Uri(url));
            }
            catch
            {
                dataUsageLatest = "";
                ClearPanel();
                tbTime.Text = "API No Answer (T-T)";
            }
        }

        private void DisplayUsage()
        {
            try
            {
                // The latest reading is shown only on the newest slot; every other case falls
                // through to the hourly list.
                if (currentIndex == maxIndex && !string.IsNullOrEmpty(dataUsageLatest))
                {
                    string time = dataUsageLatest.Split(',')[0];
                    string usage = dataUsageLatest.Split(',')[1];
                    string capacity = dataUsageLatest.Split(',')[2];
                    string strTime = string.Format("{0:M/d} {1}現在", DateTime.Today, time);
                    // A time later than now must belong to yesterday: at 00:10 a reading for 23:55
                    // is dated the previous day.
                    if (DateTime.Parse(string.Format("{0:yyyy/M/d} {1}", 
                        DateTime.Today, time)) > DateTime.Now)
                    {
                        strTime = string.Format("{0:M/d} {1}現在", DateTime.Today.AddDays(-1), time);
                    }
                    // The same slot shown again returns here, skipping the redraw and the bar
                    // animation.
                    if (tbTime.Text == strTime)
                    {
                        return;
                    }
                    tbTime.Text = strTime;
                    // The percent is formatted with one decimal, so a usage of 4000 against 5000
                    // shows 80.0%.
                    tbUsage.Text = string.Format("{0:0.0%}", double.Parse(usage) / double.Parse(capacity));
                    tbCapacityAndUsage.Text = string.Format("{0}万kW / {1}万kW", usage, capacity);
                    // The saving indicators belong to hourly entries only, so both are hidden for
                    // the latest reading.
                    imgUnchecked.Visibility = System.Windows.Visibility.Collapsed;
                    imgChecked.Visibility = System.Windows.Visibility.Collapsed;
                    if (currentIndex == maxIndex)
                    {
                        tbTime.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        tbTime.FontWeight = FontWeights.Normal;
                    }
                    // The bar animates through kfDummyHigh and kfDummyLow to kfValue; at 80 the
                    // keyframes are 85 and 77.
                    kfValue.Value = double.Parse(usage) / double.Parse(capacity) * 100;
                    kfDummyHigh.Value = kfValue.Value + 5;
                    kfDummyLow.Value = kfValue.Value - 3;
                    pbUsage.Visibility = System.Windows.Visibility.Visible;
                    imgBack.Visibility = System.Windows.Visibility.Visible;
                    imgForward.Visibility = System.Windows.Visibility.Visible;
                    sbExpandBar.Begin();
                }
                else
                {
                    int paramIndex = currentIndex;
                    // Without a latest reading the newest slot shows the last hourly entry: with
                    // maxIndex 10 and currentIndex 10, entry 9 is shown.
                    if (paramIndex == maxIndex && paramIndex > 0)
                    {
                        paramIndex--;
                    }
                    if (string.IsNullOrEmpty(dataUsageLatest) && paramIndex == 0)
                    {
                        currentIndex = 0;
                    }
                    // Any exception from here on, such as a null list or a missing JSON key, ends
                    // in the catch below and the error text.
                    JsonValue param = dataUsage[paramIndex];
                    string strTime = string.Format("{0:M/d H}時台", DateTime.Parse((string)param["entryfor"]).ToLocalTime());
                    if (tbTime.Text == strTime)
                    {
                        return;
                    }
                    tbTime.Text = strTime;
                    tbUsage.Text = string.Format("{0:0.0%}", (double)param["usage"] / (double)param["capacity"]);
                    tbCapacityAndUsage.Text = string.Format("{0}万kW / {1}万kW", param["usage"], param["capacity"]);
                    imgUnchecked.Visibility = System.Windows.Visibility.Collapsed;
                    imgChecked.Visibility = System.Windows.Visibility.Collapsed;
                    // A true saving flag shows imgUnchecked, and false shows imgChecked.
                    if ((bool)param["saving"] == true)
                    {
                        imgUnchecked.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        imgChecked.Visibility = System.Windows.Visibility.Visible;
                    }
                    // Bold marks the newest slot, here the last hourly entry when no latest
                    // reading exists.
                    if (paramIndex == maxIndex - 1 && string.IsNullOrEmpty(dataUsageLatest))
                    {
                        tbTime.FontWeight = FontWeights.Bold;
                    }
                    else
                    {
                        tbTime.FontWeight = FontWeights.Normal;
                    }
                    kfValue.Value = (double)param["usage"] / (double)param["capacity"] * 100;
                    kfDummyHigh.Value = kfValue.Value + 5;
                    kfDummyLow.Value = kfValue.Value - 3;
                    pbUsage.Visibility = System.Windows.Visibility.Visible;
                    imgBack.Visibility = System.Windows.Visibility.Visible;
                    imgForward.Visibility = System.Windows.Visibility.Visible;
                    sbExpandBar.Begin();
                }
            }
            catch
            {
                ClearPanel();
                tbTime.Text = "Application Crashed (T-T)";
            }
        }

        /// <summary>
        /// Callers set their own status text after this, replacing the Getting Data text set at the
        /// end.
        /// </summary>
        private void ClearPanel()
        {
            tbTime.Text = "";
            tbUsage.Text = "";
            tbCapacityAndUsage.Text = "";
            imgChecked.Visibility = System.Windows.Visibility.Collapsed;
            imgUnchecked.Visibility = System.Windows.Visibility.Collapsed;
            pbUsage.Value = 0;
            pbUsage.Visibility = System.Windows.Visibility.Collapsed;
            imgBack.Visibility = System.Windows.Visibility.Collapsed;
            imgForward.Visibility = System.Windows.Visibility.Collapsed;
            tbTime.FontWeight = FontWeights.Normal;
            tbTime.Text = "Getting Data...";
            // Colours are reapplied on every clear, so a settings change shows up even when the
            // fetch fails.
            SetColor();
        }

        #endregion

        #region Slide Demo

        private void tbTime_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Each slide runs as an out storyboard then an in storyboard, and the panel content
        /// changes only after the in storyboard ends.
        /// </summary>
        void sbSlideBackOut_Completed(object sender, EventArgs e)
        {
            sbSlideBackIn.Begin();
        }

        void sbSlideBackIn_Completed(object sender, EventArgs e)
        {
            DisplayUsage();
        }

        void sbSlideForwardOut_Completed(object sender, EventArgs e)
        {
            sbSlideForwardIn.Begin();
        }

        void sbSlideForwardIn_Completed(object sender, EventArgs e)
        {
            DisplayUsage();
        }
        
        private void imgBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // currentIndex is lowered before the storyboard starts, so DisplayUsage sees the new
            // slot when the slide completes.
            if (dataUsage != null && currentIndex > 0)
            {
                timerBack.Stop();
                currentIndex--;
                sbSlideBackOut.Begin();
                timerBack.Start();
            }
        }

        private void imgBack_MouseEnter(object sender, MouseEventArgs e)
        {
            // The arrow brightens only when a step back is possible.
            if (currentIndex > 0)
            {
                imgBack.Opacity = 0.8;
            }
        }

        private void imgBack_MouseLeave(object sender, MouseEventArgs e)
        {
            imgBack.Opacity = 0.1;
        }

        private void imgForward_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            if (dataUsage != null)
            {
                // The forward limit is maxIndex when a latest reading exists, otherwise maxIndex -
                // 1, the last hourly entry.
                if((!string.IsNullOrEmpty(dataUsageLatest) && currentIndex < maxIndex) ||
                    string.IsNullOrEmpty(dataUsageLatest) && currentIndex < maxIndex - 1)
                {
                    timerBack.Stop();
                    currentIndex++;
                    sbSlideForwardOut.Begin();
                    // The auto-return timer stays off once the view reaches maxIndex.
                    if (currentIndex < maxIndex)
                    {
                        timerBack.Start();
                    }
                }
            }
        }

        private void imgForward_MouseEnter(object sender, MouseEventArgs e)
        {
            // Uses the same limit as the click handler, so the arrow brightens only when a step
            // forward would happen.
            if ((!string.IsNullOrEmpty(dataUsageLatest) && currentIndex < maxIndex) ||
                    string.IsNullOrEmpty(dataUsageLatest) && currentIndex < maxIndex - 1)
            {
                imgForward.Opacity = 0.8;
            }
        }

        private void imgForward_MouseLeave(object sender, MouseEventArgs e)
        {
            imgForward.Opacity = 0.1;
        }

        #endregion

        #region Configurable Colors
        
        private void SetColor()
        {
            try
            {
                // Foreground Color
                string fcolor = SilverlightGadget.Settings["forecolor"];
                string bcolor = SilverlightGadget.Settings["backcolor"];
                // An empty colour setting leaves the current colours unchanged.
                if (fcolor == "" || bcolor == "")
                {
                    return;
                }

                // The XAML parser turns the colour text, such as a #RRGGBB value or a named
                // colour, into a brush; text it cannot parse, or a brush that is not a
                // SolidColorBrush, throws into the catch below.
                string csStr = string.Format("<Canvas xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background='{0}'/>", fcolor);
                Canvas fcolorCanvas = (Canvas)System.Windows.Markup.XamlReader.Load(csStr);
                SolidColorBrush fcolorBrush = (SolidColorBrush)fcolorCanvas.Background;
                // The foreground goes only to the time and capacity text blocks; tbUsage keeps its
                // own colour.
                tbTime.Foreground = fcolorBrush;
                tbCapacityAndUsage.Foreground = fcolorBrush;

                csStr = string.Format("<Canvas xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Background='{0}'/>", bcolor);

                Canvas bcolorCanvas = (Canvas)System.Windows.Markup.XamlReader.Load(csStr);
                SolidColorBrush bcolorBrush = (SolidColorBrush)bcolorCanvas.Background;
                border.Background = bcolorBrush;
            }
            catch
            {
                // Do not Pass 
            }
        }

        #endregion
    }
}
