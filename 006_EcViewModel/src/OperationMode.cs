namespace EcViewModel
{
    /// <summary>
    /// The mode the main dialog works in: editing the configuration or diagnosing the bus.
    /// </summary>
    public enum OperationMode
    {
        EConfig,
        EDiagnose
    }
}
