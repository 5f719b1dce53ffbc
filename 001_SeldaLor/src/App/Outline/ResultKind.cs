namespace App.Outline
{
    /// <summary>
    /// Success is 0, so an unassigned field of this type already reads as Success.
    /// </summary>
    enum ResultKind
    {
        Success,
        Warning,
        Failure,
        Pending
    }
}
