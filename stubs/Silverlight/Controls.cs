// Stand-in for Silverlight 2's System.Windows.Controls: the elements that the gadget's XAML
// holds, with only the members that its code and XAML use. Nothing is drawn.
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        internal override void AddChild(object child)
        {
            Content = (UIElement)child;
        }
    }

    public class Border : FrameworkElement
    {
        public Brush Background { get; set; }

        public UIElement Child { get; set; }

        internal override void AddChild(object child)
        {
            Child = (UIElement)child;
        }
    }

    public class Canvas : FrameworkElement
    {
        public Brush Background { get; set; }

        /// <summary>
        /// A plain list: an element that already has a parent is still added, unlike Silverlight,
        /// whose Children collection throws for it.
        /// </summary>
        public List<UIElement> Children { get; } = new List<UIElement>();

        internal override void AddChild(object child)
        {
            Children.Add((UIElement)child);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";

        public Brush Foreground { get; set; }

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
    }

    public class Image : FrameworkElement
    {
    }

    public class ProgressBar : FrameworkElement
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Value { get; set; }
    }

    public static class ToolTipService
    {
        public static void SetToolTip(FrameworkElement element, object value)
        {
            element.ToolTip = value;
        }

        public static object GetToolTip(FrameworkElement element)
        {
            return element.ToolTip;
        }
    }
}
