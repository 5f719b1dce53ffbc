using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EcResources;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Base class for all TreeViewItemViewModel classes. It acts as an adapter between a raw data object and a TreeViewItem.
    /// </summary>    
    public abstract class TreeViewItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Icons and brushes are shared by all tree items and read once from ViewModelSettings when
        /// the type is first used.
        /// </summary>
        protected static readonly BitmapImage DefaultImg = ViewModelSettings.ConfigDeviceIcon;
        protected static readonly BitmapImage DiagDeviceInitIcon = ViewModelSettings.DiagDeviceInitIcon;
        protected static readonly BitmapImage DiagDevicePreOpIcon = ViewModelSettings.DiagDevicePreOpIcon;
        protected static readonly BitmapImage DiagDeviceSafeOpIcon = ViewModelSettings.DiagDeviceSafeOpIcon;
        protected static readonly BitmapImage DiagDeviceOpIcon = ViewModelSettings.DiagDeviceOpIcon;
        protected static readonly BitmapImage DiagNotPresent = ViewModelSettings.StatusIconConfig;
        protected static readonly SolidColorBrush DiagDeviceDefaultColor = Brushes.Black;
        protected static readonly SolidColorBrush DiagDeviceOkColor = Brushes.Black;
        protected static readonly SolidColorBrush DiagDeviceWarnColor = Brushes.Red;
        private readonly MenuItemViewModel _contextMenu;

        #region Properties

        //Command bindings
        private RelayCommand _contextMenuOpenedCommand;
        public ICommand ContextMenuOpenedCommand
        {
            get
            {
                return _contextMenuOpenedCommand ?? (_contextMenuOpenedCommand = new RelayCommand(
                                                                                param =>
                                                                                OnContextMenuOpened()));
            }
        }

        /// <summary>
        /// Gets the parent item in the TreeView to which this TreeViewItemViewModel object belongs. If this item is at the root level of the TreeView, this property returns null.
        /// </summary>
        /// <value>The parent.</value>
        public TreeViewItemViewModel Parent { get; set; }

        /// <summary>
        /// Gets the root TreeViewItemViewModel object to which this TreeViewItemViewModel object ultimately belongs.
        /// </summary>
        /// <value>The root.</value>
        public TreeViewItemViewModel Root
        {
            // Walks the Parent chain recursively; a cycle in Parent would recurse without end.
            get { return Parent != null ? Parent.Root : this; }
        }

        public MainDialogViewModel MainDialogVm { get; protected set; }
        private BitmapImage _icon;
        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon path.</value>
        public BitmapImage Icon
        {
            get { return _icon; }
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        private string _text;
        /// <summary>
        /// Gets or sets the text of the view model item, usually displayed in the GUI.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Gets the context menu.
        /// </summary>
        /// <value>The context menu.</value>
        public MenuItemViewModel ContextMenu
        {
            get { return _contextMenu; }
        }

        private bool _isExpanded;
        /// <summary>
        /// Gets or sets a value indicating whether this tree node is expended.
        /// </summary>
        /// <value>
        /// 	<c>true</c> is this is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            get{ return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                    return;

                // Expand all the way up to the root.
                if (value && Parent != null)
                    Parent.IsExpanded = true;

                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        private Brush _textColor;
        /// <summary>
        /// Gets and sets the text color of the node.
        /// </summary>
        /// <value>
        /// Default is Brushes.Black.
        /// </value>
        public Brush TextColor
        {
            get { return _textColor; }
            set
            {
                if (value != _textColor)
                {
                    _textColor = value;
                    OnPropertyChanged("TextColor");
                }
            }
        }

        private string _toolTip;
        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                if (value != _toolTip)
                {
                    _toolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }
        }

        #endregion

        protected TreeViewItemViewModel(TreeViewItemViewModel parent)
        {
            Parent = parent;
            _textColor = Brushes.Black;

            _contextMenu = new MenuItemViewModel();

            // Items inherit MainDialogVm from their root. Root itself is a subclass, which has to
            // set MainDialogVm; until it does, its children get null here.
            MainDialogVm = Root.MainDialogVm;
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // References are dropped on dispose so that a disposed item does not keep the dialog
            // or its parent alive.
            MainDialogVm = null;
            Parent = null;
        }

        #region Methods

        /// <summary>
        /// Is called on context menu expands
        /// </summary>
        private void OnContextMenuOpened()
        {
            // Only the menu itself and its direct children get OpenCommand; deeper submenus are
            // not refreshed here.
            if (ContextMenu == null)
                return;

            //
            // Update the items of the submenu
            //
            if (ContextMenu.OpenCommand != null) ContextMenu.OpenCommand.Execute(ContextMenu);
            foreach (var child in ContextMenu.MenuItems)
            {
                if(child.OpenCommand != null) child.OpenCommand.Execute(child);
            }
        }

        /// <summary>
        /// Does nothing while no MainDialogVm is known. Subclasses call this once they are set up,
        /// so the tab titles and texts start in the current mode and language.
        /// </summary>
        protected virtual void Init()
        {
            if (MainDialogVm == null) 
                return;

            //
            // Update the tab state/title.
            //
            OnOperationModeSwitch(MainDialogVm.CurrOpMode);

            //Text translation
            OnLanguageSwitch();
        }

        public virtual void OnOperationModeSwitch(OperationMode mode)
        {
        }

        /// <summary>
        /// Updates all text parameters to current language.
        /// </summary>
        public virtual void OnLanguageSwitch()
        {
            LanguageSwitch(_contextMenu);
        }

        /// <summary>
        /// Wenn die Sprache umgetsellt wird, wird diese Funktion aufgerufen. Hier werden alle Texte umgesetzt.
        /// </summary>
        /// <param name="menuItemViewModel">Das Menu dessen Texte angepasst werden sollen.</param>
        protected void LanguageSwitch(MenuItemViewModel menuItemViewModel)
        {
            //
            // Update the context men)
            // 
            menuItemViewModel.OnLanguageSwitch();
            foreach (var child in menuItemViewModel.MenuItems)
            {
                if (child != null) LanguageSwitch(child);
            }
        }



        /// <summary>
        /// Null means the item has no short info; subclasses override it to supply one.
        /// </summary>
        public virtual string[][] GetShortInfo()
        {
            return null;
        }

        public virtual void UpdateSlaveState()
        {
        }

        /// <summary>
        /// Get the name for automatic item naming.
        /// </summary>
        public virtual string GetTreeItemName()
        {
            return null;
        }

        #endregion
    }
}
