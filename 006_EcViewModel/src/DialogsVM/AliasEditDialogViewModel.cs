namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Adds nothing to DialogViewModelBase; all behavior is inherited.
    /// </summary>
    public class AliasEditDialogViewModel : DialogViewModelBase
    {
    }
}
