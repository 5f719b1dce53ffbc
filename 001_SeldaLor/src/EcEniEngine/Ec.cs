namespace EcEniEngine
{
    /// <summary>
    /// Hidden-string accessors of the engine. The texts are not part of the source: each accessor
    /// returns the key or name it is given.
    /// </summary>
    public static class Ec
    {
        public static string Ccs(string key) { return key; }
        public static string Csn(string key) { return key; }
        public static string Css(string key) { return key; }

        public const string ID_STR_ARGUMENT_IS_NULL = nameof(ID_STR_ARGUMENT_IS_NULL);
        public const string ID_STR_DEVICE_NOT_INITIALIZED = nameof(ID_STR_DEVICE_NOT_INITIALIZED);
        public const string ID_STR_DEVICE_TREE_NULL = nameof(ID_STR_DEVICE_TREE_NULL);
        public const string ID_STR_LIST_IS_NULL = nameof(ID_STR_LIST_IS_NULL);
        public const string ID_STR_NULL_DEVICE = nameof(ID_STR_NULL_DEVICE);
        public const string ID_STR_SLAVE_FOR_BUS_ADDRESS_NOT_FOUND = nameof(ID_STR_SLAVE_FOR_BUS_ADDRESS_NOT_FOUND);
        public const string ID_STR_SLAVE_IS_NULL = nameof(ID_STR_SLAVE_IS_NULL);
        public const string ID_STR_STREAM_IS_NULL = nameof(ID_STR_STREAM_IS_NULL);
        public const string MASTER_STRING_PORT_PHYSICS = nameof(MASTER_STRING_PORT_PHYSICS);
    }

    /// <summary>
    /// Text marker of the core: returns the text it is given.
    /// </summary>
    public static class Tr
    {
        public static string _(string text) { return text; }
    }
}
