namespace App.Outline
{
    /// <summary>
    /// Type of a stored init command record; written as its byte value.
    /// </summary>
    internal enum RecordKind : byte
    {
        Fragment
    }

    /// <summary>
    /// Category of a stored init command record; written as its byte value.
    /// </summary>
    internal enum RecordCategory : byte
    {
        Response
    }
}
