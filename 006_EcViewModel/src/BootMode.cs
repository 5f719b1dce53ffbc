namespace EcViewModel
{
    /// <summary>
    /// The start mode given by the BOOT command-line argument (SET or DIAG); CFG and ECOS are the
    /// other start variants the views check for.
    /// </summary>
    public enum BootMode
    {
        CFG,
        DIAG,
        ECOS,
        SET
    }
}
