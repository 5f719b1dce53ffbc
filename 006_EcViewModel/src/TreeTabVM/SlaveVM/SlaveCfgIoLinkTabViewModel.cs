/*
 * Supplies a workspace tab adding only a caption; DisplayName returns the text held at LangMan
 * index 6200 on each read.
 */
using System.Windows;

namespace EcViewModel.TreeTabVM.SlaveVM
{
    public class SlaveCfgIoLinkTabViewModel : WorkspaceViewModel
    {
        public SlaveCfgIoLinkTabViewModel(MainDialogViewModel mvm)
            : base(mvm)
        {
        }

        public override string DisplayName
        {
            get { return LangMan[6200].Text; }
        }
    }
}
