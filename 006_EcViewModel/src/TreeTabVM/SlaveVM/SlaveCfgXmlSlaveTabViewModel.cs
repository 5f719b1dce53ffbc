/*
 * Supplies a workspace tab captioned by the settable XmlSlaveName rather than by a LangMan entry;
 * the caption is null until the name is assigned.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgXmlSlaveTabViewModel : WorkspaceViewModel
    {
        public string XmlSlaveName { get; set; }

        public SlaveCfgXmlSlaveTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return XmlSlaveName; }
        }


    }
}
