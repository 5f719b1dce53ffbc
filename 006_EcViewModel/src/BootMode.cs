namespace EcViewModel
{
    /// <summary>
    /// The start mode given by the BOOT command-line argument (SET or DIAG); ECOS is the other
    /// start variant the views check for.
    /// </summary>
    public enum BootMode
    {
        DIAG,
        ECOS,
        SET
    }
}
