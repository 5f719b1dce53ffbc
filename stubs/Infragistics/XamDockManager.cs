// Stand-in for Infragistics.Windows.DockManager.XamDockManager of the third-party WPF docking
// controls: a DockPanel whose split panes are docked to the side their InitialLocation names and
// whose last child (the documents) fills the rest. SaveLayout/LoadLayout write and restore the
// sizes of the named split panes as a small XML text.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Infragistics.Windows.DockManager
{
    public class XamDockManager : DockPanel
    {
        public static readonly DependencyProperty InitialLocationProperty =
            DependencyProperty.RegisterAttached("InitialLocation", typeof(PaneLocation), typeof(XamDockManager),
                new FrameworkPropertyMetadata(PaneLocation.DockedLeft, OnInitialLocationChanged));

        public static PaneLocation GetInitialLocation(DependencyObject element)
        {
            return (PaneLocation)element.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject element, PaneLocation value)
        {
            element.SetValue(InitialLocationProperty, value);
        }

        private static void OnInitialLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element != null)
                SetDock(element, ToDock((PaneLocation)e.NewValue));
        }

        internal static Dock ToDock(PaneLocation location)
        {
            switch (location)
            {
                case PaneLocation.DockedBottom: return Dock.Bottom;
                default: return Dock.Left;
            }
        }

        public XamDockManager()
        {
            LastChildFill = true;
        }

        /// <summary>
        /// The sizes of the named split panes, e.g.
        /// &lt;xamDockManager&gt;&lt;splitPane name="treePane" extent="250" /&gt;&lt;/xamDockManager&gt;.
        /// </summary>
        public string SaveLayout()
        {
            var root = new XElement("xamDockManager");
            foreach (SplitPane pane in Children.OfType<SplitPane>().Where(p => !string.IsNullOrEmpty(p.Name)))
            {
                root.Add(new XElement("splitPane",
                    new XAttribute("name", pane.Name),
                    new XAttribute("extent", pane.Extent.ToString(CultureInfo.InvariantCulture))));
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Applies a layout written by SaveLayout; an empty text leaves the layout as it is.
        /// </summary>
        public void LoadLayout(string layout)
        {
            if (string.IsNullOrEmpty(layout))
                return;
            XElement root = XElement.Parse(layout);
            foreach (XElement element in root.Elements("splitPane"))
            {
                var name = (string)element.Attribute("name");
                SplitPane pane = Children.OfType<SplitPane>().FirstOrDefault(p => p.Name == name);
                if (pane != null)
                    pane.Extent = double.Parse((string)element.Attribute("extent"), CultureInfo.InvariantCulture);
            }
        }
    }
}
