/*
 * Supplies a workspace tab that only overrides DisplayName, returning the text of LangMan entry
 * 6800 on every read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgFmmuSmTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgFmmuSmTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6800].Text; }
        }
    }
}
