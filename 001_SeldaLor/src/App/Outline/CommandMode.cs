namespace App.Outline
{
    /// <summary>
    /// Whether a start-up command reads from or writes to the slave.
    /// </summary>
    enum CommandMode
    {
        Read,
        Write
    }
}
