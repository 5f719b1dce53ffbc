// Stand-in for Infragistics.Windows.DockManager.PaneLocation of the third-party WPF docking
// controls: the side of the dock manager a split pane is docked to.
namespace Infragistics.Windows.DockManager
{
    public enum PaneLocation
    {
        DockedLeft,
        DockedBottom
    }
}
