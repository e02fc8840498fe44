// Stand-in for Silverlight 2's System.Windows.Media and its .Animation: brushes and storyboards,
// with only the members that the gadget's code and XAML use. Nothing is drawn, so a storyboard
// ends as soon as it begins.
using System.Globalization;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// Reads a colour as XAML writes it: #RRGGBB, #AARRGGBB or a colour's name. Anything else
        /// throws.
        /// </summary>
        internal static Color Parse(string text)
        {
            if (text.StartsWith("#") && (text.Length == 7 || text.Length == 9))
            {
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                if (text.Length == 7)
                {
                    argb |= 0xFF000000;
                }
                return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            Drawing.Color named = Drawing.Color.FromName(text);
            if (!named.IsKnownColor || named.IsSystemColor)
            {
                throw new FormatException("Not a colour: " + text);
            }
            return FromArgb(named.A, named.R, named.G, named.B);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard : DependencyObject
    {
        public event EventHandler Completed;

        /// <summary>
        /// Nothing is animated, so Completed follows on the UI thread once the current work ends.
        /// </summary>
        public void Begin()
        {
            Dispatcher.BeginInvoke(() => Completed?.Invoke(this, EventArgs.Empty));
        }
    }

    public class DoubleAnimation : DependencyObject
    {
    }

    public class DoubleAnimationUsingKeyFrames : DependencyObject
    {
    }

    public class LinearDoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
    }
}
