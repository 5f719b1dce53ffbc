/*
 * WPF user control that serves as the base for a plugin tab page. Main links it to its plugin. The
 * ShowIn flags say in which node types and modes the tab applies; only subclasses can set them,
 * and they start out false. GetTabPageName and OnLoaded are overridable hooks.
 */
using System.Windows.Controls;

namespace EcViewPlugin
{
    public class EcViewPluginUserControl : UserControl
    {
        // -----------------------------------------------------------------------------------
        // Public properties
        // -----------------------------------------------------------------------------------
        public EcViewPluginBase Main { get; set; }

        /// <summary>
        /// Protected setters mean only a derived control can set these flags; a flag stays false
        /// unless its constructor or code sets it.
        /// </summary>
        public bool ShowInMasterMode { get; protected set; }
        public bool ShowInSlaveMode { get; protected set; }
        public bool ShowInMdpMode { get; protected set; }
        public bool ShowInGatewayMode { get; protected set; }
        public bool ShowInConfigMode { get; protected set; }
        public bool ShowInDiagMode { get; protected set; }
        public bool ShowInUserMode { get; protected set; }
        public bool ShowInExpertMode { get; protected set; }

        /// <summary>
        /// Context object stored for the plugin, apart from the control's WPF DataContext.
        /// </summary>
        public object PluginDataContext { get; set; }

        // -----------------------------------------------------------------------------------
        // Public methods
        // -----------------------------------------------------------------------------------
        public virtual string GetTabPageName()
        {
            // Fallback title used when a subclass does not override this method.
            return "<Untitled>";
        }

        public virtual void OnLoaded()
        {
        }
    }
}
