/*
 * Top-level tree node for one slave, owning its PDO nodes as tree sub-items. Pdos is created empty
 * in the constructor and cannot be replaced from outside the class.
 */
using System.Collections.ObjectModel;
using SeldaLor;

namespace EcViewModel.ItemVM
{
    public class CfgSlaveToSlaveViewModelSlaveVm : CfgSlaveToSlaveCopyViewModelBaseVm, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        public EcSlave Slave { get; set; }
        public ObservableCollection<CfgSlaveToSlaveViewModelPdoVm> Pdos { get; private set; }
        public CfgSlaveToSlaveViewModelSlaveVm()
        {
            Pdos = new ObservableCollection<CfgSlaveToSlaveViewModelPdoVm>();
           
        }
        public string ToListSelectionItem()
        {
            // Requires Slave to be set; an address of 12 is shown as 0012.
            return string.Format("{0:D4}", Slave.Address);

        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
        }

        public System.Collections.Generic.IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            return Pdos;
        }
        
      
    }
}
