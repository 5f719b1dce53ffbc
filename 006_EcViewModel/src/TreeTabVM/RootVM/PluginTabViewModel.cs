/*
 * Wraps a supplied WPF UserControl as a workspace tab by passing it to the base constructor.
 */
using System.Windows.Controls;
using SeldaLor;
using EcViewModel.TreeVM;

namespace EcViewModel.TreeTabVM.RootVM
{
	public class PluginTabViewModel : WorkspaceViewModel
	{
		public PluginTabViewModel(MainDialogViewModel mvm, UserControl userControl) : base(mvm, userControl) { }
	}
}
