namespace EcEniEngine
{
    /// <summary>
    /// What is being read: the kind of file, its name for error reports, the preferred language
    /// and the device description version.
    /// </summary>
    public class EcSerializationInfo
    {
        public enum EFileType
        {
            EEsi
        }

        public EFileType FileType { get; set; }

        public string CurrentXmlSource { get; set; }

        public string LanguageTag { get; set; }

        public uint DeviceVersion { get; set; }
    }
}
