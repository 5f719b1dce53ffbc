using System;
using System.Collections.Generic;
using System.Linq;

namespace EcViewModel.TreeVM
{
    /// <summary>
    /// Base class for all ViewModel classes.
    /// </summary>
    public abstract class GenericTreeViewItemViewModel<T> : TreeViewItemViewModel
    {
        private readonly ObservableCollectionEx<T> _childs;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericTreeViewItemViewModel&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected GenericTreeViewItemViewModel(TreeViewItemViewModel parent) : base(parent)
        {
            _childs = new ObservableCollectionEx<T>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The collection raises change events on each subscriber's dispatcher thread, so children
        /// may be changed from worker threads.
        /// </summary>
        public ObservableCollectionEx<T> Children
        {
            get { return _childs; }
        }
        #endregion

       
    }

    /// <summary>
    /// Text             = Shows text. If empty the element will be invisible to the user
    /// Icon             = Shows icon as usual
    /// GroupIcon        = Shows the group icon next to the icon. If empty only a little bit space is used.
    /// </summary>
    public abstract class TreeViewSubItemViewModel : GenericTreeViewItemViewModel<TreeViewSubItemViewModel>
    {
        public TreeViewSubItemViewModel ExtensionVm { get; set; }

        private System.Windows.Media.Imaging.BitmapImage _groupIcon;
        /// <summary>
        /// Gets or sets the group icon.
        /// </summary>
        /// <value>The icon path.</value>
        public System.Windows.Media.Imaging.BitmapImage GroupIcon
        {
            get { return _groupIcon; }
            set
            {
                if (_groupIcon != value)
                {
                    _groupIcon = value;
                    OnPropertyChanged("GroupIcon");
                }
            }
        }

        private System.Windows.Media.Imaging.BitmapImage _warnIcon;
        /// <summary>
        /// Gets or sets the icon which is displayed if the item is in a faulty state.
        /// </summary>
        /// <value>The icon path.</value>
        public System.Windows.Media.Imaging.BitmapImage WarnIcon
        {
            get { return _warnIcon; }
            set
            {
                if (_warnIcon != value)
                {
                    _warnIcon = value;
                    OnPropertyChanged("WarnIcon");
                }
            }
        }

        protected TreeViewSubItemViewModel(TreeViewItemViewModel parent)
            : base(parent)
        {

        }

        /// <summary>
        /// Refreshes the menu of this item and all descendants for the given property.
        /// </summary>
        public void UpdateContextMenus(string propertyName)
        {
            ContextMenu.Update(propertyName);
            foreach (TreeViewSubItemViewModel child in Children)
            {
                child.UpdateContextMenus(propertyName);
            }
        }
        
        /// <summary>
        /// If the count changed, the list is rebuilt. If not, only the differing positions are
        /// replaced, compared by reference, which keeps bound tree rows and their expanded state
        /// for items that stay the same.
        /// </summary>
        public void UpdateChildren( IList<TreeViewSubItemViewModel> children)
        {
            if( Children.Count != children.Count )
            {
                Children.Clear();
                foreach(var item in children )
                    Children.Add(item);
            }
            else
            {
                for (int n = 0; n < children.Count; n++)
                {
                    if (Children[n] != children[n])
                    {
                        Children[n] = children[n];
                    }
                }
            }
        }
    }

}
