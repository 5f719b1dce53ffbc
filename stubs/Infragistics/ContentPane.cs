// Stand-in for Infragistics.Windows.DockManager.ContentPane of the third-party WPF docking
// controls: a pane that shows its Header above its content.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DockManager
{
    public class ContentPane : HeaderedContentControl
    {
        static ContentPane()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentPane), new FrameworkPropertyMetadata(typeof(ContentPane)));

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(MarginProperty, new Thickness(2));
            panel.AppendChild(header);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            TemplateProperty.OverrideMetadata(typeof(ContentPane),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(ContentPane)) { VisualTree = panel }));
        }
    }
}
