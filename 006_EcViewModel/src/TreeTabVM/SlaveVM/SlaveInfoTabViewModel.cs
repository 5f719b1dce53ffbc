/*
 * Supplies a workspace tab that adds only a caption; DisplayName reads the LangMan text at index
 * 2000 on each get.
 */
using System.Windows;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveInfoTabViewModel : WorkspaceViewModel
    {
        public SlaveInfoTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[2000].Text; }
        }
    }
}
