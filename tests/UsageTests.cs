using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Builder;
using UsageApi;
using Xunit;

namespace SilverlightGadgetDocked.Tests
{
    /// <summary>
    /// The gadget with the usage server's replacement on a loopback port as its proxy.
    /// </summary>
    public class UsageTests : IDisposable
    {
        private readonly string dataFile = Path.GetTempFileName();
        private readonly WebApplication server;

        // The day whose hourly list Page asks for, and the newest figure as Page shows it.
        private readonly DateTime day;
        private readonly string newest;

        public UsageTests()
        {
            DateTime now = DateTime.Now;
            // Page asks for yesterday's list before 1 o'clock. The newest figure is never on the
            // hour, so that it stays out of the list.
            day = (now.Hour < 1 ? now.AddDays(-1) : now).Date;
            now = now.AddMinutes(now.Minute == 0 ? -1 : 0);
            newest = $"{now:M/d H:mm}現在";
            File.WriteAllLines(dataFile, new[] { "09:00,0,5000,false", "10:00,4000,5000,true", "11:00,4000,5000,false", "12:00,3000,5000,false" }
                .Select(hour => $"{day:yyyy-MM-dd} {hour}").Append($"{now:yyyy-MM-dd HH:mm},3500,5000,false"));
            server = UsageServer.Start(dataFile, "http://127.0.0.1:0");
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
            File.Delete(dataFile);
        }

        /// <summary>
        /// Starts the gadget and waits until it shows the newest figure and has the hourly list.
        /// </summary>
        private Page StartLoaded()
        {
            Page page = Gadget.Start(server.Urls.First());
            Gadget.Until(page, () => page.tbTime.Text == newest && page.pbUsage.Value == 70
                && ToolTipService.GetToolTip(page.tbCapacityAndUsage) != null);
            return page;
        }

        [Fact]
        public void StartShowsTheNewestFigure()
        {
            Page page = StartLoaded();
            Assert.Equal(FontWeights.Bold, page.tbTime.FontWeight);
            Assert.Equal("70.0%", page.tbUsage.Text);
            Assert.Equal("3500万kW / 5000万kW", page.tbCapacityAndUsage.Text);
        }

        [Fact]
        public void HourlyListGivesThePeakAndBrowsingStepsThroughItsHours()
        {
            Page page = StartLoaded();
            // On a tie the earlier hour is the peak.
            Assert.Equal("本日のピーク(10時台)\n4000万kW・80.0%", ToolTipService.GetToolTip(page.tbCapacityAndUsage));
            Gadget.Mouse(page, page.imgForward, "MouseEnter");
            Gadget.Mouse(page, page.imgBack, "MouseEnter");
            Assert.Equal(0.1, page.imgForward.Opacity);
            Assert.Equal(0.8, page.imgBack.Opacity);

            Gadget.Mouse(page, page.imgBack, "MouseLeftButtonDown", $"{day:M/d} 12時台");
            Assert.Equal(FontWeights.Normal, page.tbTime.FontWeight);
            Assert.Equal(Visibility.Visible, page.imgChecked.Visibility);
            Assert.Equal(Visibility.Collapsed, page.imgUnchecked.Visibility);
            Gadget.Mouse(page, page.imgBack, "MouseLeftButtonDown", $"{day:M/d} 11時台");
            Gadget.Mouse(page, page.imgBack, "MouseLeftButtonDown", $"{day:M/d} 10時台");
            Assert.Equal(Visibility.Visible, page.imgUnchecked.Visibility);
            // 9 o'clock has zero usage and is left out, so back does nothing at 10, and forward
            // goes on to 11.
            Gadget.Mouse(page, page.imgBack, "MouseLeftButtonDown", $"{day:M/d} 10時台");
            Gadget.Mouse(page, page.imgForward, "MouseLeftButtonDown", $"{day:M/d} 11時台");
            Gadget.Mouse(page, page.imgForward, "MouseLeftButtonDown", $"{day:M/d} 12時台");
            Gadget.Mouse(page, page.imgForward, "MouseLeftButtonDown", newest);
            Assert.Equal(FontWeights.Bold, page.tbTime.FontWeight);
        }

        [Fact]
        public void RefreshThatAddsAnHourKeepsTheViewOnTheNewestFigure()
        {
            Page page = StartLoaded();
            string[] lines = File.ReadAllLines(dataFile);
            File.WriteAllLines(dataFile, lines.SkipLast(1).Append($"{day:yyyy-MM-dd} 13:00,4500,5000,false").Append(lines.Last()));
            // What timerLoad's 30-minute tick runs.
            MethodInfo getUsage = typeof(Page).GetMethod("GetUsage", BindingFlags.Instance | BindingFlags.NonPublic);
            page.Dispatcher.Invoke(() => getUsage.Invoke(page, null));
            Gadget.Until(page, () => (string)ToolTipService.GetToolTip(page.tbCapacityAndUsage) == "本日のピーク(13時台)\n4500万kW・90.0%");
            Gadget.Mouse(page, page.imgBack, "MouseLeftButtonDown", $"{day:M/d} 13時台");
        }

        [Fact]
        public void QuickTextWithFewerThanThreeFieldsIsNoAnswer()
        {
            File.WriteAllText(dataFile, "");
            Page page = Gadget.Start(server.Urls.First());
            Gadget.Until(page, () => page.tbTime.Text == "API No Answer (T-T)");
        }
    }
}
