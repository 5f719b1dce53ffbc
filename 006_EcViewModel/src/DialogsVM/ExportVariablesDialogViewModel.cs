namespace EcViewModel.DialogsVM
{
    public class ExportVariablesDialogViewModel : DialogViewModelBase
    {
    }
}
