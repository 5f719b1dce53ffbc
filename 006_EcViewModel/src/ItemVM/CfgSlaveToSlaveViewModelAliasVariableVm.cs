/*
 * Leaf tree node for an alias variable in the slave-to-slave copy tree. Its bit length and list
 * label both read AliasVariable, so that property must be set before BitLen or ToListSelectionItem
 * is called.
 */
namespace EcViewModel.ItemVM
{
    public class CfgSlaveToSlaveViewModelAliasVariableVm :CfgSlaveToSlaveCopyViewModelBaseVm, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        public SeldaLor.EcSlaveCfgVariables.Variable Variable { get; set; }
       
        public SeldaLor.EcSlaveCfgVariables.AliasVariable AliasVariable { get; set; }
        private double _opacity = 1;
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                if (_opacity == value)
                    return;
                _opacity = value;
                OnPropertyChanged("Opacity");
            }
        }
        public override uint BitLen()
        {
            return AliasVariable.Size;

        }
        public string ToListSelectionItem()
        {
            // Pads the absolute offset to at least four digits, e.g. 37 becomes 0037.
            return string.Format("{0:D4}", AliasVariable.AbsoluteOffset);
        }
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
        }
        public System.Collections.Generic.IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            // A caller enumerating sub-items gets null at this leaf, not an empty sequence.
            return null;
        }
       
    }
}
