using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using EcResources.Language;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// The drawing area of the topology: device shapes (DesignerItem) joined by connections. Click
    /// selects, double click and the context menu (append, delete) are reported to the owner. In
    /// edit mode shapes can be dragged; the moved positions and deleted shapes form the layout that
    /// SerializeToStream writes and DeserializeFromStream applies again.
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        public enum ContextMenuClickType
        {
            EUnknown = 0,
            EAppend = 1,
            EDelete = 2,
        }

        public class MouseDoubleClickEventArgs : EventArgs
        {
            public object Item { get; set; }
        }

        public class ContextMenuCanClickEventArgs : EventArgs
        {
            public ContextMenuClickType Type { get; set; }
            public object Item { get; set; }
            public bool CanExecute { get; set; }
        }

        public class ContextMenuClickEventArgs : EventArgs
        {
            public ContextMenuClickType Type { get; set; }
            public object Item { get; set; }
        }

        public event EventHandler<MouseDoubleClickEventArgs> MouseDoubleClick;
        public event EventHandler<ContextMenuCanClickEventArgs> ContextMenuCanClick;
        public event EventHandler<ContextMenuClickEventArgs> ContextMenuClick;

        /// <summary>
        /// Ids of the items deleted in edit mode; part of the layout.
        /// </summary>
        private readonly HashSet<string> _deletedIds = new HashSet<string>();
        private DesignerItem _dragItem;
        private Point _dragStart;

        public DesignerCanvas()
        {
            SelectionService = new SelectionService(this);
            Background = Brushes.Transparent;
        }

        public SelectionService SelectionService { get; private set; }

        /// <summary>
        /// While set, shapes can be dragged to new positions.
        /// </summary>
        public bool EditMode { get; set; }

        /// <summary>
        /// Set when the layout differs from the automatic arrangement.
        /// </summary>
        public bool Customized { get; set; }

        public IEnumerable<DesignerItem> DesignerItems
        {
            get { return Children.OfType<DesignerItem>(); }
        }

        /// <summary>
        /// Places a shape at topLeft with the given size and gives it one connector per port index.
        /// </summary>
        public DesignerItem CreateShape(string id, FrameworkElement shape, Point topLeft, Size size, bool hasConnectors)
        {
            var item = new DesignerItem(id) { Content = shape, Width = size.Width, Height = size.Height };
            for (int i = 0; i < Connector.Fractions.Length; i++)
            {
                item.Connectors.Add(new Connector(item, i));
            }
            SetLeft(item, topLeft.X);
            SetTop(item, topLeft.Y);
            Children.Add(item);
            return item;
        }

        public Connector GetConnector(DesignerItem item, int index)
        {
            return item.Connectors[index];
        }

        /// <summary>
        /// Adds the connectors of the item in port index order.
        /// </summary>
        public void GetConnectors2(DesignerItem item, List<Connector> connectors)
        {
            connectors.AddRange(item.Connectors);
        }

        public Connection ConnectItems(Connector sink, Connector source)
        {
            var connection = new Connection(source, sink);
            source.Connections.Add(connection);
            sink.Connections.Add(connection);
            // Cables are drawn below the shapes.
            SetZIndex(connection, -1);
            Children.Add(connection);
            return connection;
        }

        public void ClearChilderen()
        {
            SelectionService.CurrentSelection.Clear();
            Children.Clear();
            _deletedIds.Clear();
        }

        /// <summary>
        /// Removes the selected shapes and their connections.
        /// </summary>
        public void DeleteCurrentSelection()
        {
            foreach (DesignerItem item in SelectionService.CurrentSelection.ToList())
            {
                RemoveItem(item);
            }
            SelectionService.CurrentSelection.Clear();
        }

        private void RemoveItem(DesignerItem item)
        {
            foreach (Connection connection in item.Connectors.SelectMany(c => c.Connections).Distinct().ToList())
            {
                connection.Source.Connections.Remove(connection);
                connection.Sink.Connections.Remove(connection);
                Children.Remove(connection);
            }
            Children.Remove(item);
            _deletedIds.Add(item.ID);
        }

        /// <summary>
        /// Writes the position of every shape and the ids of the deleted ones as XML.
        /// </summary>
        public void SerializeToStream(Stream stream)
        {
            var root = new XElement("Layout");
            foreach (DesignerItem item in DesignerItems)
            {
                root.Add(new XElement("Item",
                    new XAttribute("ID", item.ID ?? string.Empty),
                    new XAttribute("Left", GetLeft(item).ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("Top", GetTop(item).ToString(CultureInfo.InvariantCulture))));
            }
            foreach (string id in _deletedIds)
            {
                root.Add(new XElement("Deleted", new XAttribute("ID", id)));
            }
            root.Save(stream);
        }

        /// <summary>
        /// Applies a layout written by SerializeToStream to the shapes of the same ids; shapes the
        /// layout does not know keep their place.
        /// </summary>
        public void DeserializeFromStream(Stream stream)
        {
            XElement root = XElement.Load(stream);
            foreach (XElement deleted in root.Elements("Deleted"))
            {
                var id = (string)deleted.Attribute("ID");
                DesignerItem item = DesignerItems.FirstOrDefault(i => i.ID == id);
                if (item != null)
                    RemoveItem(item);
                _deletedIds.Add(id);
            }
            foreach (XElement element in root.Elements("Item"))
            {
                var id = (string)element.Attribute("ID");
                DesignerItem item = DesignerItems.FirstOrDefault(i => i.ID == id);
                if (item == null)
                    continue;
                SetLeft(item, double.Parse((string)element.Attribute("Left"), CultureInfo.InvariantCulture));
                SetTop(item, double.Parse((string)element.Attribute("Top"), CultureInfo.InvariantCulture));
            }
            UpdateConnections();
        }

        /// <summary>
        /// The canvas is as large as the shapes on it reach.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            var size = new Size();
            foreach (DesignerItem item in DesignerItems)
            {
                double left = GetLeft(item);
                double top = GetTop(item);
                size.Width = Math.Max(size.Width, (double.IsNaN(left) ? 0 : left) + item.DesiredSize.Width);
                size.Height = Math.Max(size.Height, (double.IsNaN(top) ? 0 : top) + item.DesiredSize.Height);
            }
            return size;
        }

        private void UpdateConnections()
        {
            foreach (Connection connection in Children.OfType<Connection>())
            {
                connection.InvalidateVisual();
            }
        }

        private static DesignerItem FindItem(object source)
        {
            var element = source as DependencyObject;
            while (element != null && !(element is DesignerItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as DesignerItem;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            DesignerItem item = FindItem(e.OriginalSource);
            if (item == null)
            {
                SelectionService.ClearSelection();
                return;
            }

            if (e.ClickCount == 2)
            {
                if (MouseDoubleClick != null)
                    MouseDoubleClick(this, new MouseDoubleClickEventArgs { Item = item });
                return;
            }

            // A reference shape stands for the shape it jumps to.
            DesignerItem target = item.JumpOnSelection ?? item;
            SelectionService.SelectItem(target);
            target.BringIntoView();

            if (EditMode)
            {
                _dragItem = item;
                _dragStart = e.GetPosition(this);
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragItem == null)
                return;
            Point position = e.GetPosition(this);
            SetLeft(_dragItem, GetLeft(_dragItem) + position.X - _dragStart.X);
            SetTop(_dragItem, GetTop(_dragItem) + position.Y - _dragStart.Y);
            _dragStart = position;
            UpdateConnections();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragItem == null)
                return;
            _dragItem = null;
            ReleaseMouseCapture();
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            DesignerItem item = FindItem(e.OriginalSource);
            if (item == null)
                return;
            SelectionService.SelectItem(item);

            // The texts are those of the tree's append and remove slave entries.
            var menu = new ContextMenu();
            menu.Items.Add(CreateMenuItem(ContextMenuClickType.EAppend, EcLanguageManager.Instance[210].Text, item));
            menu.Items.Add(CreateMenuItem(ContextMenuClickType.EDelete, EcLanguageManager.Instance[212].Text, item));
            menu.PlacementTarget = item;
            menu.IsOpen = true;
            e.Handled = true;
        }

        private MenuItem CreateMenuItem(ContextMenuClickType type, string text, DesignerItem item)
        {
            var args = new ContextMenuCanClickEventArgs { Type = type, Item = item };
            if (ContextMenuCanClick != null)
                ContextMenuCanClick(this, args);

            var menuItem = new MenuItem { Header = text, IsEnabled = args.CanExecute };
            menuItem.Click += (sender, e) =>
            {
                if (ContextMenuClick != null)
                    ContextMenuClick(this, new ContextMenuClickEventArgs { Type = type, Item = item });
            };
            return menuItem;
        }
    }
}
