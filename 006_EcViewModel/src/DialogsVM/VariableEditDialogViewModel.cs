namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Adds nothing to DialogViewModelBase; it only gives the dialog its own type.
    /// </summary>
    public class VariableEditDialogViewModel : DialogViewModelBase
    {
    }
}
