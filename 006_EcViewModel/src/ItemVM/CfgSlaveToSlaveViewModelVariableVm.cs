/*
 * Tree node for a single variable, sitting between a PDO node and its alias-variable children,
 * which it exposes as tree sub-items. BitLen and the list label read Variable, so Variable must be
 * assigned before either is called.
 */
using System.Collections.ObjectModel;

namespace EcViewModel.ItemVM
{
    public class CfgSlaveToSlaveViewModelVariableVm : CfgSlaveToSlaveCopyViewModelBaseVm, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        public SeldaLor.EcSlaveCfgVariables.Variable Variable { get; set; }
        private double _opacity = 1;
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                // Exact double comparison, so only a change to a different value raises Opacity.
                if (_opacity == value)
                    return;
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        public ObservableCollection<CfgSlaveToSlaveViewModelAliasVariableVm> AliasVariables { get; set; }
        public CfgSlaveToSlaveViewModelVariableVm()
            : base()
        {
            // Created empty so the tree walk gets an empty collection unless AliasVariables is
            // later set to null.
            AliasVariables = new ObservableCollection<CfgSlaveToSlaveViewModelAliasVariableVm>();
        }

        public override uint BitLen()
        {
            return Variable.Size;
        }
        public string ToListSelectionItem()
        {
            // Offset shown with at least four digits, e.g. 8 becomes 0008.
            return string.Format("{0:D4}", Variable.Offset);
        }
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
        }
        public System.Collections.Generic.IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            return AliasVariables;
        }
        
    }
}
