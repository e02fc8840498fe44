// Stand-in for Silverlight 2's System.Windows: the application and the element base classes,
// with only the members that the gadget's code and XAML use. Nothing is drawn.
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Loads the .xaml that the component's assembly embeds under the name after
        /// ";component/" into the component itself.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string name = resourceLocator.OriginalString.Split(";component/")[1];
            using (IO.Stream stream = component.GetType().Assembly.GetManifestResourceStream(name))
            {
                XamlReader.Load(Xml.Linq.XElement.Load(stream), component);
            }
        }

        /// <summary>
        /// The plug-in's part at start, for the host and the tests: creates the application on
        /// the UI thread and raises its Startup there.
        /// </summary>
        public static void Start(Func<Application> create)
        {
            Dispatcher.UI.Invoke(() => create().Startup?.Invoke(Current, new StartupEventArgs()));
        }

        /// <summary>
        /// The plug-in's part at the end: raises Exit on the UI thread.
        /// </summary>
        public static void Stop()
        {
            Dispatcher.UI.Invoke(() => Current.Exit?.Invoke(Current, EventArgs.Empty));
        }

        /// <summary>
        /// Called for an exception that escaped code run on the UI thread.
        /// </summary>
        internal static void ReportUnhandled(Exception exception)
        {
            Current?.UnhandledException?.Invoke(Current, new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception });
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }

        public bool Handled { get; set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        /// <summary>
        /// Takes a child element that the XAML loader read inside this one.
        /// </summary>
        internal virtual void AddChild(object child)
        {
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public double Opacity { get; set; } = 1;

        // Raised through Raise below, which the compiler does not see.
#pragma warning disable CS0067
        public event EventHandler<MouseButtonEventArgs> MouseLeftButtonDown;
        public event EventHandler<MouseEventArgs> MouseEnter;
        public event EventHandler<MouseEventArgs> MouseLeave;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;
#pragma warning restore CS0067

        /// <summary>
        /// Raises the event of that name, as the plug-in does for the user's mouse or a new size
        /// (for the host and the tests; call it on the UI thread).
        /// </summary>
        public void Raise(string eventName, EventArgs args)
        {
            FieldInfo field = typeof(UIElement).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic);
            ((Delegate)field.GetValue(this))?.DynamicInvoke(this, args);
        }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// The x:Name scope that the XAML loader filled, for FindName.
        /// </summary>
        internal Dictionary<string, object> Names = new Dictionary<string, object>();

        internal object ToolTip;

        public string Name { get; internal set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public object FindName(string name)
        {
            return Names.TryGetValue(name, out object found) ? found : null;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    public class SizeChangedEventArgs : EventArgs
    {
        public SizeChangedEventArgs(Size newSize)
        {
            NewSize = newSize;
        }

        public Size NewSize { get; }
    }

    public enum FontWeight
    {
        Normal,
        Bold
    }

    public static class FontWeights
    {
        public const FontWeight Normal = FontWeight.Normal;
        public const FontWeight Bold = FontWeight.Bold;
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : EventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }
}

// The gadget's code imports these namespaces but uses nothing of them.
namespace System.Windows.Ink
{
    internal static class Placeholder
    {
    }
}

namespace System.Windows.Documents
{
    internal static class Placeholder
    {
    }
}
