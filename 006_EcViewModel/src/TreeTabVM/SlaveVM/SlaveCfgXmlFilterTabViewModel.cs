/*
 * Supplies a workspace tab whose caption is whatever string was last assigned to XmlSlaveName, and
 * that caption stays null until a caller sets it.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgXmlFilterTabViewModel : WorkspaceViewModel
    {
        public string XmlSlaveName { get; set; }

        public SlaveCfgXmlFilterTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return XmlSlaveName; }
        }


    }
}
