/*
 * Tree node for a PDO or a trace variable beneath a slave, with Variable children exposed as tree
 * sub-items. Which of the two it represents is decided by TraceVariable first and then Pdo, since
 * BitLen and the list label check them in that order. SlaveIdx starts at -1 and is what
 * GetSlaveIdx reports.
 */
using System.Collections.ObjectModel;
using SeldaLor;

namespace EcViewModel.ItemVM
{
    public class CfgSlaveToSlaveViewModelPdoVm : CfgSlaveToSlaveCopyViewModelBaseVm, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        public SeldaLor.EcSlaveCfgVariables.Variable Variable { get; set; }
        public EcSlave Slave { get; set; }
        public int SlaveIdx { get; set; }
        public SeldaLor.EcSlaveCfgPdo.Pdo Pdo { get; set; }
        public SeldaLor.EcDeviceCfgTraceData.Variable TraceVariable { get; set; }
        public ObservableCollection<CfgSlaveToSlaveViewModelVariableVm> Variables { get; set; }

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
        public CfgSlaveToSlaveViewModelPdoVm()
            : base()
        {
            SlaveIdx = -1;
            // Created empty so GetTreeSelectionSubItems returns an empty collection rather than
            // null.
            Variables = new ObservableCollection<CfgSlaveToSlaveViewModelVariableVm>();
        }
        public override uint BitLen()
        {
            // Example: with TraceVariable null and a Pdo of BitLen 16 the result is 16; with
            // neither set it is 0.
            return TraceVariable != null ? TraceVariable.BitSize : Pdo != null ? Pdo.BitLen : 0;
        }

        public override int GetSlaveIdx()
        {
            return SlaveIdx;
        }

        public string ToListSelectionItem()
        {
            // Example: slave address 5 and PDO index 0x1A00 give "0005-0x1A00". The PDO branch
            // reads Slave.Address, so Slave must be set whenever Pdo is.
            return TraceVariable != null ? string.Format("TraceVariable-0x{0:X4}", TraceVariable.BitOffset) : Pdo != null ? string.Format("{0:D4}-0x{1:X4}", Slave.Address, Pdo.Index) : "";
        }
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
        }
        public System.Collections.Generic.IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            return Variables;
        }
        
      
    }
}
