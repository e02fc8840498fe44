// Stand-in for the gadget library SilverlightGadgetUtilities, written from its callers in
// Page.xaml.cs. The library bridges a Silverlight gadget to the Sidebar, which is stood in here
// too: the members marked "Sidebar side" are what the Sidebar does, for the host and the tests.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;

namespace SilverlightGadgetUtilities
{
    public enum CloseAction
    {
        OK,
        Cancel
    }

    public class SettingsClosingEventArgs : EventArgs
    {
        public CloseAction Action { get; set; }
    }

    public class GadgetSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// "" for a key never written, as the Sidebar's readString does. Sidebar side: writing.
        /// </summary>
        public string this[string key]
        {
            get { return values.TryGetValue(key, out string value) ? value : ""; }
            set { values[key] = value; }
        }
    }

    public static class SilverlightGadget
    {
        /// <summary>
        /// A gadget starts docked. Sidebar side: setting it.
        /// </summary>
        public static bool Docked { get; set; } = true;

        public static string FlyoutPage { get; set; }

        public static string SettingsUI { get; set; }

        public static GadgetSettings Settings { get; } = new GadgetSettings();

        /// <summary>
        /// Sidebar side: the size that the gadget last asked for.
        /// </summary>
        public static Size RequestedSize { get; private set; }

        public static void SetGadgetSize(double width, double height)
        {
            RequestedSize = new Size(width, height);
        }
    }

    /// <summary>
    /// Raises the Sidebar's events as .NET events. Sidebar side: the On methods, which the
    /// gadget page's script calls on it under the name it registers.
    /// </summary>
    public class SilverlightGadgetEvents
    {
        public SilverlightGadgetEvents(string scriptKey)
        {
            HtmlPage.RegisterScriptableObject(scriptKey, this);
        }

        public event EventHandler Dock;
        public event EventHandler ShowSettings;
        public event EventHandler<SettingsClosingEventArgs> SettingsClosing;
        public event EventHandler<SettingsClosingEventArgs> SettingsClosed;
        public event EventHandler VisibilityChanged;

        [ScriptableMember]
        public void OnDock()
        {
            Dock?.Invoke(this, EventArgs.Empty);
        }

        [ScriptableMember]
        public void OnShowSettings()
        {
            ShowSettings?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The settings dialog closes with that action: SettingsClosing, then SettingsClosed.
        /// </summary>
        [ScriptableMember]
        public void OnSettingsClosed(CloseAction action)
        {
            SettingsClosingEventArgs args = new SettingsClosingEventArgs { Action = action };
            SettingsClosing?.Invoke(this, args);
            SettingsClosed?.Invoke(this, args);
        }

        [ScriptableMember]
        public void OnVisibilityChanged()
        {
            VisibilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
