using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using EcViewModel.TreeVM;
using System.Drawing;
using EcResources.Language;
using EcViewResources;

namespace EcViewModel {
    /// <summary>
    /// ViewModel für Menüeinträge
    /// <para>
    ///  Responsibility
    ///  <list type="bullet">
    ///   <item><term>Provides view model for menu entries (MenuItemViewModel) and support for sub menus.</term></item>
    ///  </list>
    /// </para>
    /// </summary>
    public class MenuItemViewModel : ViewModelBase
    {
        #region members

        private ICommand _command;
        private ICommand _openCommand;          // Command for open a menu

        private BitmapImage _icon;

        private string _menuText;
        private string _toolTip;
        private string _inputGestureText;

        private IList<MenuItemViewModel> _menuItems;

        private int _languageId;

        private bool _isChecked;

        #endregion // members

        #region   accessor methods

        /// <summary>
        /// Command for menu 
        /// </summary>
        public ICommand Command {
            get {
                return _command;
            }
            set {
                if (_command != value) {
                    _command = value;
                    OnPropertyChanged("Command");
                }
            }
        }

        /// <summary>
        /// Command for open the menu
        /// </summary>
        /// <remarks>
        /// <para>
        /// It is used if we open the context menu on topology view. This property is <c>null</c> unless set explicitly by a client.
        /// </para>
        /// </remarks>
        public ICommand OpenCommand {
            get {
                return _openCommand;
            }
            set {
                if (_openCommand != value) {
                    _openCommand = value;
                    OnPropertyChanged("OpenCommand");
                }
            }
        }

        /// <summary>
        /// Disposes the whole submenu tree depth-first, then empties the list so that no disposed
        /// child stays reachable.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (MenuItemViewModel vm in MenuItems) {
                vm.Dispose();
            }
            MenuItems.Clear();
        }

        /// <summary>
        /// View model for menu separator
        /// </summary>
        public static MenuItemViewModel Separator {
            // Every read creates a new instance, so one separator object is never shared between
            // two menus.
            get {
                return new MenuItemViewModel
                       {
                           IsSeparator = true
                       };
            }
        }

        /// <summary>
        /// Optional parameter
        /// </summary>
        public object Param { get; set; }

        /// <summary>
        /// Get enabled state
        /// </summary>
        public bool IsEnabled {
            get {
                // An item without a command is always enabled, for example a parent that only
                // opens a submenu.
                if (_command == null) {
                    return true;
                }
                // The command is asked with a null parameter. Param is not passed here.
                return _command.CanExecute(null);
            }
        }

        /// <summary>
        /// Set menu icon from resources
        /// </summary>
        public string MenuIconFromRessources {
            set {
                // Resolves the icon by name from the icon manager on every assignment. There is no
                // getter.
                Icon = EcIconManager.Instance[value];
            }
        }

        /// <summary>
        /// Get or set menu icon
        /// </summary>
        public BitmapImage Icon {
            get {
                return _icon;
            }
            set {
                if (_icon != value) {
                    _icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        /// <summary>
        /// Check if icon should displayed.
        /// </summary>
        public bool ShowIcon {
            get {
                // Derived from Icon, but Icon raises no notification for ShowIcon, so bindings to
                // it refresh only through a broader notification.
                return _icon != null;
            }
        }

        /// <summary>
        /// Get or set text of the menu item
        /// </summary>
        public string Text {
            get {
                // Null, empty or whitespace-only text falls back to FallbackText, for example an
                // item whose language id has no translation.
                if (!string.IsNullOrWhiteSpace(_menuText)) {
                    return _menuText;
                }
                else {
                    return FallbackText;
                }
            }
            set {
                if (_menuText != value) {
                    _menuText = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Get or set alternative text for the menu item
        /// </summary>
        public string FallbackText { get; set; }

        /// <summary>
        /// Get or set tool tip of the menu item
        /// </summary>
        public string ToolTip {
            get {
                return _toolTip;
            }
            set {
                if (_toolTip != value) {
                    _toolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }
        }

        /// <summary>
        /// Get or set shortcut text for the menu item
        /// </summary>
        public string InputGestureText {
            get {
                return _inputGestureText;
            }
            set {
                if (_inputGestureText != value) {
                    _inputGestureText = value;
                    OnPropertyChanged("InputGestureText");
                }
            }
        }

        /// <summary>
        /// LanguageId
        /// </summary>
        public int LanguageId {
            get {
                return _languageId;
            }
            set {
                // Assigning the current id again reloads text and tool tip from the active
                // language.
                _languageId = value;
                EcLanguageTextItem textItem = EcLanguageManager.Instance[_languageId];
                Text = textItem.Text;
                ToolTip = textItem.Tooltip;
            }
        }

        /// <summary>
        /// Set Menu check box
        /// </summary>
        public bool IsCheckable { get; set; }

        /// <summary>
        /// CheckBox check flag
        /// </summary>
        public bool IsChecked {
            get {
                return _isChecked;
            }
            set {
                // A notification is raised only on a real change.
                if( _isChecked != value ) {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Sub-menu items
        /// </summary>
        /// <remarks>
        /// <para>
        /// It is empty if no submenu-items are needed)
        /// </para>
        /// </remarks>
        public IList<MenuItemViewModel> MenuItems {
            get {
                return _menuItems;
            }
            set {
                // The list is replaced without an equality check, so assigning the same list still
                // triggers a notification.
                _menuItems = value;
                OnPropertyChanged("MenuItems");     // Notify WPF of the new menu items.
            }
        }

        /// <summary>
        /// determine IsSeparator
        /// </summary>
        public bool IsSeparator { get; set; }

        #endregion // accessor methods

        #region constructors

        /// <summary>
        /// MenuItemViewModel constructor
        /// </summary>
        public MenuItemViewModel()
        {
            // Starts with an empty collection rather than null, so OnDispose and Update can
            // iterate without checks.
            _menuItems = new ObservableCollectionEx<MenuItemViewModel>();
        }

        #endregion // constructors

        #region public method

        /// <summary>
        /// Action if language switch occurs
        /// </summary>
        public void OnLanguageSwitch()
        {
            // Id 0 means the text was set directly. Reapplying it would overwrite that text with
            // the entry for id 0.
            if (_languageId != 0) {
                LanguageId = _languageId;
            }
        }

        /// <summary>
        /// Update the language
        /// </summary>
        /// <param name="propertyName"></param>
        public void Update(string propertyName)
        {
            // Raises the notification on this item and, recursively, on every submenu item below
            // it.
            Update(this, propertyName);
        }

        #endregion

        #region private methods

        private void Update(MenuItemViewModel menuItem,
                        string propertyName)
        {
            // The parent is notified before its children, depth-first.
            menuItem.OnPropertyChanged(propertyName);

            foreach (MenuItemViewModel vm in menuItem.MenuItems) {
                Update(vm, propertyName);
            }
        }

        #endregion // private methods

    }
}
