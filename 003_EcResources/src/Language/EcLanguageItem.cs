namespace EcResources.Language
{
    /// <summary>
    /// One entry of the language list. FallBack 0 means no fallback; any other value is used as the
    /// language id when loading fallback texts.
    /// </summary>
    public class EcLanguageItem
    {
        /// <summary>
        /// Key
        /// </summary>
        public uint Key { get; set; }      

        /// <summary>
        /// Name
        /// </summary>       
        public string Name { get; set; }

        /// <summary>
        /// Image
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// FallBack
        /// </summary>
        public uint FallBack { get; set; }

        /// <summary>
        /// FileFilter
        /// </summary>
        public string FileFilter { get; set; }
    }
}
