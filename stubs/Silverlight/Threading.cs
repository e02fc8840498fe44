// Stand-in for Silverlight 2's System.Windows.Threading: the one UI thread with its Dispatcher,
// and DispatcherTimer ticking on it.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        private Dispatcher()
        {
            new Thread(Run) { IsBackground = true, Name = "UI" }.Start();
        }

        /// <summary>
        /// Runs the queued work, WebClient's completed events among it through the
        /// SynchronizationContext. An exception that escapes goes to UnhandledException.
        /// </summary>
        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UIContext());
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Application.ReportUnhandled(exception);
                }
            }
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits until it has run (for the host and the
        /// tests; not from the UI thread itself).
        /// </summary>
        public void Invoke(Action action)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                queue.Add(action);
                queue.Add(() => done.Set());
                done.Wait();
            }
        }

        private class UIContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                UI.BeginInvoke(() => callback(state));
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Timer timer;

        public DispatcherTimer()
        {
            timer = new Timer(state => Dispatcher.UI.BeginInvoke(() => Tick?.Invoke(this, EventArgs.Empty)));
        }

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
