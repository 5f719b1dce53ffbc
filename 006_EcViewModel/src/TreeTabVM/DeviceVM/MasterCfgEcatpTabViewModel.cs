using SeldaLor;
using EcViewModel.DesignTime;
using EcViewModel.Service.Navigation;
using EcViewModel.Service.Settings;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.DeviceVM
{
	/// <summary>
	/// Master configuration tab whose title is language entry 1650.
	/// </summary>
	public class MasterCfgEcatpTabViewModel : WorkspaceViewModel
	{
		public MasterCfgEcatpTabViewModel(MainDialogViewModel mvm) : base(mvm) { }
		public override string DisplayName
		{
			get
			{
				return LangMan[1650].Text;
			}
		}
	}
}
