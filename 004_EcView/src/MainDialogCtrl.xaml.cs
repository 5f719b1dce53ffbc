using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EcViewControls;
using EcViewModel;
using EcViewModel.TreeVM;

namespace EcView
{
    /// <summary>
    /// The main screen; MainDialog hosts it with MainDialogViewModel as data context. Besides the
    /// bindings it keeps the tree selection and the view model's selection in step, expands and
    /// collapses whole branches on request, hands the topology's context menu to the topology view
    /// models and draws the topology when the view model prints. Ctrl+click adds a node to the
    /// selection or takes it out (SelectedTreeNodes); the focused node is SelectedTreeNode.
    /// </summary>
    public partial class MainDialogCtrl : UserControl
    {
        private MainDialogViewModel _viewModel;

        public MainDialogCtrl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Applies a layout of the panes written by SaveDockManagerLayout; "" keeps the default.
        /// </summary>
        public void LoadDockManagerLayout(string layout)
        {
            _dockManager.LoadLayout(layout);
        }

        public string SaveDockManagerLayout()
        {
            return _dockManager.SaveLayout();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.RequestPrintTopology -= OnRequestPrintTopology;
            }
            _viewModel = DataContext as MainDialogViewModel;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                _viewModel.RequestPrintTopology += OnRequestPrintTopology;
            }
        }

        private void OnRequestPrintTopology(object sender, MainDialogViewModel.PrintTopologyEventArgs e)
        {
            EcTopologyCtrl.Print(e.Elements, e.Tree, e.StringTable);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedTreeNode":
                    // The containers of a just expanded branch exist only after the next layout.
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(SelectTreeNodeOfViewModel));
                    break;
                case "ExpandNode":
                    SetExpanded(_viewModel.ExpandNode as TreeViewSubItemViewModel, true);
                    break;
                case "CollapseNode":
                    SetExpanded(_viewModel.CollapseNode as TreeViewSubItemViewModel, false);
                    break;
            }
        }

        private static void SetExpanded(TreeViewSubItemViewModel node, bool expanded)
        {
            if (node == null)
                return;
            node.IsExpanded = expanded;
            foreach (TreeViewSubItemViewModel child in node.Children)
            {
                SetExpanded(child, expanded);
            }
        }

        private void OnTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var node = e.NewValue as TreeViewItemViewModel;
            if (_viewModel == null || node == null || node == _viewModel.SelectedTreeNode)
                return;
            _viewModel.SelectedTreeNodes = new object[] { node };
            _viewModel.SelectedTreeNode = node;
        }

        private void OnTreeNodePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var node = ((FrameworkElement)sender).DataContext as TreeViewItemViewModel;
            if (_viewModel == null || node == null)
                return;
            var nodes = new List<object>(_viewModel.SelectedTreeNodes ?? new object[0]);
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                // A plain click selects the node alone, also the focused one of several.
                if (nodes.Count > 1 && node == _viewModel.SelectedTreeNode)
                    _viewModel.SelectedTreeNodes = new object[] { node };
                return;
            }
            e.Handled = true;
            bool added = !nodes.Remove(node);
            if (added)
                nodes.Add(node);
            else if (nodes.Count == 0)
                return; // the last selected node stays selected
            _viewModel.SelectedTreeNodes = nodes.ToArray();
            if (added || node == _viewModel.SelectedTreeNode)
                _viewModel.SelectedTreeNode = (TreeViewItemViewModel)nodes[nodes.Count - 1];
        }

        private void SelectTreeNodeOfViewModel()
        {
            if (_viewModel == null || _viewModel.SelectedTreeNode == null || _treeView.SelectedItem == _viewModel.SelectedTreeNode)
                return;
            TreeViewItem container = FindContainer(_treeView, _viewModel.SelectedTreeNode);
            if (container == null)
                return;
            container.IsSelected = true;
            container.BringIntoView();
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            var container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
                return container;
            foreach (object child in parent.Items)
            {
                var childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (childContainer == null)
                    continue;
                container = FindContainer(childContainer, item);
                if (container != null)
                    return container;
            }
            return null;
        }

        /// <summary>
        /// The TreeViewItem a mouse or menu event started in; the events also pass the items above it.
        /// </summary>
        private static TreeViewItem GetSourceItem(object originalSource)
        {
            var element = originalSource as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as TreeViewItem;
        }

        private void OnTreeItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click selects the node, so the context menu acts on it; a node of several
            // selected ones keeps them all selected.
            TreeViewItem item = GetSourceItem(e.OriginalSource);
            if (item != sender)
                return;
            if (_viewModel != null && _viewModel.SelectedTreeNodes != null && System.Array.IndexOf(_viewModel.SelectedTreeNodes, item.DataContext) >= 0)
                _viewModel.SelectedTreeNode = (TreeViewItemViewModel)item.DataContext;
            item.IsSelected = true;
            item.Focus();
        }

        private void OnTreeItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TreeViewItem item = GetSourceItem(e.OriginalSource);
            if (item != sender)
                return;
            var node = item.DataContext as TreeViewItemViewModel;
            if (node != null)
                node.ContextMenuOpenedCommand.Execute(null);
        }

        private void OnTopologyContextMenuClick(object sender, EcTopologyCtrl.ContextMenuClickEventArgs e)
        {
            var topologyItem = e.Item as TopologyViewModel;
            if (topologyItem == null)
                return;
            topologyItem.OnContextMenuClick(e.Type == EcTopologyCtrl.ContextMenuClickType.EAppend
                ? TopologyViewModel.ContextMenuType.EAppendSlave
                : TopologyViewModel.ContextMenuType.EDeleteSlave);
        }
    }
}
