// Stand-in for Infragistics.Windows.DockManager.PaneToolWindow of the third-party WPF docking
// controls: the content of the window that holds a floating pane. The stand-in dock manager does
// not float panes, so no window holds one here; the type is what the main dialog checks for.
using System.Windows.Controls;

namespace Infragistics.Windows.DockManager
{
    public class PaneToolWindow : ContentControl
    {
    }
}
