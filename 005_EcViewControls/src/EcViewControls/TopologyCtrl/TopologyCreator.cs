/*
 * Turns a tree of TopologyDevice objects into a diagram on a DesignerCanvas, with one DesignerItem
 * per drawn device. Each item's content is cloned from a XAML resource, then filled in with the
 * address, icon, tooltip, state colours and port visibility. BuildTopology clears the canvas and
 * composes tooltips for the whole tree. It then walks the root's children depth-first, creating
 * items and parent-to-child connections, links reference nodes to their small counterparts, draws
 * red connections and derives Width and Height from the recorded positions. The map from item to
 * device is the shared state that SelectItem, OnTopoNodeChanged, FindDeviceByItem and
 * GetTopologyDevice read, so they only see items from the latest build. BuildTopologyForPrinting
 * draws one page-high window at a time and reports where the next page starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Xml;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// Holds the item-to-device map and the print-window state between a build and the later
    /// lookups; one instance serves one canvas.
    /// </summary>
    class TopologyCreator
    {
        private const int DeviceDistanceX = 75;
        private const int DeviceDistanceY = 100;
        /// <summary>
        /// Height of one print window in canvas units; a page shows Y from _printingBegin up to
        /// _printingBegin + PageHeight, both ends included.
        /// </summary>
        private const int PageHeight = 800;

        /// <summary>
        /// These keys are looked up as resources on _parent and also serve as the keys of
        /// _shapeCache.
        /// </summary>
        private const string ShapeMaster = "ShapeMaster";
        private const string ShapeHotConnect = "ShapeHotConnect";
        private const string ShapeDisabled = "ShapeDisabled";
        private const string ShapeDisconnected = "ShapeDisconnected";
        private const string ShapeLineCrossed = "ShapeLineCrossed";
        private const string ShapeReference = "ShapeReference";
        private const string ShapeReferenceSmall = "ShapeReferenceSmall";
        private const string ShapeEbusAll = "ShapeEbusAll";
        private const string ShapeAll = "ShapeAll";

        /// <summary>
        /// Holds only devices whose shape was actually created, so off-page devices in print mode
        /// are absent; cleared at the start of every build.
        /// </summary>
        private readonly Dictionary<DesignerItem, TopologyDevice> _designerItemToDevice = new Dictionary<DesignerItem, TopologyDevice>();
        /// <summary>
        /// Top-left corners of the drawn shapes, already shifted into page coordinates in print
        /// mode; BuildTopology measures Width and Height from them.
        /// </summary>
        private List<Point> _points;
        private readonly EcTopologyCtrl _topoControl;
        private readonly DesignerCanvas _designer;
        private readonly FrameworkElement _parent;

        /// <summary>
        /// Filled once, on the first CreateShapeFromResource call; each device then parses its own
        /// copy from the string, so no two items share one visual element.
        /// </summary>
        private Dictionary<string, string> _shapeCache = new Dictionary<string, string>(); // xaml as string 

        private bool _printMode;
        /// <summary>
        /// Set when any device lies below the current print window, meaning another page is needed.
        /// </summary>
        private bool _printingMorePagesLeft;
        private double _printingBegin;
        /// <summary>
        /// Smallest Y found below the current window; it becomes the next page's start. It is not
        /// reset between calls, which is why IsPointInPrintArea overwrites it on the first
        /// below-page point of each pass.
        /// </summary>
        private double _printingEnd;

        /// <summary>
        /// Set at the end of BuildTopology from the extent of _points plus a margin of 150.
        /// </summary>
        public double Width
        {
            get;
            set;
        }

        /// <summary>
        /// Set at the end of BuildTopology from the extent of _points plus a margin of 200.
        /// </summary>
        public double Height
        {
            get;
            set;
        }

        /// <summary>
        /// The parent supplies every resource looked up here (shape templates and brushes), and the
        /// designer receives every created item and connection.
        /// </summary>
        public TopologyCreator(EcTopologyCtrl topoControl, FrameworkElement parent, DesignerCanvas d)
        {
            _topoControl = topoControl;
            _parent = parent;
            _designer = d;
        }

        /// <summary>
        /// Without a topology control the text id is shown as a placeholder, for example
        /// LoadString(5740) returns "Text(5740)".
        /// </summary>
        private string LoadString(int langId)
        {
            if (_topoControl == null)
            {
                return "Text(" + langId + ")";
            }

            return _topoControl.LoadString(langId);
        }

        /// <summary>
        /// Picks a fill or stroke brush from _parent's resources by state; Init and Bootstrap share
        /// one pair of keys. Any other state returns null, which UpdateControlItem ignores for
        /// Rectangle.Fill and Rectangle.Stroke, so the template's colours stay.
        /// </summary>
        private Brush MapDeviceState(TopologyDevice.EtherCatState deviceState, bool stroke)
        {
            switch (deviceState)
            {
                case TopologyDevice.EtherCatState.EInit:
                case TopologyDevice.EtherCatState.EBootstrap:
                    return (Brush)_parent.FindResource(stroke ? "DiagInitSlaveStroke" : "DiagInitSlaveBrush");

                case TopologyDevice.EtherCatState.EPreop:
                    return (Brush)_parent.FindResource(stroke ? "DiagPreOpSlaveStroke" : "DiagPreOpSlaveBrush");

                case TopologyDevice.EtherCatState.ESafeop:
                    return (Brush)_parent.FindResource(stroke ? "DiagSafeOpSlaveStroke" : "DiagSafeOpSlaveBrush");

                case TopologyDevice.EtherCatState.EOp:
                    return (Brush)_parent.FindResource(stroke ? "DiagOpSlaveStroke" : "DiagOpSlaveBrush");
            }

            return null;
        }

        /// <summary>
        /// Good gives light grey, Disturbed orange and Bad red; any other quality returns null,
        /// which leaves the port's template fill unchanged.
        /// </summary>
        private Brush MapCableQuality(TopologyDevice.CableQuality cableQuality)
        {
            switch (cableQuality)
            {
                case TopologyDevice.CableQuality.EGood:
                    return (Brush)new BrushConverter().ConvertFrom("#bfbfbf");

                case TopologyDevice.CableQuality.EDisturbed:
                    return Brushes.Orange;

                case TopologyDevice.CableQuality.EBad:
                    return Brushes.Red;
            }

            return null;
        }

        /// <summary>
        /// Walks an element tree and sets one property on every element whose Name equals key,
        /// without stopping at the first match. The type string picks both the element class and
        /// the property, for example "Rectangle.Fill". Rectangle and Polygon values are
        /// type-checked and silently skipped on mismatch. The TextBlock, Image and Grid branches
        /// cast directly, so a value of the wrong type throws.
        /// </summary>
        private void UpdateControlItem(object shape, string type, string key, object value)
        {
            if (type.StartsWith("TextBlock.") == true)
            {
                TextBlock textBlock = shape as TextBlock;
                if (textBlock != null)
                {
                    if (type.Equals("TextBlock.Text") == true)
                    {
                        if (textBlock.Name != null && textBlock.Name.Equals(key) == true)
                        {
                            textBlock.Text = (string)value;
                        }
                    }
                    else if (type.Equals("TextBlock.Foreground") == true)
                    {
                        if (textBlock.Name != null && textBlock.Name.Equals(key) == true)
                        {
                            textBlock.Foreground = (Brush)value;
                        }
                    }
                    else if (type.Equals("TextBlock.Visibility") == true)
                    {
                        if (textBlock.Name != null && textBlock.Name.Equals(key) == true)
                        {
                            textBlock.Visibility = (Visibility)value;
                        }
                    }
                }
            }

            if (type.StartsWith("Image.") == true)
            {
                Image image = shape as Image;
                if (image != null)
                {
                    if (type.Equals("Image.Source") == true)
                    {
                        if (image.Name != null && image.Name.Equals(key) == true)
                        {
                            image.Source = (ImageSource)value;
                        }
                    }
                }
            }

            if (type.StartsWith("Grid.") == true)
            {
                Grid grid = shape as Grid;
                if (grid != null)
                {
                    if (type.Equals("Grid.ToolTip") == true)
                    {
                        if (grid.Name != null && grid.Name.Equals(key) == true)
                        {
                            grid.ToolTip = value;
                        }
                    }
                }
            }

            if (type.StartsWith("Rectangle.") == true)
            {
                Rectangle rectangle = shape as Rectangle;
                if (rectangle != null)
                {
                    if (type.Equals("Rectangle.Stroke") == true)
                    {
                        if (rectangle.Name != null && rectangle.Name.Equals(key) == true && value is Brush)
                        {
                            rectangle.Stroke = value as Brush;
                        }
                    }
                    else if (type.Equals("Rectangle.Fill") == true)
                    {
                        if (rectangle.Name != null && rectangle.Name.Equals(key) == true && value is Brush)
                        {
                            rectangle.Fill = value as Brush;
                        }
                    }
                    else if (type.Equals("Rectangle.Visibility") == true)
                    {
                        if (rectangle.Name != null && rectangle.Name.Equals(key) == true && value is Visibility)
                        {
                            rectangle.Visibility = (Visibility) value;
                        }
                    }
                }
            }

            if (type.StartsWith("Polygon.") == true)
            {
                Polygon polygon = shape as Polygon;
                if (polygon != null)
                {
                    if (type.Equals("Polygon.Stroke") == true)
                    {
                        if (polygon.Name != null && polygon.Name.Equals(key) == true && value is Brush)
                        {
                            polygon.Stroke = value as Brush;
                        }
                    }
                    else if (type.Equals("Polygon.Fill") == true)
                    {
                        if (polygon.Name != null && polygon.Name.Equals(key) == true && value is Brush)
                        {
                            polygon.Fill = value as Brush;
                        }
                    }
                }
            }

            // After any property was set, the walk descends into Grid, StackPanel and Canvas
            // children and a Viewbox child. A Grid can therefore get its own ToolTip and still
            // have its children searched, and elements under any other container are never
            // reached.
            if (shape is Grid)
            {
                Grid grid = (Grid)shape;
                foreach (var c in grid.Children)
                {
                    UpdateControlItem(c, type, key, value);
                }
            }
            else if (shape is StackPanel)
            {
                StackPanel stackPanel = (StackPanel)shape;
                foreach (var c in stackPanel.Children)
                {
                    UpdateControlItem(c, type, key, value);
                }
            }
            else if (shape is Canvas)
            {
                Canvas canvas = (Canvas)shape;
                foreach (var c in canvas.Children)
                {
                    UpdateControlItem(c, type, key, value);
                }
            }
            else if (shape is Viewbox)
            {
                Viewbox viewBox = (Viewbox)shape;
                // A Viewbox without a child passes null here, which matches no branch and does
                // nothing.
                UpdateControlItem(viewBox.Child, type, key, value);
            }
        }

        /// <summary>
        /// The shape template carries nine port slots, named Port0 to Port8, each with a PortName
        /// label. PortMapping maps a port index (key) to a slot (value). For example, with the
        /// mapping {0:2, 1:5}, slots 0, 1, 3, 4, 6, 7 and 8 are hidden, and slots 2 and 5 get their
        /// letters from SortedPorts[0] and SortedPorts[1].
        /// </summary>
        private void WritePortMapping(object shape, TopologyDevice device)
        {
            for (int i = 0; i < 9; i++)
            {
                bool portUsed = false;
                // A slot counts as used if any mapping entry points at it, so the scan costs nine
                // passes over the mapping.
                foreach (var e in device.PortMapping)
                {
                    if (e.Value == i)
                    {
                        portUsed = true;
                        break;
                    }
                }
                if (portUsed == false)
                {
                    // hide
                    UpdateControlItem(shape, "Rectangle.Visibility", "Port" + i, Visibility.Hidden);
                    UpdateControlItem(shape, "TextBlock.Visibility", "PortName" + i, Visibility.Hidden);
                }
            }

            // Labels are written only for mapped slots; A to D become the digits 0 to 3 and the
            // backplane becomes "P".
            foreach (var p in device.PortMapping)
            {
                string sortedPortname = "";
                // Any port name outside these five leaves sortedPortname empty, so that slot keeps
                // its template label.
                switch (device.SortedPorts[p.Key])
                {
                    case TopologyDevice.PortName.EPortA:
                        sortedPortname = "0";
                        break;

                    case TopologyDevice.PortName.EPortB:
                        sortedPortname = "1";
                        break;

                    case TopologyDevice.PortName.EPortC:
                        sortedPortname = "2";
                        break;

                    case TopologyDevice.PortName.EPortD:
                        sortedPortname = "3";
                        break;

                    case TopologyDevice.PortName.EPortBackplane:
                        sortedPortname = "P";
                        break;
                }

                // In diagnosis mode the label is hidden instead of written, leaving the port
                // rectangle to show the cable colour.
                if (device.IsDiagMode == true)
                {
                    UpdateControlItem(shape, "TextBlock.Visibility", "PortName" + p.Value, Visibility.Hidden);
                }
                else if (String.IsNullOrEmpty(sortedPortname) == false)
                {
                    UpdateControlItem(shape, "TextBlock.Text", "PortName" + p.Value, sortedPortname);
                }
            }
        }

        /// <summary>
        /// Builds the visual for one device. It chooses a template by NodeType, sizes it, writes
        /// port slots for ordinary slaves and applies UpdateShape. MDP slot colouring runs last, so
        /// for those slots it overrides the cable-quality fill that UpdateShape sets.
        /// </summary>
        private FrameworkElement CreateShapeFromResource(TopologyDevice device)
        {
            // All nine templates are serialized together on the first call, so every one of these
            // keys must exist in _parent's resources before any device is drawn.
            if (_shapeCache.Count == 0)
            {
                _shapeCache.Add(ShapeMaster, XamlWriter.Save(_parent.FindResource(ShapeMaster)));
                _shapeCache.Add(ShapeHotConnect, XamlWriter.Save(_parent.FindResource(ShapeHotConnect)));
                _shapeCache.Add(ShapeDisabled, XamlWriter.Save(_parent.FindResource(ShapeDisabled)));
                _shapeCache.Add(ShapeDisconnected, XamlWriter.Save(_parent.FindResource(ShapeDisconnected)));
                _shapeCache.Add(ShapeLineCrossed, XamlWriter.Save(_parent.FindResource(ShapeLineCrossed)));
                _shapeCache.Add(ShapeReference, XamlWriter.Save(_parent.FindResource(ShapeReference)));
                _shapeCache.Add(ShapeReferenceSmall, XamlWriter.Save(_parent.FindResource(ShapeReferenceSmall)));
                _shapeCache.Add(ShapeEbusAll, XamlWriter.Save(_parent.FindResource(ShapeEbusAll)));
                _shapeCache.Add(ShapeAll, XamlWriter.Save(_parent.FindResource(ShapeAll)));
            }

            // Despite its name, this variable holds the serialized XAML text of the chosen
            // template.
            string shapeName;
            if (device.NodeType == TopologyDevice.ENodeType.EMaster)
            {
                shapeName = _shapeCache[ShapeMaster];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EHotConnect)
            {
                shapeName = _shapeCache[ShapeHotConnect];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EDisabled)
            {
                shapeName = _shapeCache[ShapeDisabled];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EDisconnected)
            {
                shapeName = _shapeCache[ShapeDisconnected];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.ELineCrossed)
            {
                shapeName = _shapeCache[ShapeLineCrossed];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EReference)
            {
                shapeName = _shapeCache[ShapeReference];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EReferenceSmall)
            {
                shapeName = _shapeCache[ShapeReferenceSmall];
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EEbusSlave || device.NodeType == TopologyDevice.ENodeType.EInvisibleEbusSlave || device.NodeType == TopologyDevice.ENodeType.EMdpSlave)
            {
                shapeName = _shapeCache[ShapeEbusAll];
            }
            else
            {
                shapeName = _shapeCache[ShapeAll];
            }

            // Parsing the cached string yields a fresh element tree, so changes made by
            // UpdateControlItem affect only this device.
            var shape = (FrameworkElement) XamlReader.Load(XmlReader.Create(new StringReader(shapeName)));
       
            shape.Width = device.Width;
            shape.Height = device.Height;

            // Master, main-node and reference shapes keep their template ports; only ordinary
            // slaves get slots hidden and relabelled.
            if (device.IsMaster == false && device.IsMainNode == false && device.IsReference == false)
            {
                WritePortMapping(shape, device);
            }

            UpdateShape(shape, device);
            

            // Marks the slot used for the MDP link of each MDP type with MdpSlaveStroke; the MDP
            // slave marks two slots, 1 and 4.
            if (device.NodeType == TopologyDevice.ENodeType.EMdpCoupler)
            {
                UpdateControlItem(shape, "Rectangle.Fill", "Port" + 4, _parent.FindResource("MdpSlaveStroke"));
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EEBusMdp)
            {
                UpdateControlItem(shape, "Rectangle.Fill", "Port" + 7, _parent.FindResource("MdpSlaveStroke"));
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EMdpSlave)
            {
                UpdateControlItem(shape, "Rectangle.Fill", "Port" + 1, _parent.FindResource("MdpSlaveStroke"));
                UpdateControlItem(shape, "Rectangle.Fill", "Port" + 4, _parent.FindResource("MdpSlaveStroke"));
            }
            else if (device.NodeType == TopologyDevice.ENodeType.EMdpJunction)
            {
                UpdateControlItem(shape, "Rectangle.Fill", "Port" + 8, _parent.FindResource("MdpSlaveStroke"));
            }
            return shape;
        }

        /// <summary>
        /// Applies the device's data to an existing visual. It runs once at creation and again from
        /// OnTopoNodeChanged, so it only overwrites values and never adds or removes elements. An
        /// invisible EBus slave shows its Type in the Address text instead of its address.
        /// </summary>
        private void UpdateShape(object shape, TopologyDevice device)
        {
            UpdateControlItem(shape, "TextBlock.Text", "Address", device.NodeType == TopologyDevice.ENodeType.EInvisibleEbusSlave ? device.Type : device.Address);
            UpdateControlItem(shape, "Image.Source", "Icon", device.Icon);
            UpdateControlItem(shape, "Grid.ToolTip", "Shape", device.ToolTip);
            UpdateControlItem(shape, "Rectangle.Fill", "DeviceState", MapDeviceState(device.DiagDeviceState, false));
            UpdateControlItem(shape, "Rectangle.Stroke", "DeviceState", MapDeviceState(device.DiagDeviceState, true));

            // DiagCableQuality is indexed by the position of A to D in the array below.
            // FindPortIndex and PortMapping then turn that position into a slot. For example, if
            // port B sits at index 1 and PortMapping[1] is 5, DiagCableQuality[1] colours Port5.
            // Ports the device lacks return -1 and are skipped.
            if (device.DiagCableQuality != null)
            {
                TopologyDevice.PortName[] a = { TopologyDevice.PortName.EPortA, TopologyDevice.PortName.EPortB, TopologyDevice.PortName.EPortC, TopologyDevice.PortName.EPortD };

                for (int i = 0; i < a.Length ; i++)
                {
                    int index = device.FindPortIndex(a[i]);
                    if (index != -1)
                    {
                        int controlPortIndex = device.PortMapping[index];
                        TopologyDevice.CableQuality cableQuality = device.DiagCableQuality[i];

                        // PortA always exists and is always reported as GOOD, even if the
                        //  port status is NOT_CONNECTED
                        if (device.PortAIsNotConnected && i == 0)
                        {
                            cableQuality = TopologyDevice.CableQuality.EBad;
                        }

                        UpdateControlItem(shape, "Rectangle.Fill", "Port" + controlPortIndex, MapCableQuality(cableQuality));
                    }
                }
            }

            // Tooltips
            if (device.IsDiagMode == true)
            {
                string toolTip = null;

                if (device.IsMaster == true)
                {
                    toolTip = device.ToolTip;
                }
                else
                {
                    // ToolTipText zerlegen
                    int pos = device.ToolTip.IndexOf("\n\n", StringComparison.Ordinal);
                    if (pos != -1)
                    {
                        toolTip = device.ToolTip.Substring(0, pos);
                    }
                }

                if (toolTip != null)
                {
                    // A slave whose port A is not connected gets two extra explanatory lines
                    // appended after a blank line.
                    if (device.IsDiagMode == true && device.PortAIsNotConnected == true)
                    {
                        toolTip += "\n\n" + LoadString(5744) + "\n";
                        toolTip += LoadString(5745);
                    }

                    UpdateControlItem(shape, "Grid.ToolTip", "Shape", toolTip);
                }
            }

            // A reference node takes the diagnosis colours for its RefPolygon only when its parent
            // is in diagnosis mode.
            if (device.IsReference == true && device.Parent != null)
            {
                if (device.Parent.IsDiagMode == true)
                {
                    UpdateControlItem(shape, "Polygon.Fill", "RefPolygon", _parent.FindResource("DiagSlaveReferenceBrush"));
                    UpdateControlItem(shape, "Polygon.Stroke", "RefPolygon", _parent.FindResource("DiagSlaveReferenceStroke"));
                }
            }
        }

        /// <summary>
        /// Rebuilds device.ToolTip from scratch and then recurses into every non-null child, so one
        /// call on the root covers the whole tree. It starts with the name line and an optional
        /// type line. Ordinary slaves also get a port list for A to D, plus the backplane for MDP
        /// couplers, EBus MDP and MDP slaves. Each entry is "port: neighbour", or LoadString(5742)
        /// when no neighbour was found.
        /// </summary>
        private void UpdateToolTips(TopologyDevice device)
        {
            device.ToolTip = String.Format(LoadString(5740), device.Name);
      
            if (String.IsNullOrEmpty(device.Type) == false)
            {
                device.ToolTip += "\n" + String.Format(LoadString(5743), device.Type);
            }

            if (device.IsMaster == false && device.IsMainNode == false && device.IsReference == false)
            {
                device.ToolTip += "\n\n" + LoadString(5741) + "\n";

                List<string> filled = new List<string>();

                // Requires a grandparent, so direct children of the root get no port A entry and
                // fall back to the default text.
                if (device.Parent != null && device.Parent.Parent != null)
                {
                    // Behind a main node, the neighbour on port A is the grandparent rather than
                    // the main node itself.
                    if (device.Parent.IsMainNode == true)
                    {
                        filled.Add(TopologyDevice.GetPortNameAsString(TopologyDevice.PortName.EPortA) + ": " + device.Parent.Parent.Name);
                    }
                    else if (device.Parent.IsReference == true && device.Parent.Parent != null)
                    {
                        // get target of small RefNode
                        List<TopologyDevice> deviceList = new List<TopologyDevice>();
                        BuildDeviceList(device.Parent.Parent, deviceList);

                        //search main RefNode where address equal
                        var target = deviceList.FirstOrDefault(d => d.Address.Equals(device.Parent.Address));
                        if (target != null)
                        {
                            filled.Add(TopologyDevice.GetPortNameAsString(TopologyDevice.PortName.EPortA) + ": " + target.Parent.Name);
                        }
                    }
                    else
                    {
                        filled.Add(TopologyDevice.GetPortNameAsString(TopologyDevice.PortName.EPortA) + ": " + device.Parent.Name);
                    }
                }

                // Each child is listed under the port it uses to reach this device.
                foreach (var child in device.Children)
                {
                    if (child != null)
                    {
                        string name = child.Name;

                        // find ref name for small refernec nodes
                        if (child.NodeType == TopologyDevice.ENodeType.EReferenceSmall)
                        {
                            // find main refernce tree
                            TopologyDevice current = child;
                            // Climbs to the nearest master ancestor; if none exists, current ends
                            // as null and the child's own name is kept.
                            while (current != null && current.IsMaster == false)
                            {
                                current = current.Parent;
                            }

                            if (current != null)
                            {
                                List<TopologyDevice> deviceList = new List<TopologyDevice>();
                                BuildDeviceList(current, deviceList);

                                // find reference node in tree with child address
                                var refNode = deviceList.FirstOrDefault(d => d.NodeType == TopologyDevice.ENodeType.EReference && d.Address.Equals(child.Address));
                                if (refNode != null)
                                {
                                    // The name shown is that of the matching reference node's
                                    // first child, which is the device the small node stands for.
                                    name = refNode.Children[0].Name;
                                }
                            }
                        }

                        filled.Add(TopologyDevice.GetPortNameAsString(child.PortNameToParent) + ": " + name);
                    }
                }

                List<TopologyDevice.PortName> portAll = new List<TopologyDevice.PortName>() {TopologyDevice.PortName.EPortA, TopologyDevice.PortName.EPortB, TopologyDevice.PortName.EPortC, TopologyDevice.PortName.EPortD };
                if (device.NodeType == TopologyDevice.ENodeType.EMdpCoupler || device.NodeType == TopologyDevice.ENodeType.EEBusMdp || device.NodeType == TopologyDevice.ENodeType.EMdpSlave)
                {
                    portAll.Add(TopologyDevice.PortName.EPortBackplane);
                }

                foreach (var p in portAll)
                {
                    string startText = TopologyDevice.GetPortNameAsString(p);
                    // Takes the first entry whose text starts with the port's name, so if two
                    // entries share a port only the first appears.
                    var a = filled.FirstOrDefault(port => port.StartsWith(startText));
                    if (a == null)
                    {
                        a = startText + ": " + LoadString(5742);
                    }
                    device.ToolTip += a + "\n";
                }

                // Every entry ended with a newline; only the final one is dropped.
                device.ToolTip = device.ToolTip.TrimEnd(new char[] { '\n' });
            } // not main, not reference, reference node etc

            // Recursion runs for every node kind, including masters and references, so their
            // children also get tooltips.
            foreach (TopologyDevice child in device.Children)
                {
                    if (child != null)
                    {
                        UpdateToolTips(child);
                    }
                }            
        }

        /// <summary>
        /// Collects every non-null descendant in depth-first pre-order; the start device itself is
        /// not included.
        /// </summary>
        private void BuildDeviceList(TopologyDevice device, List<TopologyDevice> deviceList)
        {
            foreach (TopologyDevice child in device.Children)
            {
                if (child != null)
                {
                    deviceList.Add(child);
                    BuildDeviceList(child, deviceList);
                }
            }
        }

        /// <summary>
        /// Always true outside print mode. In print mode a point inside the window is shifted to
        /// page coordinates through the ref parameter. For example, with _printingBegin at 800 the
        /// window is 800 to 1600: Y=1000 becomes 200 and is drawn, Y=1700 is recorded as a
        /// candidate next-page start, and Y=500 is rejected without being recorded.
        /// </summary>
        private bool IsPointInPrintArea(ref Point p)
        {
            if (_printMode == false)
            {
                return true;
            }

            double visibleBelow = _printingBegin;
            double visibleUpper = visibleBelow + PageHeight;
            if (p.Y >= visibleBelow && p.Y <= visibleUpper)
            {
                p.Y -= visibleBelow;
                return true;
            }
            else
            {
                if (p.Y > visibleUpper)
                {
                    // The smallest Y found below the page is recorded, and the next page starts
                    // there. Devices are visited in tree order, so every such point is compared.
                    if (_printingMorePagesLeft == false || p.Y < _printingEnd)
                    {
                        _printingEnd = p.Y;
                    }
                    _printingMorePagesLeft = true;
                }
                return false; // out of print range
            }
        }

        /// <summary>
        /// Returns the Param of the device behind an item, or null when the item is not from the
        /// current build or its device has no Item.
        /// </summary>
        public object FindDeviceByItem(DesignerItem designerItem)
        {
            if (_designerItemToDevice.ContainsKey(designerItem))
            {
                if (_designerItemToDevice[designerItem].Item == null)
                {
                    return null;
                }
                return _designerItemToDevice[designerItem].Item.Param;
            }
            return null;
        }

        /// <summary>
        /// Draws one page starting at lastPrintedY, writes the next page's start back into it and
        /// returns whether more pages follow. For example, with devices at Y 100, 900 and 1200 and
        /// a start of 0, the first call draws 100, sets lastPrintedY to 900 and returns true. The
        /// second call draws 900 and 1200 at 0 and 300 and returns false. Once called, print mode
        /// stays on for later builds.
        /// </summary>
        public bool BuildTopologyForPrinting(TopologyDevice rootDevice, bool isFirst, ref double lastPrintedY)
        {
            _printMode = true;
            _printingMorePagesLeft = false;

            _printingBegin = lastPrintedY;
            BuildTopology(rootDevice, isFirst);

            lastPrintedY = _printingEnd;
            return _printingMorePagesLeft;
        }

        /// <summary>
        /// Rebuilds everything from scratch: the canvas, the item map and the point list are
        /// cleared before drawing.
        /// </summary>
        public void BuildTopology(TopologyDevice rootDevice, bool isFirst)
        {
            _designer.ClearChilderen();
            _designerItemToDevice.Clear();
            _points = new List<Point>();

            if (rootDevice != null)
            {
                TopologyDevice currentDevice = rootDevice;
                // Tooltips are composed for the whole tree first, so each shape created below
                // already sees its final text.
                UpdateToolTips(currentDevice);

                // dann uebergeben wir jeweils ein Geraet was die Basis ist und laden und links rechts jeweils die weiteren per Recursion
                foreach (TopologyDevice device in currentDevice.Children)
                {
                    if (device != null)
                    {
                        BuildDeviceTopology(null, device, null);
                    }
                }

                // sets the jumP references
                foreach (DesignerItem o in _designerItemToDevice.Keys)
                {
                    TopologyDevice device = _designerItemToDevice[o];
                    if (device.NodeType == TopologyDevice.ENodeType.EReference && o.JumpOnSelection == null)
                    {
                        string searchAdress = device.UniqueAddress + "_SMALL";

                        var deviceItem = _designerItemToDevice.Values.FirstOrDefault(d => d.UniqueAddress.Equals(searchAdress));

                        if (deviceItem != null)
                        {
                            o.JumpOnSelection = GetDesignerItemByDevice(deviceItem.Parent);
                        }
                    }

                    if (device.NodeType == TopologyDevice.ENodeType.EReferenceSmall && o.JumpOnSelection == null)
                    {
                        string searchAdress = device.UniqueAddress.Replace("_SMALL", "");

                        var deviceItem = _designerItemToDevice.Values.FirstOrDefault(d => d.UniqueAddress.Equals(searchAdress));

                        if (deviceItem != null)
                        {
                            o.JumpOnSelection = GetDesignerItemByDevice(deviceItem.Children[0]);
                        }
                    }

                }

                // connect redPathways (on device & designeritem level)
                foreach (DesignerItem o in _designerItemToDevice.Keys)
                {
                    TopologyDevice device = _designerItemToDevice[o];
                    if (device.RedConnection != null)
                    {
                        // The device-to-item map is rebuilt here for each device that carries a
                        // red connection.
                        Dictionary<TopologyDevice, DesignerItem> k = InvertDesignerItemToDevice();

                        var redParent = device.RedConnection.Parent;
                        // The link is skipped if the parent of the red link was not drawn, for
                        // example when it lies off the current print page.
                        DesignerItem parent;
                        if (k.TryGetValue(redParent, out parent) == false)
                        {
                            continue;
                        }
                        var current = o;

                        // The red link runs from the parent's PortIndexFromParent connector to
                        // this item's PortIndexToParent connector, with red circles at both ends.
                        Connector sink = _designer.GetConnector(parent, device.RedConnection.PortIndexFromParent);
                        Connector source = _designer.GetConnector(current, device.RedConnection.PortIndexToParent);
                        Connection c = _designer.ConnectItems(sink, source);
                        c.SinkArrowSymbol = ArrowSymbol.ECircleRed;
                        c.SourceArrowSymbol = ArrowSymbol.ECircleRed;
                        c.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    }
                }

            }

            // damit das ganze gemalt wird 
            _designer.InvalidateVisual();

            // find size of inner designer
            Point topLeft = new Point(0, 0);
            // The bounding box of all drawn top-left corners gives the size, plus margins. For
            // example, points (100,50) and (400,650) give Width 300+150=450 and Height
            // 600+200=800. With no points drawn the size is just the margins, 150 by 200.
            Point lowerRight = new Point(0, 0);
            foreach (Point p in _points)
            {
                if (topLeft.X == 0 || p.X < topLeft.X)
                {
                    topLeft.X = p.X;
                }
                if (topLeft.Y == 0 || p.Y < topLeft.Y)
                {
                    topLeft.Y = p.Y;
                }
                if (p.X > lowerRight.X)
                {
                    lowerRight.X = p.X;
                }
                if (p.Y > lowerRight.Y)
                {
                    lowerRight.Y = p.Y;
                }
            }

            Height = (lowerRight.Y - topLeft.Y) + 200;
            Width = (lowerRight.X - topLeft.X) + 150;
        }


        /// <summary>
        /// Searches the map linearly for the item of a device and returns null if that device was
        /// not drawn in the current build.
        /// </summary>
        private DesignerItem GetDesignerItemByDevice(TopologyDevice device)
        {
            foreach (DesignerItem i in _designerItemToDevice.Keys)
            {
                if (_designerItemToDevice[i] == device)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the device lies outside the print window, so callers must handle a
        /// missing item. Only the shifted copy of the position is used for placing the shape and
        /// for the size calculation.
        /// </summary>
        private DesignerItem CreateShape(TopologyDevice device)
        {
            // Punkt x und y damit alles an der richtigen Position platziert wird x immer mit abstand y immer oberhalb des Geraets
            Point topLeft = new Point { X = device.Left, Y = device.Top };

            Point topLeft2 = new Point(topLeft.X, topLeft.Y);

            if (IsPointInPrintArea(ref topLeft2) == false)
            {
                return null;
            }

            _points.Add(topLeft2);

            // Wichtig damit Connections gemacht werden bzw weggelassen werden koenne
            bool hasConnectors = device.IsMainNode == false && device.IsReference == false;

            // erzeugung der einzelnen Elemente usind einfuegen
            var shape = CreateShapeFromResource(device);
            return _designer.CreateShape(device.UniqueAddress, shape, topLeft2, new Size(shape.Width, shape.Height), hasConnectors);
        }

        /// <summary>
        /// Keeps visible only the connectors that the device kind needs and hides all others.
        /// Masters keep 0 and 1, references with children keep 1, line-crossed nodes keep 0 and
        /// main nodes keep 1. Everything else, including a reference without children, keeps the
        /// slots of its own ports through PortMapping. For example, ports mapped to slots 2 and 5
        /// on nine connectors leave 0, 1, 3, 4, 6, 7 and 8 hidden.
        /// </summary>
        protected void HidePortConnectors(DesignerItem shape, TopologyDevice device)
        {
            var connectors = new List<Connector>();
            _designer.GetConnectors2(shape, connectors);
            List<int> visibleCons = new List<int>();

            if (device.IsMaster == true)
            {
                visibleCons.Add(0);
                visibleCons.Add(1);
            }
            else if (device.IsReference == true && device.Children.Count > 0)
            {
                visibleCons.Add(1); // PortB - to parent
            }
            else if (device.IsLineCrossed == true)
            {
                visibleCons.Add(0);
            }
            else if (device.IsMainNode == true)
            {
                // refernce uppder part
                visibleCons.Add(1);
            }
            else
            {
                var connectorList = device.Ports.Select(port => device.FindPortIndex(port.Key))
                    .Select(port => device.PortMapping[port]);
                visibleCons.AddRange(connectorList);
            }

            var hiddenConnectors = new List<int>();
            for (int i = 0; i < connectors.Count; i++)
            {
                if (visibleCons.Any(p => p == i) == false)
                {
                    hiddenConnectors.Add(i);
                }
            }

            foreach (int hidden in hiddenConnectors)
            {
                connectors[hidden].Visibility = System.Windows.Visibility.Hidden;
            }
        }


        /// <summary>
        /// Draws one device and then its subtree. If this device is off the page while its parent
        /// item exists, the whole subtree is skipped. If the parent item is null, as for the root's
        /// children or when the parent was off the page, the device is drawn unconnected and
        /// recursion goes on. Children of an off-page device can therefore still appear on the
        /// page.
        /// </summary>
        protected void BuildDeviceTopology(DesignerItem deviceShape, TopologyDevice device, TopologyDevice prevDevice)
        {
            // Element erstellern
            DesignerItem current = CreateShape(device);

            if (current != null)
            {
                HidePortConnectors(current, device);
                _designerItemToDevice.Add(current, device);
            }

            if (deviceShape != null && current != null)
            {

                // reference -> master linecrossed line wird unterbrochen weil das naechste Geraet nicht angezeigt wird
                bool dontConnect = false;
                // A main node or reference node hanging directly under a master is left
                // unconnected.
                if ((device.IsMainNode == true || device.IsReference == true) && prevDevice != null)
                {
                    if (prevDevice.IsMaster == true)
                    {
                        dontConnect = true;
                    }
                }

                // do not connect reference or main node RefNode tree
                if (dontConnect == false)
                {
                    // hier die Verbindung vom Parent zum Child
                    Connector sink = _designer.GetConnector(deviceShape, device.PortIndexFromParent);

                    Connector source = _designer.GetConnector(current, device.PortIndexToParent);
                    _designer.ConnectItems(sink, source);
                }
            }
            else if (deviceShape != null)
            {
                // im Lineprcessing versuchen wir ein LineCrossed einzufuegen, das liefert uns hier das aktuelle Element mit null
                return;
            }

            // jedes Kind holt nun wieder alle seine Kinder dazu
            foreach (TopologyDevice child in device.Children)
            {
                if (child != null)
                {
                    BuildDeviceTopology(current, child, device);
                }
            }
        }

        /// <summary>
        /// Clears every selection and then selects the first item whose device's Item.Param matches
        /// the argument; with no match, nothing stays selected.
        /// </summary>
        public void SelectItem(object selected)
        {
            foreach (DesignerItem i in _designerItemToDevice.Keys)
            {
                if (i.IsSelected == true)
                {
                    i.IsSelected = false;
                }
            }

            foreach (DesignerItem i in _designerItemToDevice.Keys)
            {
                if (_designerItemToDevice[i].Item != null && _designerItemToDevice[i].Item.Param == selected)
                {
                    i.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes every item whose device wraps the changed object: the device reloads its
        /// diagnosis data and the visual is updated again. Port visibility and MDP slot fills are
        /// not reapplied here.
        /// </summary>
        public void OnTopoNodeChanged(object device)
        {
            foreach (DesignerItem i in _designerItemToDevice.Keys)
            {
                if (_designerItemToDevice[i].Item != null && _designerItemToDevice[i].Item.Param == device)
                {
                    _designerItemToDevice[i].UpdateDiagData(device);
                    UpdateShape(i.Content, _designerItemToDevice[i]);
                }
            }
        }

        /// <summary>
        /// Builds a device-to-item lookup from the current map; ToDictionary throws if two items
        /// ever share one device.
        /// </summary>
        public Dictionary<TopologyDevice, DesignerItem> InvertDesignerItemToDevice()
        {
            return _designerItemToDevice.Keys.ToDictionary(key => _designerItemToDevice[key]);
        }

        /// <summary>
        /// Null-safe lookup of the device behind an item; it returns null for null items and for
        /// items not from the current build.
        /// </summary>
        public TopologyDevice GetTopologyDevice(DesignerItem item)
        {
            if (item == null)
            {
                return null;
            }

            if (_designerItemToDevice.ContainsKey(item))
            {
                return _designerItemToDevice[item];
            }
            return null;
        }
    }
}
