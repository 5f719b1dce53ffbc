using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// The root of a device shape of ShapeItem.xaml. It keeps the names of its parts ("Shape",
    /// "Port0" ...) in its own name scope, so every shape can use the same part names.
    /// </summary>
    public class ShapeGrid : Grid, INameScope
    {
        private readonly NameScope _nameScope = new NameScope();

        public void RegisterName(string name, object scopedElement)
        {
            _nameScope.RegisterName(name, scopedElement);
        }

        public void UnregisterName(string name)
        {
            _nameScope.UnregisterName(name);
        }

        public object FindName(string name)
        {
            return _nameScope.FindName(name);
        }
    }
}
