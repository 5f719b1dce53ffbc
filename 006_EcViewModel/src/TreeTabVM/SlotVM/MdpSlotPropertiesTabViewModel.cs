/*
 * Supplies a workspace tab whose only override is DisplayName, returning the text of LangMan entry
 * 5100 on every read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlotVM
{
    public class MdpSlotPropertiesTabViewModel : WorkspaceViewModel
    {
        public MdpSlotPropertiesTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[5100].Text; }
        }
    }
}
