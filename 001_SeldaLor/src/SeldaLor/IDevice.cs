namespace SeldaLor
{
    /// <summary>
    /// A device the diagnosis can address through its master (the master itself has address 0).
    /// </summary>
    public interface IDevice
    {
    }
}
