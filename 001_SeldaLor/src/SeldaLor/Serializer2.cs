namespace SeldaLor
{
    /// <summary>
    /// Type name prefixes and separator of the serialized "type name;XML" form of EcTypeSerializer.
    /// </summary>
    public static class Serializer2
    {
        public const string SerializersSplitter = ";";
        public static readonly string Int = typeof(int).FullName;
        public static readonly string Stream = typeof(byte[]).FullName;
        public const string System = "System.";
        public const string EcWrapperDotNet = "EcWrapperDotNet.";
        public const string EcMasterDotNet = "EcMasterDotNet.";
    }
}
