/*
 * Properties tab for a gateway slave, which adds only a fixed title from the language table.
 */
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.GatewaySlaveVM
{
	public class GatewaySlavePropertiesTabViewModel : WorkspaceViewModel
	{
		public GatewaySlavePropertiesTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[8000].Text;
			}
		}
	}
}
