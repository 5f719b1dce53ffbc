namespace EcEniEngine
{
    /// <summary>
    /// Data type names of object entries, as the CoE data type helper writes and parses them.
    /// </summary>
    public static class EcEniObjectDefines
    {
        public static readonly string TYPE_UINT8 = EcEniCoeOdDataType.EUnsigned8.GetName();
    }
}
