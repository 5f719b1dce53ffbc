/*
 * Supplies a workspace tab whose DisplayName simply returns XmlSlaveName, so the caption is null
 * until a caller assigns that property.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgXmlSlotModSlaveTabViewModel : WorkspaceViewModel
    {
        public string XmlSlaveName { get; set; }

        public SlaveCfgXmlSlotModSlaveTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return XmlSlaveName; }
        }


    }
}
