namespace App.Outline
{
    /// <summary>
    /// Whether a start-up command reads from or writes to the slave; the values are the command
    /// codes written into the ENI (as App.Diagnostics.Code: Value4 reads, Value5 writes).
    /// </summary>
    enum CommandMode
    {
        Read = 4,
        Write = 5
    }
}
