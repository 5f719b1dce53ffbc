using System.Collections.Generic;
using EcViewModel.DialogService;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lists the bus slaves of a device with the line-crossed flag of each.
    /// </summary>
    public class LineCrossedDialogViewModel : DialogViewModelBase
    {
        public LineCrossedDialogViewModel(List<EcLineCrossedAnalyzer.Item> items)
        {
            Items = items ?? new List<EcLineCrossedAnalyzer.Item>();
        }

        public List<EcLineCrossedAnalyzer.Item> Items { get; private set; }

        public static void Show(MainDialogViewModel mainDialogVm, EcDevice device)
        {
            var vm = new LineCrossedDialogViewModel(EcLineCrossedAnalyzer.Create(device));
            ServiceLocator.Resolve<IDialogService>().ShowDialog(mainDialogVm, vm);
        }
    }
}
