/*
 * A WPF control that draws a device tree as a diagram on a designer canvas and lets the user pan,
 * zoom, select and, when allowed, rearrange it. When Items changes or the control becomes visible,
 * the tree is rebuilt through the topology creator, and any saved layout string is then applied on
 * top. Selection, double-click and context-menu actions on the canvas are mapped back to the
 * caller's device objects and raised as events or through SelectedItem. Leaving edit mode writes
 * the canvas layout back into TopologyLayout as Base64. A static Print path reuses the same
 * creator to lay the tree out across page-sized elements.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using EcViewControls.TopologyCtrl;

namespace EcViewControls
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class EcTopologyCtrl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event NotifyMouseDoubleClickOnItemEventHandler MouseDoubleClickOnItem;
        public event OnContextMenuClickHandler ContextMenuClick;

        /// <summary>
        /// Bound in the constructor to Reset and CanReset, so it discards a customised layout and
        /// rebuilds the default arrangement.
        /// </summary>
        public static RoutedCommand ResetCommand = new RoutedCommand();

        private void NotifyPropertyChanged(String info)
        {
            // Raises PropertyChanged only when a listener is attached; used for values that are
            // not dependency properties or that bindings must re-read.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Assigning a new sequence triggers a rebuild in OnPropertyChanged. The rebuild is skipped
        /// when the same reference is assigned again.
        /// </summary>
        private static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register("Items", typeof(IEnumerable<object>), typeof(EcTopologyCtrl));
        public IEnumerable<object> Items {
            get { return (IEnumerable<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Set from canvas selection, and when set by a binding it is pushed into the canvas
        /// through the topology creator. Null means no device is selected.
        /// </summary>
        private static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(EcTopologyCtrl));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Any new value is handed to the topology creator's node-changed handling in
        /// OnPropertyChanged.
        /// </summary>
        private static readonly DependencyProperty NodeChangedProperty =
            DependencyProperty.Register("NodeChanged", typeof(object), typeof(EcTopologyCtrl));
        public object NodeChanged
        {
            get { return GetValue(NodeChangedProperty); }
            set { SetValue(NodeChangedProperty, value); }
        }

        /// <summary>
        /// Entries are read by LoadString as "id;text" pairs.
        /// </summary>
        private static readonly DependencyProperty StringTableProperty =
            DependencyProperty.Register("StringTable", typeof(IEnumerable<string>), typeof(EcTopologyCtrl));
        public IEnumerable<string> StringTable
        {
            get { return (IEnumerable<string>)GetValue(StringTableProperty); }
            set { SetValue(StringTableProperty, value); }
        }

        /// <summary>
        /// Viewport centre in diagram coordinates, taken just before a zoom so the scroll handler
        /// can keep that point centred afterwards.
        /// </summary>
        private Point? _lastCenterPositionOnTarget;
        private Point? _lastMousePositionOnTarget;
        /// <summary>
        /// Non-null only while a left-button pan is in progress outside edit mode; holds the
        /// previous pointer position in scroll-viewer coordinates.
        /// </summary>
        private Point? _lastDragPoint;
        private readonly TopologyCtrl.TopologyCreator _topologyCreator;
        /// <summary>
        /// Items reference used for the last build, so repeated notifications for the same sequence
        /// do not rebuild the diagram.
        /// </summary>
        private IEnumerable<object> _currentRootDevice;
        /// <summary>
        /// Each entry must be digits followed by "%", because CbZoomSelectionChanged parses it by
        /// stripping the percent sign.
        /// </summary>
        private readonly List<string> _zoomItems = new List<string> { "20%", "50%", "70%", "100%", "150%", "200%", "400%" };
        private string _topologyLayout;

        public EcTopologyCtrl()
        {
            InitializeComponent();
            _grid.DataContext = this;
            _scrollViewer.DataContext = this;
            _designer.DataContext = this;
            _cbZoom.DataContext = this;

            CommandBindings.Add(new CommandBinding(ResetCommand, Reset, CanReset));

            _designer.SelectionService.CurrentSelection.CollectionChanged += CurrentSelectionOnCollectionChanged;
            _designer.MouseDoubleClick += DesignerOnMouseDoubleClick;
            _designer.ContextMenuCanClick += DesignerOnContextMenuCanClick;
            _designer.ContextMenuClick += DesignerOnContextMenuClick;

            PreviewMouseWheel += TopologyCtrlPreviewMouseWheel;
            _scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            _scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
            _scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
            _scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            _scrollViewer.MouseMove += OnMouseMove;

            _cbZoom.ItemsSource = _zoomItems;
            // Index 3 is "100%", so the diagram starts unscaled.
            _cbZoom.SelectedIndex = 3;


            _topologyCreator = new TopologyCreator(this, this, _designer);
        }

        private void CanReset(object sender, CanExecuteRoutedEventArgs e)
        {
            // When the control is not editable, CanExecute keeps its default of false and Reset
            // stays disabled.
            if(!IsEditable)
                return;
            e.CanExecute = EditMode && _designer.Customized;
        }

        private void Reset(object sender, ExecutedRoutedEventArgs e)
        {
            // After this, setting TopologyLayout to an empty string causes BuildTopologyLayout to
            // set Customized back to false. The forced BuildTopology then redraws the default
            // layout even though Items is unchanged.
            _designer.Customized = !_designer.Customized;
            TopologyLayout = "";
            BuildTopology(true);
        }

        #region OnContextMenuClick

        /// <summary>
        /// Translates a canvas context-menu click into this control's own event types. Only Append
        /// and Delete are forwarded, and only for items that map back to a caller device, so
        /// EUnknown is never raised here.
        /// </summary>
        private void OnContextMenuClick(object sender, DesignerCanvas.ContextMenuClickEventArgs e)
        {
            if (ContextMenuClick == null)
                return;

            ContextMenuClickType type;
            if (e.Type == DesignerCanvas.ContextMenuClickType.EAppend)
                type = ContextMenuClickType.EAppend;
            else if(e.Type == DesignerCanvas.ContextMenuClickType.EDelete)
                type = ContextMenuClickType.EDelete;
            else
                return;

            var device = this._topologyCreator.FindDeviceByItem(e.Item as DesignerItem);
            if (device == null)
                return;

            ContextMenuClick(sender, new ContextMenuClickEventArgs() { Type = type, Item = device });
        }

        #endregion

        #region PropertyChanged

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Layout is applied after the build so that a saved arrangement overrides the freshly
            // generated positions.
            if (e.Property == ItemsProperty)
            {
                BuildTopology();
                BuildTopologyLayout(); // build it again - order is unknown
            }
            if (e.Property == SelectedItemProperty)
            {
                _topologyCreator.SelectItem(SelectedItem);
            }
            // Rebuilding on becoming visible uses the same reference check, so it does real work
            // only if Items changed while the control was hidden.
            if (e.Property == VisibilityProperty && Visibility == Visibility.Visible)
            {
                BuildTopology();
                BuildTopologyLayout(); // build it again - order is unknown
            }
            if (e.Property == NodeChangedProperty)
            {
                _topologyCreator.OnTopoNodeChanged(NodeChanged);
            }
            if (e.Property == TopologyLayoutProperty)
            {
                // The field is kept in step with the property so it can be rewritten from the
                // canvas in SaveTopologyLayout.
                _topologyLayout = TopologyLayout;
                BuildTopologyLayout();
            }
            if (e.Property == TopologyIsEditableProperty)
            {
                BuildTopologyLayout();
                NotifyPropertyChanged("CanEditMode");
                NotifyPropertyChanged("CanReset");
            }

        }

        #endregion

        #region EventHandler
        /// <summary>
        /// Allows the canvas context menu only when the control is editable and not in edit mode,
        /// and only for items backed by a topology device. In edit mode CanExecute is left
        /// unchanged here.
        /// </summary>
        private void DesignerOnContextMenuCanClick(object sender, DesignerCanvas.ContextMenuCanClickEventArgs e)
        {
            if (!IsEditable)
                return;

            if (!EditMode)
            {
                var topologyDevice = _topologyCreator.GetTopologyDevice(e.Item as DesignerItem);
                if (topologyDevice == null)
                    return;
                e.CanExecute = true;
            }

        }
        /// <summary>
        /// Outside edit mode the click goes to consumers. In edit mode only Delete is handled
        /// locally, and only reference devices may be removed from the canvas.
        /// </summary>
        private void DesignerOnContextMenuClick(object sender, DesignerCanvas.ContextMenuClickEventArgs e)

        {
            if (!EditMode)
            {
                OnContextMenuClick(sender, e);
                return;
            }

            if (e.Type == DesignerCanvas.ContextMenuClickType.EDelete)
            {
                var topologyDevice = _topologyCreator.GetTopologyDevice(e.Item as DesignerItem);
                if (topologyDevice == null)
                    return;
                if(!topologyDevice.IsReference)
                    return;

                _designer.DeleteCurrentSelection();
            }

        }

        private void DesignerOnMouseDoubleClick(object sender, DesignerCanvas.MouseDoubleClickEventArgs e)
        {
            if (MouseDoubleClickOnItem == null)
                return;

            var item = e.Item as DesignerItem;
            if (item == null)
                return;

            var device = _topologyCreator.FindDeviceByItem(item);
            if(device == null)
                return;
            MouseDoubleClickOnItem(this, new MouseDoubleClickOnItemEventArgs(){Item = device});
        }

        /// <summary>
        /// Maps the first selected canvas item to its device, or null when nothing maps. Assigning
        /// SelectedItem also runs the SelectedItemProperty branch of OnPropertyChanged if the value
        /// changed.
        /// </summary>
        private void CurrentSelectionOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            object device = null;
            if (_designer.SelectionService.CurrentSelection.Count > 0)
            {
                var item = _designer.SelectionService.CurrentSelection[0] as DesignerItem;
                if (item != null)
                {
                    var d = _topologyCreator.FindDeviceByItem(item);
                    if (d != null)
                        device = d;
                }
            }

            SelectedItem = device;
            NotifyPropertyChanged("SelectedItem");
        }
        #endregion

        #region mouse-events
        /// <summary>
        /// Pans by the pointer movement since the last event: dragging 10 px right lowers
        /// HorizontalOffset by 10, so the content follows the pointer. Edit mode is excluded so
        /// canvas drags move items instead.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_designer.EditMode)
                return;
            if (_lastDragPoint.HasValue)
            {
                var posNow = e.GetPosition(_scrollViewer);

                var dX = posNow.X - _lastDragPoint.Value.X;
                var dY = posNow.Y - _lastDragPoint.Value.Y;

                _lastDragPoint = posNow;

                _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - dX);
                _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - dY);
            }

        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In edit mode, any press on the scroll viewer marks the layout as customised, so it
            // will be serialized when edit mode is left.
            if (_designer.EditMode)
            {
                if (!_designer.Customized)
                    _designer.Customized = true;
                return;
            }
            var d = e.GetPosition(_scrollViewer);

            // Positions outside the viewport area fall on the scrollbars. Starting a pan there
            // would fight the scrollbar's own drag.
            if (d.X > _scrollViewer.ViewportWidth || d.Y >= _scrollViewer.ViewportHeight)
            {
                return; // click is on scrollbar
            }

            _scrollViewer.Cursor = Cursors.SizeAll;
            _lastDragPoint = e.GetPosition(_scrollViewer);
            // Capturing keeps MouseMove and button-up events coming even when the pointer leaves
            // the viewer during a pan.
            Mouse.Capture(_scrollViewer);
        }

        /// <summary>
        /// Wired to both the preview and bubbling button-up events so the pan ends even if a child
        /// handles the bubbling event.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_designer.EditMode)
            {
                _scrollViewer.Cursor = Cursors.Arrow;
                _scrollViewer.ReleaseMouseCapture();
                _lastDragPoint = null;
            }
        }

        /// <summary>
        /// Runs when the scroll extent changes, such as after a zoom. It shifts the offsets so the
        /// remembered point, either the pointer or the viewport centre, stays under the same spot
        /// on screen.
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0.0 || e.ExtentWidthChange != 0.0)
            {
                Point? localLastCenterPositionOnTarget = null;
                Point? localNextPositionOnTarget = null;

                if (!_lastMousePositionOnTarget.HasValue)
                {
                    if (_lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point(_scrollViewer.ViewportWidth / 2, _scrollViewer.ViewportHeight / 2);
                        Point centerOfTargetNow = _scrollViewer.TranslatePoint(centerOfViewport, _designerGrid);

                        localLastCenterPositionOnTarget = _lastCenterPositionOnTarget;
                        localNextPositionOnTarget = centerOfTargetNow;
                    }
                }
                else
                {
                    localLastCenterPositionOnTarget = _lastMousePositionOnTarget;
                    localNextPositionOnTarget = Mouse.GetPosition(_designerGrid);

                    _lastMousePositionOnTarget = null;
                }

                if (localLastCenterPositionOnTarget.HasValue)
                {
                    double dXInTargetPixels = localNextPositionOnTarget.Value.X - localLastCenterPositionOnTarget.Value.X;
                    double dYInTargetPixels = localNextPositionOnTarget.Value.Y - localLastCenterPositionOnTarget.Value.Y;

                    // Converts diagram pixels to scroll pixels. With a 1000 px grid and a 2000 px
                    // extent at 200 %, a 30 px drift in the diagram becomes a 60 px offset change.
                    double multiplicatorX = e.ExtentWidth / _designerGrid.Width;
                    double multiplicatorY = e.ExtentHeight / _designerGrid.Height;

                    var newOffsetX = _scrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    var newOffsetY = _scrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // The grid's Width or Height is NaN until BuildTopology assigns them, which
                    // makes the multiplier and both offsets NaN, so no scroll is applied.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    _scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    _scrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        /// <summary>
        /// Ctrl+wheel steps one zoom entry per event, clamped to the list. At index 6 ("400%"),
        /// wheeling up keeps 6. Marking the event handled stops the viewer from also scrolling.
        /// </summary>
        private void TopologyCtrlPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                var i = _cbZoom.SelectedIndex + (e.Delta >= 0 ? 1 : -1);
                if (i < 0) i = 0;
                if (i >= _zoomItems.Count) i = _zoomItems.Count - 1;
                _cbZoom.SelectedIndex = i;

                e.Handled = true;
            }
        }
        #endregion mouse-events

        /// <summary>
        /// Rebuilds the diagram from Items unless Items is the reference used last time. Passing
        /// true forces a rebuild, as Reset and a viewer resize do.
        /// </summary>
        protected void BuildTopology(bool scrollViewerChanged = false)
        {
            if (_currentRootDevice == Items && !scrollViewerChanged)
                return;
            _currentRootDevice = Items;

            Mouse.OverrideCursor = Cursors.Wait;

            // The canvas stays hidden while it is repopulated and the wait cursor is shown until
            // the build ends.
            _designer.Visibility = Visibility.Hidden;
            var rootDevice = TopologyCtrl.TopologyDevice.Create(Items);
            _topologyCreator.BuildTopology(rootDevice, true);
            _designer.Visibility = Visibility.Visible;

            // Sizing the grid to the creator's computed extent gives the scroll viewer its
            // scrollable area and sets the Width/Height used by the zoom correction.
            _designerGrid.Height = _topologyCreator.Height;
            _designerGrid.Width = _topologyCreator.Width;


            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// An empty layout means the generated arrangement stands and is not customised. Otherwise
        /// the Base64 string is decoded and the canvas positions are restored from it.
        /// </summary>
        private void BuildTopologyLayout()
        {
            if (string.IsNullOrEmpty(TopologyLayout))
            {
                _designer.Customized = false;
                return;
            }

            _designer.Customized = true;
            _designer.DeserializeFromStream(new MemoryStream(Convert.FromBase64String(TopologyLayout)));
        }

        /// <summary>
        /// Parses the chosen entry, so "150%" gives 150 / 100.0 = 1.5 for both axes. It then stores
        /// the current viewport centre in diagram coordinates, which the scroll handler uses to
        /// re-centre once the extent changes.
        /// </summary>
        private void CbZoomSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = _cbZoom.SelectedItem as string;
            if (item == null)
                return;

            var zoom = int.Parse(item.Replace("%", "")) / 100.0;
            scaleTransform.ScaleX = zoom;
            scaleTransform.ScaleY = zoom;
            var centerOfViewport = new Point(_scrollViewer.ViewportWidth / 2, _scrollViewer.ViewportHeight / 2);
            _lastCenterPositionOnTarget = _scrollViewer.TranslatePoint(centerOfViewport, _designerGrid);
        }
        /// <summary>
        /// A resize forces a full rebuild and then reapplies the saved layout on top of it.
        /// </summary>
        private void ScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            BuildTopology(true);
            BuildTopologyLayout();
         
        }


        #region StringResource

        /// <summary>
        /// Finds the first StringTable entry beginning with "id;" and removes that prefix, so id 12
        /// with entry "12;Name" gives "Name". The semicolon keeps id 1 from matching "12;". With no
        /// table or no match, the id itself is returned as text.
        /// </summary>
        internal String LoadString(int langId)
        {
            if (StringTable != null)
            {
                var key = langId + ";";
                foreach (var item in StringTable.Where(entry => entry.StartsWith(key)))
                    return item.Replace(key, "");
            }
            return langId + "";
        }
        #endregion

        #region Topology Layout
        /// <summary>
        /// Captures the canvas as a Base64 layout when customised, or an empty string otherwise.
        /// Assigning TopologyLayout also runs BuildTopologyLayout through OnPropertyChanged when
        /// the value changes.
        /// </summary>
        private void SaveTopologyLayout()
        {
            _topologyLayout = "";
            if (_designer.Customized)
            {
                var memoryStream = new MemoryStream();
                _designer.SerializeToStream(memoryStream);
                _topologyLayout = Convert.ToBase64String(memoryStream.ToArray());
            }

            TopologyLayout = _topologyLayout;
            NotifyPropertyChanged("TopologyLayout");
        }

        #endregion

        #region EditMode

        /// <summary>
        /// Controls whether reset, edit mode and the context menu are offered. A change reapplies
        /// the layout and refreshes CanEditMode for bindings.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool) GetValue(TopologyIsEditableProperty); }
            set { SetValue(TopologyIsEditableProperty, value); }
        }
        private static readonly DependencyProperty TopologyLayoutProperty =
            DependencyProperty.Register("TopologyLayout", typeof(string), typeof(EcTopologyCtrl));

        public string TopologyLayout
        {
            get { return (string)GetValue(TopologyLayoutProperty); }
            set { SetValue(TopologyLayoutProperty, value); }
        }
        /// <summary>
        /// Registered under the name "IsEditable", which is the name bindings use rather than the
        /// field name.
        /// </summary>
        private static readonly DependencyProperty TopologyIsEditableProperty =
    DependencyProperty.Register("IsEditable", typeof(bool), typeof(EcTopologyCtrl));

        public bool CanEditMode
        {
            get { return IsEditable; }
        }
        /// <summary>
        /// Delegates to the canvas. Switching off edit mode persists the current arrangement
        /// through SaveTopologyLayout. Either switch updates the border, which is 1 px wide only
        /// while editing.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return _designer.EditMode;
            }
            set
            {
                if (_designer.EditMode == value)
                    return;
                _designer.EditMode = value;
                if (!_designer.EditMode)
                    SaveTopologyLayout();

                OnCustomizedChanged();
            }
        }

        private void OnCustomizedChanged()
        {
            _border.BorderThickness = new Thickness(_designer.EditMode ? 1: 0);
        }

        #endregion EditMode

        #region Print
        /// <summary>
        /// Creates a throwaway control only so LoadString can read the supplied StringTable. Each
        /// top-level child of the tree is wrapped in its own "ROOT" device and printed as a
        /// separate diagram, which may span several pages.
        /// </summary>
        public static void Print(List<UIElement> elements, IEnumerable<object> tree, IEnumerable<string> stringTable)
        {
            var b = new EcTopologyCtrl{ StringTable = stringTable};
            var rootNodes = TopologyCtrl.TopologyDevice.Create(tree);
            foreach (var rootNode in rootNodes.Children)
            {
                TopologyCtrl.TopologyDevice virtualRootDevice = new TopologyCtrl.TopologyDevice() { Name = "ROOT" };
                virtualRootDevice.Children.Add(rootNode);

                b.PrintDiagram(elements, virtualRootDevice, "");
            }
        }
        /// <summary>
        /// Builds one page per loop pass: a 3×3 grid with 100 px side columns and 75 px top and
        /// bottom rows, and the heading and canvas in the centre cell. yPos is passed by reference
        /// so each pass continues the diagram where the previous page stopped, and the loop ends
        /// when the creator reports no further page.
        /// </summary>
        private void PrintDiagram(List<UIElement> elementsToWrite, TopologyCtrl.TopologyDevice rootDevice, string topologyLayout)
        {
            var yPos = 0.0;
            var diagramPage = 1;
            while (true)
            {
                var grid = new System.Windows.Controls.Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(100)});
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(75) });
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(75) });

                var headingElement = new Grid();
                grid.Children.Add(headingElement);
                Grid.SetColumn(headingElement, 1);
                Grid.SetRow(headingElement, 1);

                //resources analog zur app
                headingElement.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/EcViewControls;component/TopologyCtrl/Resources/DesignerItem.xaml", UriKind.RelativeOrAbsolute) });
                headingElement.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/EcViewControls;component/TopologyCtrl/Resources/Connection.xaml", UriKind.RelativeOrAbsolute) });
                headingElement.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/EcViewControls;component/TopologyCtrl/Resources/ShapeItem.xaml", UriKind.RelativeOrAbsolute) });

                headingElement.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
                headingElement.ColumnDefinitions.Add(new ColumnDefinition());
                headingElement.RowDefinitions.Add(new RowDefinition());
                headingElement.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10) });
                headingElement.RowDefinitions.Add(new RowDefinition());
                headingElement.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10) });

                // Page 1 uses a plain heading string. Later pages format the page number into a
                // second string.
                var textBlockHeader = new TextBlock()
                {
                    Text = (diagramPage == 1)? LoadString(5705):string.Format(LoadString(5706), diagramPage), 
                    FontSize = 12, 
                    FontWeight = FontWeights.Bold
                };
                headingElement.Children.Add(textBlockHeader);
                Grid.SetColumnSpan(textBlockHeader, 2);
                Grid.SetRow(textBlockHeader, 0);
                                
                var designer = new TopologyCtrl.DesignerCanvas();
                var grdDesignerContainer = new System.Windows.Controls.Border() { BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(1), Child = designer };
                
                headingElement.Children.Add(grdDesignerContainer);
                Grid.SetRow(grdDesignerContainer, 2);
                Grid.SetColumn(grdDesignerContainer, 1);

                var topologyCreator = new TopologyCreator(this, headingElement, designer);  
                var hasNextPage = topologyCreator.BuildTopologyForPrinting(rootDevice, diagramPage == 1, ref yPos);

                // The canvas is fixed at 630 px wide so every printed page has the same diagram
                // width.
                designer.Width = 630;
                designer.InvalidateVisual();

                var b = new UserControl {Content = grid};
                // Layout is forced here because these elements are never shown on screen, and they
                // must be measured and arranged before the caller renders them.
                b.UpdateLayout();
                b.InvalidateVisual();
                elementsToWrite.Add(b);

                if (!hasNextPage)
                    break;

                diagramPage++;
            }
        }
        #endregion

        #region Event types

        public class MouseDoubleClickOnItemEventArgs : EventArgs
        {
            public object Item { get; set; }
        }

        public class ContextMenuClickEventArgs : EventArgs
        {
            public ContextMenuClickType Type { get; set; }
            public object Item { get; set; }
        }

        /// <summary>
        /// Mirrors the canvas click types for consumers. OnContextMenuClick maps only Append and
        /// Delete.
        /// </summary>
        public enum ContextMenuClickType
        {
            EUnknown = 0,
            EAppend = 1,
            EDelete = 2,
        }

        public delegate void NotifyMouseDoubleClickOnItemEventHandler(object sender, MouseDoubleClickOnItemEventArgs e);
        public delegate void OnContextMenuClickHandler(object sender, ContextMenuClickEventArgs e);

        #endregion
    }
}
