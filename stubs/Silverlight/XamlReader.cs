// Stand-in for Silverlight 2's XAML loader (System.Windows.Markup.XamlReader, and
// Application.LoadComponent through it). It creates the elements, sets the attributes that the
// stand-in types hold (the others are ignored: nothing is drawn), hooks each event attribute to
// the component's method of that name and keeps each x:Name for FindName.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static object Load(string xaml)
        {
            return Load(XElement.Parse(xaml), null);
        }

        /// <summary>
        /// Loads into the component (the x:Class instance), or into a new root when it is null.
        /// </summary>
        internal static object Load(XElement root, object component)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            object result = Create(root, component, component, names);
            if (result is FrameworkElement element)
            {
                element.Names = names;
            }
            return result;
        }

        private static object Create(XElement element, object instance, object component, Dictionary<string, object> names)
        {
            instance = instance ?? Activator.CreateInstance(typeof(XamlReader).Assembly.GetTypes()
                .First(type => type.IsPublic && type.Name == element.Name.LocalName));
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == X + "Name")
                {
                    names[attribute.Value] = instance;
                    if (instance is FrameworkElement named)
                    {
                        named.Name = attribute.Value;
                    }
                }
                if (attribute.Name.Namespace != XNamespace.None)
                {
                    continue;
                }
                EventInfo eventInfo = instance.GetType().GetEvent(attribute.Name.LocalName);
                PropertyInfo property = instance.GetType().GetProperty(attribute.Name.LocalName);
                if (eventInfo != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                }
                else if (property != null && property.CanWrite)
                {
                    object value = Convert(property.PropertyType, attribute.Value);
                    if (value != null)
                    {
                        property.SetValue(instance, value);
                    }
                }
            }
            foreach (XElement child in element.Elements())
            {
                // Property elements are ignored, but for resources, whose children are only
                // created and named.
                if (!child.Name.LocalName.Contains('.'))
                {
                    ((DependencyObject)instance).AddChild(Create(child, null, component, names));
                }
                else if (child.Name.LocalName.EndsWith(".Resources"))
                {
                    foreach (XElement resource in child.Elements())
                    {
                        Create(resource, null, component, names);
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Gives the attribute as the property's type, or null for a type not read here.
        /// </summary>
        private static object Convert(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(double))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Brush))
            {
                return new SolidColorBrush(Color.Parse(text));
            }
            return null;
        }
    }
}
