namespace EcEniEngine
{
    /// <summary>
    /// Element names of the object dictionary part of description files (the same names the
    /// neighbouring data type readers and writers use) and the messages about it.
    /// </summary>
    public static class SchemaLocation
    {
        public const string ESI_XPATH_ES_DATATYPE = "DataType";
        public const string ESI_XPATH_ES_DATATYPE_NAME = "Name";
        public const string ESI_XPATH_ES_BITSIZE = "BitSize";
        public const string ESI_XPATH_ES_SUBITEM = "SubItem";
        public const string ESCOMPLEXDATATYPE_SUBINDEX_DUPLICATED = nameof(ESCOMPLEXDATATYPE_SUBINDEX_DUPLICATED);
    }
}
