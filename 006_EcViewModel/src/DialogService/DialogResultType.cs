namespace EcViewModel.DialogService
{
    /// <summary>
    /// How a dialog was closed; OK is the accepted result.
    /// </summary>
    public enum DialogResultType
    {
        OK,
        Cancel
    }
}
