namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// This adds nothing to the base class, so OK is always allowed.
    /// </summary>
    public class DaqTriggerSelectVariableDialogViewModel : DialogViewModelBase
    {
    }
}
