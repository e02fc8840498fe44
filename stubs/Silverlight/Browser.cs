// Stand-in for Silverlight 2's System.Windows.Browser: the HTML page that holds the plug-in.
// The page's script is the host's: it reaches the objects registered here by their names.
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    public static class HtmlPage
    {
        private static readonly Dictionary<string, object> scriptableObjects = new Dictionary<string, object>();

        public static HtmlWindow Window { get; } = new HtmlWindow();

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            scriptableObjects[scriptKey] = instance;
        }

        /// <summary>
        /// The page's script sets a [ScriptableMember] property of a registered object.
        /// </summary>
        public static void SetProperty(string scriptKey, string name, object value)
        {
            object instance = scriptableObjects[scriptKey];
            ((PropertyInfo)Scriptable(instance.GetType().GetProperty(name))).SetValue(instance, value);
        }

        /// <summary>
        /// The page's script calls a [ScriptableMember] method of a registered object.
        /// </summary>
        public static object Invoke(string scriptKey, string name, params object[] args)
        {
            object instance = scriptableObjects[scriptKey];
            return ((MethodInfo)Scriptable(instance.GetType().GetMethod(name))).Invoke(instance, args);
        }

        private static MemberInfo Scriptable(MemberInfo member)
        {
            if (member?.GetCustomAttribute<ScriptableMemberAttribute>() == null)
            {
                throw new InvalidOperationException("Not a scriptable member.");
            }
            return member;
        }
    }

    public class HtmlWindow
    {
        /// <summary>
        /// Hands the script to the page, which here writes it to standard error, where a
        /// browser would show its script error.
        /// </summary>
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}
