using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// A shape on the DesignerCanvas: its content is the device shape, its connectors are the
    /// anchors the connections end at.
    /// </summary>
    public class DesignerItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem));

        public DesignerItem(string id)
        {
            ID = id;
            Connectors = new List<Connector>();
        }

        /// <summary>
        /// Identifies the item in a saved layout.
        /// </summary>
        public string ID { get; private set; }

        public List<Connector> Connectors { get; private set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Selecting this item selects that item instead (a reference shape and its target).
        /// </summary>
        public DesignerItem JumpOnSelection { get; set; }
    }
}
