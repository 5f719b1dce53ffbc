using EcViewModel.DialogService;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Compares the configured slaves of a device with the slaves found on the bus; Different marks
    /// each mismatching row.
    /// </summary>
    public class MasterDiffDialogViewModel : DialogViewModelBase
    {
        public MasterDiffDialogViewModel(EcMismatchAnalyzer.Item[] items)
        {
            Items = items ?? new EcMismatchAnalyzer.Item[0];
        }

        public EcMismatchAnalyzer.Item[] Items { get; private set; }

        public static void Show(MainDialogViewModel mainDialogVm, EcDevice device)
        {
            var vm = new MasterDiffDialogViewModel(EcMismatchAnalyzer.Create(device, mainDialogVm.AppInstance.Configuration));
            ServiceLocator.Resolve<IDialogService>().ShowDialog(mainDialogVm, vm);
        }
    }
}
