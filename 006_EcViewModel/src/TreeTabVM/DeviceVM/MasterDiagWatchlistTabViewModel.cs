/*
 * Master diagnosis tab for the watchlist, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;
using EcViewModel.ItemVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	public class MasterDiagWatchlistTabViewModel : WorkspaceViewModel
	{
		public MasterDiagWatchlistTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[2202].Text;
			}
		}
	}
}
