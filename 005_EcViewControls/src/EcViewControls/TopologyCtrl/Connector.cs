using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// A port anchor of a DesignerItem. Index n sits where the shape draws its "Port"n mark.
    /// </summary>
    public class Connector : FrameworkElement
    {
        /// <summary>
        /// Position of each port index as a fraction of the shape size: 0 top, 1 left, 2 top left,
        /// 3 top right, 4 right, 5 bottom left, 6 bottom, 7 bottom right, 8 top.
        /// </summary>
        internal static readonly Point[] Fractions =
        {
            new Point(0.5, 0), new Point(0, 0.5), new Point(0, 0), new Point(1, 0), new Point(1, 0.5),
            new Point(0, 1), new Point(0.5, 1), new Point(1, 1), new Point(0.5, 0)
        };

        public Connector(DesignerItem parentDesignerItem, int index)
        {
            ParentDesignerItem = parentDesignerItem;
            Index = index;
            Connections = new List<Connection>();
        }

        public DesignerItem ParentDesignerItem { get; private set; }

        public int Index { get; private set; }

        public List<Connection> Connections { get; private set; }

        /// <summary>
        /// The anchor point in DesignerCanvas coordinates.
        /// </summary>
        public Point Position
        {
            get
            {
                Point fraction = Fractions[Index];
                double left = Canvas.GetLeft(ParentDesignerItem);
                double top = Canvas.GetTop(ParentDesignerItem);
                return new Point((double.IsNaN(left) ? 0 : left) + fraction.X * ParentDesignerItem.Width,
                                 (double.IsNaN(top) ? 0 : top) + fraction.Y * ParentDesignerItem.Height);
            }
        }
    }
}
