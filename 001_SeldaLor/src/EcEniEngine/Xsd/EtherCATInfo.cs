using System;
using System.Xml.Serialization;

// Serialization classes of the EtherCAT slave information (ESI) schema, read and written with the
// XmlSerializer. Only the elements and attributes the engine uses are declared; others in a file
// are skipped on reading.
namespace EcEniEngine.Xsd.Generated
{
    #region Root

    [Serializable]
    [XmlRoot("EtherCATInfo")]
    public class EtherCATInfo
    {
        public EtherCATInfoVendor Vendor { get; set; }

        public EtherCATInfoDescriptions Descriptions { get; set; }

        /// <summary>
        /// Without a wrapper, each entry becomes its own InfoReference element, and reading
        /// collects the repeated siblings.
        /// </summary>
        [XmlElement("InfoReference")]
        public string[] InfoReference { get; set; }
    }

    [Serializable]
    public class EtherCATInfoVendor
    {
        public string Id { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        public string FileName { get; set; }
    }

    [Serializable]
    public class EtherCATInfoDescriptions
    {
        /// <summary>
        /// Written as a Groups wrapper holding one Group element per entry; null entries are
        /// skipped because IsNullable is false.
        /// </summary>
        [XmlArrayItem("Group", IsNullable = false)]
        public EtherCATInfoDescriptionsGroup[] Groups { get; set; }

        [XmlArrayItem("Device", IsNullable = false)]
        public EtherCATInfoDescriptionsDevice[] Devices { get; set; }

        [XmlArrayItem("Module", IsNullable = false)]
        public EtherCATInfoDescriptionsModule[] Modules { get; set; }
    }

    /// <summary>
    /// No members are declared, so Group elements are read as empty objects. Their content is
    /// dropped, and each is written back as an empty Group element.
    /// </summary>
    [Serializable]
    public class EtherCATInfoDescriptionsGroup
    {
    }

    [Serializable]
    public class NameType
    {
        [XmlAttribute]
        public string LcId { get; set; }

        /// <summary>
        /// The name is the element's text, with LcId as an attribute; a null LcId leaves the
        /// attribute out.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class PropertyType
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public NameType Desc { get; set; }
    }

    #endregion

    #region Device

    [Serializable]
    public class EtherCATInfoDescriptionsDevice
    {
        public DeviceTypeType Type { get; set; }

        [XmlElement("SubDevice")]
        public DeviceTypeSubDevice[] SubDevice { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        [XmlElement("URL")]
        public NameType[] URL { get; set; }

        public InfoType Info { get; set; }

        public string GroupType { get; set; }

        [XmlElement("Profile")]
        public DeviceTypeProfile[] Profile { get; set; }

        [XmlElement("Fmmu")]
        public DeviceTypeFmmu[] Fmmu { get; set; }

        [XmlElement("Sm")]
        public DeviceTypeSM[] Sm { get; set; }

        [XmlElement("Su")]
        public DeviceTypeSU[] Su { get; set; }

        [XmlElement("RxPdo")]
        public PdoType[] RxPdo { get; set; }

        [XmlElement("TxPdo")]
        public PdoType[] TxPdo { get; set; }

        public DeviceTypeMailbox Mailbox { get; set; }

        public DeviceTypeDC Dc { get; set; }

        public DeviceTypeSlots Slots { get; set; }

        public DeviceTypeESC ESC { get; set; }

        public DeviceTypeEeprom Eeprom { get; set; }

        /// <summary>
        /// ItemElementName must match Item: a string goes with Image16x14 and a byte[] with
        /// ImageData16x14. Its default is Image16x14, so a byte[] Item needs it set explicitly.
        /// </summary>
        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        /// <summary>
        /// Filled on reading from the element found; on writing it decides which of the two
        /// elements is produced.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType6 ItemElementName { get; set; }

        public object VendorSpecific { get; set; }

        public DeviceTypeSci Sci { get; set; }

        [XmlAttribute]
        public string Physics { get; set; }

        [XmlAttribute]
        public string Crc32 { get; set; }

        /// <summary>
        /// There is no Specified flag, so every Device element carries Invisible, written as false
        /// by default.
        /// </summary>
        [XmlAttribute]
        public bool Invisible { get; set; }
    }

    [Serializable]
    public class DeviceTypeType
    {
        /// <summary>
        /// Kept as text, so the value is written exactly as it was read, without parsing or range
        /// checks. Int properties instead reject text that is not a decimal integer.
        /// </summary>
        [XmlAttribute]
        public string ProductCode { get; set; }

        [XmlAttribute]
        public string RevisionNo { get; set; }

        [XmlAttribute]
        public string SerialNo { get; set; }

        /// <summary>
        /// Enum attributes without a Specified companion are always written, so an unset value goes
        /// out as the first member, for example CheckProductCode="NONE".
        /// </summary>
        [XmlAttribute]
        public DeviceTypeTypeCheckProductCode CheckProductCode { get; set; }

        [XmlAttribute]
        public DeviceTypeTypeCheckRevisionNo CheckRevisionNo { get; set; }

        [XmlAttribute]
        public DeviceTypeTypeCheckSerialNo CheckSerialNo { get; set; }

        /// <summary>
        /// Written on every Type element, as ModulePdoGroup="0" when unset, because there is no
        /// Specified companion to suppress it.
        /// </summary>
        [XmlAttribute]
        public int ModulePdoGroup { get; set; }

        /// <summary>
        /// Reading accepts true, false, 1 and 0; writing always produces true or false.
        /// </summary>
        [XmlAttribute]
        public bool UseLrdLwr { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public enum DeviceTypeTypeCheckProductCode
    {
        NONE,
        EQ,
        /// <summary>
        /// Reads and writes the attribute text "1".
        /// </summary>
        [XmlEnum("1")]
        Item1
    }

    public enum DeviceTypeTypeCheckRevisionNo
    {
        NONE,
        EQ,
        EQ_OR_G,
        LW_EQ,
        LW_EQ_OR_G,
        HW_EQ,
        HW_EQ_OR_G
    }

    public enum DeviceTypeTypeCheckSerialNo
    {
        NONE,
        EQ,
        [XmlEnum("1")]
        Item1
    }

    public enum ItemChoiceType6
    {
        Image16x14,
        ImageData16x14
    }

    [Serializable]
    public class DeviceTypeSubDevice
    {
        /// <summary>
        /// PreviousDevice is written only while PreviousDeviceSpecified is true, and reading sets
        /// that flag when the attribute is present. Without the flag, 0 could not be told from a
        /// missing attribute.
        /// </summary>
        [XmlAttribute]
        public int PreviousDevice { get; set; }

        [XmlIgnore]
        public bool PreviousDeviceSpecified { get; set; }

        [XmlAttribute]
        public int PreviousPortNo { get; set; }

        [XmlIgnore]
        public bool PreviousPortNoSpecified { get; set; }

        [XmlAttribute]
        public string ProductCode { get; set; }

        [XmlAttribute]
        public string RevisionNo { get; set; }
    }

    [Serializable]
    public class DeviceTypeSci
    {
        [XmlElement("Name")]
        public NameType[] Name { get; set; }
    }

    [Serializable]
    public class DeviceTypeProfile : ProfileType
    {
    }

    [Serializable]
    public class DeviceTypeFmmu
    {
        /// <summary>
        /// Sm is written only while SmSpecified is true, so Sm 0 stays distinct from an absent
        /// attribute; Su works the same way.
        /// </summary>
        [XmlAttribute]
        public int Sm { get; set; }

        [XmlIgnore]
        public bool SmSpecified { get; set; }

        [XmlAttribute]
        public int Su { get; set; }

        [XmlIgnore]
        public bool SuSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeSM
    {
        /// <summary>
        /// Sizes and addresses are plain strings and pass through unparsed; a null value leaves the
        /// attribute out.
        /// </summary>
        [XmlAttribute]
        public string MinSize { get; set; }

        [XmlAttribute]
        public string MaxSize { get; set; }

        [XmlAttribute]
        public string DefaultSize { get; set; }

        [XmlAttribute]
        public string StartAddress { get; set; }

        [XmlAttribute]
        public string ControlByte { get; set; }

        [XmlAttribute]
        public string Enable { get; set; }

        /// <summary>
        /// OpOnly has no Specified flag and is always written; Virtual is left out unless
        /// VirtualSpecified is true.
        /// </summary>
        [XmlAttribute]
        public bool OpOnly { get; set; }

        [XmlAttribute]
        public bool Virtual { get; set; }

        [XmlIgnore]
        public bool VirtualSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeSU
    {
        /// <summary>
        /// SeparateSu and SeparateFrame appear only when their Specified flags are true.
        /// </summary>
        [XmlAttribute]
        public bool SeparateSu { get; set; }

        [XmlIgnore]
        public bool SeparateSuSpecified { get; set; }

        [XmlAttribute]
        public bool SeparateFrame { get; set; }

        [XmlIgnore]
        public bool SeparateFrameSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeESC
    {
        /// <summary>
        /// Register values are kept as element text without parsing; a null property leaves its
        /// element out.
        /// </summary>
        public string Reg0400 { get; set; }

        public string Reg0410 { get; set; }

        public string Reg0420 { get; set; }
    }

    #endregion

    #region Info

    [Serializable]
    public class InfoType
    {
        public InfoTypeElectrical Electrical { get; set; }

        public InfoTypeStateMachine StateMachine { get; set; }

        public InfoTypeMailbox Mailbox { get; set; }

        public string IdentificationAdo { get; set; }

        /// <summary>
        /// Value-type elements are always written, so an unset flag appears as an
        /// IdentificationReg134 element with false.
        /// </summary>
        public bool IdentificationReg134 { get; set; }

        [XmlElement("Port")]
        public InfoTypePort[] Port { get; set; }

        public object VendorSpecific { get; set; }
    }

    [Serializable]
    public class InfoTypeElectrical
    {
        /// <summary>
        /// Always written, as 0 when unset, so after reading, absence cannot be told from zero.
        /// </summary>
        public int EBusCurrent { get; set; }

        public InfoTypeElectricalEtherCATp EtherCATp { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATp
    {
        public InfoTypeElectricalEtherCATpDevice Device { get; set; }

        public InfoTypeElectricalEtherCATpPowerSupply PowerSupply { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpDevice
    {
        public InfoTypeElectricalEtherCATpDeviceUP Up { get; set; }

        public InfoTypeElectricalEtherCATpDeviceUS Us { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpDeviceUP
    {
        /// <summary>
        /// Floats are written in the invariant XML number format, for example 0.5, whatever the
        /// current culture.
        /// </summary>
        public float MinVoltage { get; set; }

        public bool PowerSupply { get; set; }

        public InfoTypeElectricalEtherCATpDeviceUPCurrent Current { get; set; }

        [XmlElement("External")]
        public InfoTypeElectricalEtherCATpDeviceUPChannel[] External { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpDeviceUS
    {
        public float MinVoltage { get; set; }

        public bool PowerSupply { get; set; }

        public InfoTypeElectricalEtherCATpDeviceUSCurrent Current { get; set; }

        [XmlElement("External")]
        public InfoTypeElectricalEtherCATpDeviceUSChannel[] External { get; set; }
    }

    /// <summary>
    /// No members are declared, so each External element is read as an empty object; only the
    /// number of them survives a round trip.
    /// </summary>
    [Serializable]
    public class InfoTypeElectricalEtherCATpDeviceUPChannel
    {
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpDeviceUSChannel
    {
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpDeviceUPCurrent
    {
        [XmlAttribute]
        public EtherCATPLoadType Type { get; set; }

        /// <summary>
        /// The current is the element's text, with Type as an attribute on the same element.
        /// </summary>
        [XmlText]
        public float Value { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpDeviceUSCurrent
    {
        [XmlAttribute]
        public EtherCATPLoadType Type { get; set; }

        [XmlText]
        public float Value { get; set; }
    }

    public enum EtherCATPLoadType
    {
        NotApplicable,
        Low,
        High
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpPowerSupply
    {
        public InfoTypeElectricalEtherCATpPowerSupplyUP Up { get; set; }

        public InfoTypeElectricalEtherCATpPowerSupplyUS Us { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpPowerSupplyUP
    {
        public float MaxCurrent { get; set; }
    }

    [Serializable]
    public class InfoTypeElectricalEtherCATpPowerSupplyUS
    {
        public float MaxCurrent { get; set; }
    }

    [Serializable]
    public class InfoTypeStateMachine
    {
        public InfoTypeStateMachineTimeout Timeout { get; set; }
    }

    [Serializable]
    public class InfoTypeStateMachineTimeout
    {
        public int PreopTimeout { get; set; }

        public int SafeopOpTimeout { get; set; }

        public int BackToInitTimeout { get; set; }

        public int BackToSafeopTimeout { get; set; }
    }

    [Serializable]
    public class InfoTypeMailbox
    {
        public InfoTypeMailboxTimeout Timeout { get; set; }
    }

    [Serializable]
    public class InfoTypeMailboxTimeout
    {
        public int RequestTimeout { get; set; }

        public int ResponseTimeout { get; set; }
    }

    [Serializable]
    public class InfoTypePort
    {
        public InfoTypePortType Type { get; set; }

        public string Label { get; set; }

        public InfoTypePortEtherCATp EtherCATp { get; set; }
    }

    public enum InfoTypePortType
    {
        MII,
        EBUS,
        RJ45
    }

    [Serializable]
    public class InfoTypePortEtherCATp
    {
        public InfoTypePortEtherCATpUP Up { get; set; }

        public InfoTypePortEtherCATpUS Us { get; set; }
    }

    [Serializable]
    public class InfoTypePortEtherCATpUP
    {
        public float MaxCurrent { get; set; }

        public float Resistance { get; set; }
    }

    [Serializable]
    public class InfoTypePortEtherCATpUS
    {
        public float MaxCurrent { get; set; }

        public float Resistance { get; set; }
    }

    #endregion

    #region Mailbox

    [Serializable]
    public class DeviceTypeMailbox
    {
        public DeviceTypeMailboxAoE AoE { get; set; }

        public DeviceTypeMailboxEoE EoE { get; set; }

        public DeviceTypeMailboxCoE CoE { get; set; }

        public DeviceTypeMailboxFoE FoE { get; set; }

        public DeviceTypeMailboxSoE SoE { get; set; }

        public DeviceTypeMailboxVoE VoE { get; set; }

        /// <summary>
        /// DataLinkLayer has no Specified flag and is always written on Mailbox.
        /// </summary>
        [XmlAttribute]
        public bool DataLinkLayer { get; set; }
    }

    [Serializable]
    public class DeviceTypeMailboxAoE
    {
        [XmlElement("InitCmd")]
        public DeviceTypeMailboxAoEInitCmd[] InitCmd { get; set; }

        /// <summary>
        /// The AoE flags have no Specified companions and are always written.
        /// </summary>
        [XmlAttribute]
        public bool AdsRouter { get; set; }

        [XmlAttribute]
        public bool GenerateOwnNetId { get; set; }

        [XmlAttribute]
        public bool InitializeOwnNetId { get; set; }
    }

    [Serializable]
    public class DeviceTypeMailboxAoEInitCmd
    {
        /// <summary>
        /// Each transition becomes its own Transition element holding the member name; for example,
        /// {PS, SO} writes two elements with the text PS and SO.
        /// </summary>
        [XmlElement("Transition")]
        public DeviceTypeMailboxAoEInitCmdTransition[] Transition { get; set; }

        /// <summary>
        /// hexBinary writes the bytes as hex text; for example, bytes 0x01 and 0xAB become 01AB.
        /// </summary>
        [XmlElement(DataType = "hexBinary")]
        public byte[] Data { get; set; }

        public string Comment { get; set; }
    }

    /// <summary>
    /// Member names are the XML text and are matched case-sensitively on reading.
    /// </summary>
    public enum DeviceTypeMailboxAoEInitCmdTransition
    {
        IP,
        PS,
        SP,
        SO,
        OS,
        OP
    }

    [Serializable]
    public class DeviceTypeMailboxEoE
    {
        [XmlElement("InitCmd")]
        public DeviceTypeMailboxEoEInitCmd[] InitCmd { get; set; }

        [XmlAttribute]
        public bool IP { get; set; }

        [XmlAttribute]
        public bool MAC { get; set; }

        [XmlAttribute]
        public bool TimeStamp { get; set; }
    }

    [Serializable]
    public class DeviceTypeMailboxEoEInitCmd
    {
        [XmlElement("Transition")]
        public DeviceTypeMailboxEoEInitCmdTransition[] Transition { get; set; }

        public int Type { get; set; }

        [XmlElement(DataType = "hexBinary")]
        public byte[] Data { get; set; }

        public string Comment { get; set; }
    }

    public enum DeviceTypeMailboxEoEInitCmdTransition
    {
        IP,
        PS,
        SP,
        SO,
        OS,
        OP
    }

    [Serializable]
    public class DeviceTypeMailboxCoE
    {
        [XmlElement("InitCmd")]
        public DeviceTypeMailboxCoEInitCmd[] InitCmd { get; set; }

        public string EdsFile { get; set; }

        /// <summary>
        /// Each of these attributes is written only when its Specified companion is true.
        /// SdoUploadWithMaxLength and TimeDistribution have no companion and are always written.
        /// </summary>
        [XmlAttribute]
        public bool SdoInfo { get; set; }

        [XmlIgnore]
        public bool SdoInfoSpecified { get; set; }

        [XmlAttribute]
        public bool PdoAssign { get; set; }

        [XmlIgnore]
        public bool PdoAssignSpecified { get; set; }

        [XmlAttribute]
        public bool PdoConfig { get; set; }

        [XmlIgnore]
        public bool PdoConfigSpecified { get; set; }

        [XmlAttribute]
        public bool PdoUpload { get; set; }

        [XmlIgnore]
        public bool PdoUploadSpecified { get; set; }

        [XmlAttribute]
        public bool CompleteAccess { get; set; }

        [XmlIgnore]
        public bool CompleteAccessSpecified { get; set; }

        [XmlAttribute]
        public bool SegmentedSdo { get; set; }

        [XmlIgnore]
        public bool SegmentedSdoSpecified { get; set; }

        [XmlAttribute]
        public bool DiagHistory { get; set; }

        [XmlIgnore]
        public bool DiagHistorySpecified { get; set; }

        [XmlAttribute]
        public bool SdoUploadWithMaxLength { get; set; }

        [XmlAttribute]
        public bool TimeDistribution { get; set; }
    }

    [Serializable]
    public class DeviceTypeMailboxCoEInitCmd
    {
        [XmlElement("Transition")]
        public DeviceTypeMailboxCoEInitCmdTransition[] Transition { get; set; }

        public string Index { get; set; }

        public string SubIndex { get; set; }

        public DeviceTypeMailboxCoEInitCmdData Data { get; set; }

        public string Comment { get; set; }

        [XmlAttribute]
        public bool Fixed { get; set; }

        [XmlAttribute]
        public bool CompleteAccess { get; set; }
    }

    [Serializable]
    public class DeviceTypeMailboxCoEInitCmdData
    {
        /// <summary>
        /// The Data element's text is the hex payload. EoE and SoE commands hold Data as a
        /// hexBinary element directly, and both forms produce the same XML shape.
        /// </summary>
        [XmlText(DataType = "hexBinary")]
        public byte[] Value { get; set; }
    }

    public enum DeviceTypeMailboxCoEInitCmdTransition
    {
        IP,
        PS,
        SP,
        SO,
        OS,
        OP
    }

    [Serializable]
    public class DeviceTypeMailboxSoE
    {
        [XmlElement("InitCmd")]
        public DeviceTypeMailboxSoEInitCmd[] InitCmd { get; set; }

        /// <summary>
        /// Always written, as 0 when unset.
        /// </summary>
        [XmlAttribute]
        public int ChannelCount { get; set; }
    }

    [Serializable]
    public class DeviceTypeMailboxSoEInitCmd
    {
        [XmlElement("Transition")]
        public DeviceTypeMailboxSoEInitCmdTransition[] Transition { get; set; }

        public int IDN { get; set; }

        [XmlElement(DataType = "hexBinary")]
        public byte[] Data { get; set; }

        public string Comment { get; set; }

        [XmlAttribute]
        public int Chn { get; set; }
    }

    public enum DeviceTypeMailboxSoEInitCmdTransition
    {
        IP,
        PS,
        SP,
        SO,
        OS,
        OP
    }

    /// <summary>
    /// Only the presence of FoE survives: attributes and children are dropped on reading, and an
    /// empty FoE element is written back.
    /// </summary>
    [Serializable]
    public class DeviceTypeMailboxFoE
    {
    }

    /// <summary>
    /// As with FoE, only the presence of the element survives a round trip.
    /// </summary>
    [Serializable]
    public class DeviceTypeMailboxVoE
    {
    }

    #endregion

    #region Distributed clocks

    [Serializable]
    public class DeviceTypeDC
    {
        [XmlElement("OpMode")]
        public DeviceTypeDCOpMode[] OpMode { get; set; }

        /// <summary>
        /// These flags are always written, as true or false.
        /// </summary>
        [XmlAttribute]
        public bool UnknownFRMW { get; set; }

        [XmlAttribute]
        public bool Unknown64Bit { get; set; }

        [XmlAttribute]
        public bool ExternalRefClock { get; set; }

        /// <summary>
        /// Written only while PotentialReferenceClockSpecified is true.
        /// </summary>
        [XmlAttribute]
        public bool PotentialReferenceClock { get; set; }

        [XmlIgnore]
        public bool PotentialReferenceClockSpecified { get; set; }

        [XmlAttribute]
        public bool TimeLoopControlOnly { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpMode
    {
        public string Name { get; set; }

        public string Desc { get; set; }

        public string AssignActivate { get; set; }

        public DeviceTypeDCOpModeCycleTimeSync0 CycleTimeSync0 { get; set; }

        public DeviceTypeDCOpModeShiftTimeSync0 ShiftTimeSync0 { get; set; }

        public DeviceTypeDCOpModeShiftTimeSync1 ShiftTimeSync1 { get; set; }

        public DeviceTypeDCOpModeCycleTimeSync1 CycleTimeSync1 { get; set; }

        [XmlElement("Sm")]
        public DeviceTypeDCOpModeSM[] Sm { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpModeCycleTimeSync0
    {
        /// <summary>
        /// Factor appears only when FactorSpecified is true. The time itself is the element text
        /// and is written whenever the element exists.
        /// </summary>
        [XmlAttribute]
        public int Factor { get; set; }

        [XmlIgnore]
        public bool FactorSpecified { get; set; }

        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpModeCycleTimeSync1
    {
        [XmlAttribute]
        public int Factor { get; set; }

        [XmlIgnore]
        public bool FactorSpecified { get; set; }

        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpModeShiftTimeSync0
    {
        [XmlAttribute]
        public int Factor { get; set; }

        [XmlIgnore]
        public bool FactorSpecified { get; set; }

        /// <summary>
        /// Input has no Specified flag and is written on every ShiftTimeSync element.
        /// </summary>
        [XmlAttribute]
        public bool Input { get; set; }

        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpModeShiftTimeSync1
    {
        [XmlAttribute]
        public int Factor { get; set; }

        [XmlIgnore]
        public bool FactorSpecified { get; set; }

        [XmlAttribute]
        public bool Input { get; set; }

        [XmlText]
        public int Value { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpModeSM
    {
        [XmlElement("Pdo")]
        public DeviceTypeDCOpModeSMPdo[] Pdo { get; set; }

        [XmlAttribute]
        public int No { get; set; }
    }

    [Serializable]
    public class DeviceTypeDCOpModeSMPdo
    {
        /// <summary>
        /// OSFac is written only while OSFacSpecified is true.
        /// </summary>
        [XmlAttribute]
        public int OSFac { get; set; }

        [XmlIgnore]
        public bool OSFacSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    #endregion

    #region Slots and modules

    [Serializable]
    public class DeviceTypeSlots
    {
        [XmlElement("Slot")]
        public SlotType[] Slot { get; set; }

        [XmlElement("SlotGroupData")]
        public DeviceTypeSlotsSlotGroupData[] SlotGroupData { get; set; }

        [XmlElement("ModulePdoGroup")]
        public DeviceTypeSlotsModulePdoGroup[] ModulePdoGroup { get; set; }

        /// <summary>
        /// Counts and increments are kept as text and are not parsed here.
        /// </summary>
        [XmlAttribute]
        public string MaxSlotCount { get; set; }

        [XmlAttribute]
        public string MaxSlotGroupCount { get; set; }

        [XmlAttribute]
        public string SlotPdoIncrement { get; set; }

        [XmlAttribute]
        public string SlotGroupPdoIncrement { get; set; }

        [XmlAttribute]
        public string SlotIndexIncrement { get; set; }

        [XmlAttribute]
        public string SlotGroupIndexIncrement { get; set; }

        /// <summary>
        /// DownloadModuleIdentList is always written, while DownloadModuleAddressList appears only
        /// with its Specified flag.
        /// </summary>
        [XmlAttribute]
        public bool DownloadModuleIdentList { get; set; }

        [XmlAttribute]
        public bool DownloadModuleAddressList { get; set; }

        [XmlIgnore]
        public bool DownloadModuleAddressListSpecified { get; set; }

        [XmlAttribute]
        public string DownloadModuleListTransition { get; set; }
    }

    [Serializable]
    public class DeviceTypeSlotsSlotGroupData
    {
        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        /// <summary>
        /// Only a byte[] is accepted here, and it is written as ImageData16x14 in hex.
        /// </summary>
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        public object Item { get; set; }

        [XmlAttribute]
        public string SlotGroup { get; set; }
    }

    [Serializable]
    public class DeviceTypeSlotsModulePdoGroup
    {
        /// <summary>
        /// Alignment is written only while AlignmentSpecified is true.
        /// </summary>
        [XmlAttribute]
        public int Alignment { get; set; }

        [XmlIgnore]
        public bool AlignmentSpecified { get; set; }

        [XmlAttribute]
        public string RxPdo { get; set; }

        [XmlAttribute]
        public string TxPdo { get; set; }
    }

    [Serializable]
    public class SlotType
    {
        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        /// <summary>
        /// The runtime type picks the element name: SlotTypeModuleClass is written as ModuleClass
        /// and SlotTypeModuleIdent as ModuleIdent. No choice identifier is needed, and an entry of
        /// any other type fails serialization.
        /// </summary>
        [XmlElement("ModuleClass", typeof(SlotTypeModuleClass))]
        [XmlElement("ModuleIdent", typeof(SlotTypeModuleIdent))]
        public object[] Items { get; set; }

        /// <summary>
        /// Same pairing as on the device: ItemElementName must name the element that matches the
        /// type of Item.
        /// </summary>
        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType4 ItemElementName { get; set; }

        [XmlAttribute]
        public string SlotGroup { get; set; }

        [XmlAttribute]
        public string MinInstances { get; set; }

        [XmlAttribute]
        public string MaxInstances { get; set; }

        [XmlAttribute]
        public string SlotPdoIncrement { get; set; }

        [XmlAttribute]
        public string SlotGroupPdoIncrement { get; set; }

        [XmlAttribute]
        public string SlotIndexIncrement { get; set; }

        [XmlAttribute]
        public string SlotGroupIndexIncrement { get; set; }

        /// <summary>
        /// Written only while TreeViewSpecified is true. On reading, the text must match a member
        /// name exactly.
        /// </summary>
        [XmlAttribute]
        public SlotTypeTreeView TreeView { get; set; }

        [XmlIgnore]
        public bool TreeViewSpecified { get; set; }
    }

    public enum SlotTypeTreeView
    {
        NoTreeview,
        GroupType2,
        GroupType4,
        GroupType5
    }

    /// <summary>
    /// Each choice enum serves one property, and its member names must equal the element names in
    /// that property's XmlElement attributes.
    /// </summary>
    public enum ItemChoiceType3
    {
        Image16x14,
        ImageData16x14
    }

    public enum ItemChoiceType4
    {
        Image16x14,
        ImageData16x14
    }

    [Serializable]
    public class SlotTypeModuleClass
    {
        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        /// <summary>
        /// ItemElementName must name the element that matches the type of Item.
        /// </summary>
        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType3 ItemElementName { get; set; }

        [XmlAttribute]
        public string VendorId { get; set; }

        [XmlAttribute]
        public string Class { get; set; }
    }

    [Serializable]
    public class SlotTypeModuleIdent
    {
        [XmlAttribute]
        public string Default { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class EtherCATInfoDescriptionsModule
    {
        public ModuleTypeType Type { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        [XmlElement("RxPdo")]
        public PdoType[] RxPdo { get; set; }

        [XmlElement("TxPdo")]
        public PdoType[] TxPdo { get; set; }

        [XmlElement("SafetyParaMapping")]
        public PdoType[] SafetyParaMapping { get; set; }

        public ModuleTypeMailbox Mailbox { get; set; }

        public ProfileType Profile { get; set; }

        public string DcOpModeName { get; set; }

        /// <summary>
        /// ItemElementName must name the element that matches the type of Item.
        /// </summary>
        [XmlElement("Image16x14", typeof(string))]
        [XmlElement("ImageData16x14", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType1 ItemElementName { get; set; }

        [XmlAttribute]
        public string Crc32 { get; set; }

        [XmlAttribute]
        public string ModulesFilename { get; set; }
    }

    public enum ItemChoiceType1
    {
        Image16x14,
        ImageData16x14
    }

    [Serializable]
    public class ModuleTypeType
    {
        [XmlAttribute]
        public string ModuleIdent { get; set; }

        [XmlAttribute]
        public string ModuleClass { get; set; }

        [XmlAttribute]
        public int ModulePdoGroup { get; set; }

        /// <summary>
        /// Written only while SRA_ParameterSupportedSpecified is true.
        /// </summary>
        [XmlAttribute]
        public bool SRA_ParameterSupported { get; set; }

        [XmlIgnore]
        public bool SRA_ParameterSupportedSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class ModuleTypeMailbox
    {
        public ModuleTypeMailboxCoE CoE { get; set; }
    }

    [Serializable]
    public class ModuleTypeMailboxCoE
    {
        [XmlElement("InitCmd")]
        public ModuleTypeMailboxCoEInitCmd[] InitCmd { get; set; }
    }

    [Serializable]
    public class ModuleTypeMailboxCoEInitCmd
    {
        [XmlElement("Transition")]
        public ModuleTypeMailboxCoEInitCmdTransition[] Transition { get; set; }

        /// <summary>
        /// Here Index carries DependOnSlot and DependOnSlotGroup as attributes, whereas the
        /// device-level CoE command keeps Index as plain text.
        /// </summary>
        public ModuleTypeMailboxCoEInitCmdIndex Index { get; set; }

        public string SubIndex { get; set; }

        public ModuleTypeMailboxCoEInitCmdData Data { get; set; }

        public string Comment { get; set; }

        [XmlAttribute]
        public bool Fixed { get; set; }

        [XmlAttribute]
        public bool CompleteAccess { get; set; }
    }

    [Serializable]
    public class ModuleTypeMailboxCoEInitCmdIndex
    {
        /// <summary>
        /// Both flags have no Specified companion and are always written, as false when unset.
        /// </summary>
        [XmlAttribute]
        public bool DependOnSlot { get; set; }

        [XmlAttribute]
        public bool DependOnSlotGroup { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class ModuleTypeMailboxCoEInitCmdData
    {
        [XmlText(DataType = "hexBinary")]
        public byte[] Value { get; set; }
    }

    public enum ModuleTypeMailboxCoEInitCmdTransition
    {
        IP,
        PS,
        SP,
        SO,
        OS,
        OP
    }

    #endregion

    #region Process data

    [Serializable]
    public class PdoType
    {
        public PdoTypeIndex Index { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        [XmlElement("Exclude")]
        public PdoTypeExclude[] Exclude { get; set; }

        [XmlElement("Entry")]
        public PdoTypeEntry[] Entry { get; set; }

        /// <summary>
        /// Each excluded number is a separate ExcludedSm element holding a decimal integer.
        /// </summary>
        [XmlElement("ExcludedSm")]
        public int[] ExcludedSm { get; set; }

        [XmlAttribute]
        public bool Fixed { get; set; }

        [XmlIgnore]
        public bool FixedSpecified { get; set; }

        [XmlAttribute]
        public bool Mandatory { get; set; }

        [XmlIgnore]
        public bool MandatorySpecified { get; set; }

        [XmlAttribute]
        public bool Virtual { get; set; }

        [XmlIgnore]
        public bool VirtualSpecified { get; set; }

        /// <summary>
        /// Sm, Su, OSFac and OSIndexInc are each written only while their Specified flag is true,
        /// so a value of 0 stays distinct from absence.
        /// </summary>
        [XmlAttribute]
        public int Sm { get; set; }

        [XmlIgnore]
        public bool SmSpecified { get; set; }

        [XmlAttribute]
        public int Su { get; set; }

        [XmlIgnore]
        public bool SuSpecified { get; set; }

        [XmlAttribute]
        public int OSFac { get; set; }

        [XmlIgnore]
        public bool OSFacSpecified { get; set; }

        [XmlAttribute]
        public int OSIndexInc { get; set; }

        [XmlIgnore]
        public bool OSIndexIncSpecified { get; set; }

        [XmlAttribute]
        public bool SRA_Parameter { get; set; }

        [XmlIgnore]
        public bool SRA_ParameterSpecified { get; set; }

        [XmlAttribute]
        public string SafetyPdoType { get; set; }

        [XmlAttribute]
        public int SafetyConnNumber { get; set; }

        [XmlIgnore]
        public bool SafetyConnNumberSpecified { get; set; }

        /// <summary>
        /// There is no Specified flag, so every Pdo element carries OverwrittenByModule, written as
        /// false when unset.
        /// </summary>
        [XmlAttribute]
        public bool OverwrittenByModule { get; set; }
    }

    [Serializable]
    public class PdoTypeIndex
    {
        [XmlAttribute]
        public bool DependOnSlot { get; set; }

        [XmlAttribute]
        public bool DependOnSlotGroup { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class PdoTypeExclude
    {
        [XmlAttribute]
        public bool DependOnSlot { get; set; }

        [XmlAttribute]
        public bool DependOnSlotGroup { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class PdoTypeEntry
    {
        public EntryTypeIndex Index { get; set; }

        public string SubIndex { get; set; }

        /// <summary>
        /// BitLen is an int element and is always written, as 0 when unset.
        /// </summary>
        public int BitLen { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        public string Comment { get; set; }

        public EntryTypeDataType DataType { get; set; }

        [XmlAttribute]
        public bool Fixed { get; set; }

        [XmlIgnore]
        public bool FixedSpecified { get; set; }
    }

    [Serializable]
    public class EntryTypeIndex
    {
        [XmlAttribute]
        public bool DependOnSlot { get; set; }

        [XmlAttribute]
        public bool DependOnSlotGroup { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class EntryTypeDataType
    {
        /// <summary>
        /// DScale and SwapData are written only when their Specified flags are true.
        /// </summary>
        [XmlAttribute]
        public EntryTypeDataTypeDScale DScale { get; set; }

        [XmlIgnore]
        public bool DScaleSpecified { get; set; }

        [XmlAttribute]
        public EntryTypeDataTypeSwapData SwapData { get; set; }

        [XmlIgnore]
        public bool SwapDataSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public enum EntryTypeDataTypeDScale
    {
        /// <summary>
        /// The XML text differs from the member name: "+/-10" reads as Item1010 and "4-20" as
        /// Item420.
        /// </summary>
        [XmlEnum("+/-10")]
        Item1010,
        [XmlEnum("0-10")]
        Item010,
        [XmlEnum("0-20")]
        Item020,
        [XmlEnum("4-20")]
        Item420
    }

    public enum EntryTypeDataTypeSwapData
    {
        /// <summary>
        /// The XML text is "1", "2" and "3", while the numeric enum values are 0, 1 and 2. Casting
        /// a number to this enum is therefore off by one from the attribute text.
        /// </summary>
        [XmlEnum("1")]
        Byte,
        [XmlEnum("2")]
        Word,
        [XmlEnum("3")]
        DWord
    }

    #endregion

    #region Profile and object dictionary

    /// <summary>
    /// XmlInclude lets a DeviceTypeProfile held in a ProfileType property, such as a module's
    /// Profile, be written with an xsi:type attribute instead of failing.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DeviceTypeProfile))]
    public class ProfileType
    {
        /// <summary>
        /// ProfileNo and AddInfo are written only when their Specified flags are set.
        /// </summary>
        public int ProfileNo { get; set; }

        [XmlIgnore]
        public bool ProfileNoSpecified { get; set; }

        public int AddInfo { get; set; }

        [XmlIgnore]
        public bool AddInfoSpecified { get; set; }

        /// <summary>
        /// An int entry is written as ChannelCount and a ProfileTypeChannelInfo as ChannelInfo;
        /// both kinds can be mixed in one array.
        /// </summary>
        [XmlElement("ChannelCount", typeof(int))]
        [XmlElement("ChannelInfo", typeof(ProfileTypeChannelInfo))]
        public object[] Items { get; set; }

        /// <summary>
        /// A DictionaryType is written as Dictionary and a string as DictionaryFile.
        /// </summary>
        [XmlElement("Dictionary", typeof(DictionaryType))]
        [XmlElement("DictionaryFile", typeof(string))]
        public object Item { get; set; }

        [XmlElement("DiagMessages", typeof(DiagnosticsType))]
        public object[] Items1 { get; set; }

        /// <summary>
        /// The profile kept as XML text, when it was taken over unconverted.
        /// </summary>
        public object ProfileXml { get; set; }
    }

    [Serializable]
    public class ProfileTypeChannelInfo
    {
        /// <summary>
        /// Unlike in ProfileType, ProfileNo here has no Specified flag and is always written.
        /// </summary>
        public int ProfileNo { get; set; }

        public int AddInfo { get; set; }

        [XmlIgnore]
        public bool AddInfoSpecified { get; set; }

        [XmlElement("DisplayName")]
        public NameType[] DisplayName { get; set; }
    }

    [Serializable]
    public class DiagnosticsType
    {
        [XmlElement("DiagMessage")]
        public DiagnosticsTypeDiagMessage[] DiagMessage { get; set; }
    }

    [Serializable]
    public class DiagnosticsTypeDiagMessage
    {
        public string TextId { get; set; }

        [XmlElement("MessageText")]
        public NameType[] MessageText { get; set; }
    }

    [Serializable]
    public class DictionaryType
    {
        /// <summary>
        /// Each list is wrapped: a DataTypes element holds the DataType children and an Objects
        /// element holds the Object children.
        /// </summary>
        [XmlArrayItem("DataType", IsNullable = false)]
        public DataTypeType[] DataTypes { get; set; }

        [XmlArrayItem("Object", IsNullable = false)]
        public ObjectType[] Objects { get; set; }
    }

    [Serializable]
    public class DataTypeType
    {
        public string Name { get; set; }

        public string BaseType { get; set; }

        public int BitSize { get; set; }

        [XmlElement("ArrayInfo", typeof(ArrayInfoType))]
        [XmlElement("EnumInfo", typeof(EnumInfoType))]
        [XmlElement("SubItem", typeof(SubItemType))]
        public object[] Items { get; set; }

        /// <summary>
        /// Written as a Properties wrapper with one Property child per entry.
        /// </summary>
        [XmlArrayItem("Property", IsNullable = false)]
        public PropertyType[] Properties { get; set; }
    }

    [Serializable]
    public class ArrayInfoType
    {
        public string LBound { get; set; }

        public string Elements { get; set; }
    }

    [Serializable]
    public class EnumInfoType
    {
        [XmlElement("Text")]
        public NameType[] Text { get; set; }

        public string Enum { get; set; }
    }

    [Serializable]
    public class SubItemType
    {
        public string SubIdx { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public int BitSize { get; set; }

        public int BitOffs { get; set; }

        public SubItemTypeFlags Flags { get; set; }
    }

    [Serializable]
    public class ObjectType
    {
        public ObjectTypeIndex Index { get; set; }

        [XmlElement("Name")]
        public NameType[] Name { get; set; }

        public string Type { get; set; }

        public int BitSize { get; set; }

        public ObjectInfoType Info { get; set; }

        public ObjectTypeFlags Flags { get; set; }
    }

    [Serializable]
    public class ObjectTypeIndex
    {
        [XmlAttribute]
        public bool DependOnSlot { get; set; }

        [XmlAttribute]
        public bool DependOnSlotGroup { get; set; }

        [XmlAttribute]
        public bool OverwrittenByModule { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class ObjectInfoType
    {
        public string DisplayName { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Four of these elements share type string and three share byte[], so the element name
        /// comes from ItemsElementName, not from the type. For example, Items {"0", "100"} with
        /// ItemsElementName {MinValue, MaxValue} writes a MinValue element with 0, then a MaxValue
        /// element with 100.
        /// </summary>
        [XmlElement("DefaultData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("DefaultString", typeof(string))]
        [XmlElement("DefaultValue", typeof(string))]
        [XmlElement("MaxData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("MaxValue", typeof(string))]
        [XmlElement("MinData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("MinValue", typeof(string))]
        [XmlElement("SubItem", typeof(ObjectInfoTypeSubItem))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        /// <summary>
        /// Must have the same length and order as Items; entry i names the element written for
        /// Items[i], and reading fills it the same way.
        /// </summary>
        [XmlIgnore]
        public ItemsChoiceType1[] ItemsElementName { get; set; }
    }

    public enum ItemsChoiceType1
    {
        DefaultData,
        DefaultString,
        DefaultValue,
        MaxData,
        MaxValue,
        MinData,
        MinValue,
        SubItem
    }

    [Serializable]
    public class ObjectInfoTypeSubItem
    {
        public string Name { get; set; }

        public ObjectInfoType Info { get; set; }
    }

    [Serializable]
    public class ObjectTypeFlags
    {
        /// <summary>
        /// Access is written whenever it is not null. The enum elements below are written only when
        /// their Specified flags are true, since an enum element would otherwise always appear.
        /// </summary>
        public ObjectTypeFlagsAccess Access { get; set; }

        public ObjectTypeFlagsCategory Category { get; set; }

        [XmlIgnore]
        public bool CategorySpecified { get; set; }

        public ObjectTypeFlagsPdoMapping PdoMapping { get; set; }

        [XmlIgnore]
        public bool PdoMappingSpecified { get; set; }

        public ObjectTypeFlagsSafetyMapping SafetyMapping { get; set; }

        [XmlIgnore]
        public bool SafetyMappingSpecified { get; set; }

        public ObjectTypeFlagsSdoAccess SdoAccess { get; set; }

        [XmlIgnore]
        public bool SdoAccessSpecified { get; set; }

        public string Attribute { get; set; }

        /// <summary>
        /// Backup and Setting are written only with their Specified flags, so 0 stays distinct from
        /// absence.
        /// </summary>
        public int Backup { get; set; }

        [XmlIgnore]
        public bool BackupSpecified { get; set; }

        public int Setting { get; set; }

        [XmlIgnore]
        public bool SettingSpecified { get; set; }
    }

    [Serializable]
    public class ObjectTypeFlagsAccess
    {
        [XmlAttribute]
        public AccessTypeReadRestrictions ReadRestrictions { get; set; }

        [XmlAttribute]
        public AccessTypeWriteRestrictions WriteRestrictions { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public class SubItemTypeFlags
    {
        public SubItemTypeFlagsAccess Access { get; set; }

        public SubItemTypeFlagsCategory Category { get; set; }

        [XmlIgnore]
        public bool CategorySpecified { get; set; }

        public SubItemTypeFlagsPdoMapping PdoMapping { get; set; }

        [XmlIgnore]
        public bool PdoMappingSpecified { get; set; }

        public SubItemTypeFlagsSafetyMapping SafetyMapping { get; set; }

        [XmlIgnore]
        public bool SafetyMappingSpecified { get; set; }

        public string Attribute { get; set; }

        public int Backup { get; set; }

        [XmlIgnore]
        public bool BackupSpecified { get; set; }

        public int Setting { get; set; }

        [XmlIgnore]
        public bool SettingSpecified { get; set; }
    }

    [Serializable]
    public class SubItemTypeFlagsAccess
    {
        [XmlAttribute]
        public AccessTypeReadRestrictions ReadRestrictions { get; set; }

        [XmlAttribute]
        public AccessTypeWriteRestrictions WriteRestrictions { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public enum AccessTypeReadRestrictions
    {
        NoRestriction,
        /// <summary>
        /// The XML values are state names, for example "PreOP" for _1stParameter and "SafeOP_OP"
        /// for _6thParameter. NoRestriction is written under its own name.
        /// </summary>
        [XmlEnum("PreOP")]
        _1stParameter,
        [XmlEnum("SafeOP")]
        _2ndParameter,
        [XmlEnum("OP")]
        _3rdParameter,
        [XmlEnum("PreOP_SafeOP")]
        _4thParameter,
        [XmlEnum("PreOP_OP")]
        _5thParameter,
        [XmlEnum("SafeOP_OP")]
        _6thParameter
    }

    public enum AccessTypeWriteRestrictions
    {
        NoRestriction,
        [XmlEnum("PreOP")]
        _1stParameter,
        [XmlEnum("SafeOP")]
        _2ndParameter,
        [XmlEnum("OP")]
        _3rdParameter,
        [XmlEnum("PreOP_SafeOP")]
        _4thParameter,
        [XmlEnum("PreOP_OP")]
        _5thParameter,
        [XmlEnum("SafeOP_OP")]
        _6thParameter
    }

    public enum ObjectTypeFlagsCategory
    {
        /// <summary>
        /// In the file these are the single letters "m", "o" and "c".
        /// </summary>
        [XmlEnum("m")]
        Mandatory,
        [XmlEnum("o")]
        Optional,
        [XmlEnum("c")]
        Conditional
    }

    public enum SubItemTypeFlagsCategory
    {
        [XmlEnum("m")]
        Mandatory,
        [XmlEnum("o")]
        Optional,
        [XmlEnum("c")]
        Conditional
    }

    public enum ObjectTypeFlagsPdoMapping
    {
        /// <summary>
        /// Case and letter order both matter: "TR" reads as All and "RT" as Both, and "t" reads as
        /// InitializedByTxpdo, not Txpdo.
        /// </summary>
        [XmlEnum("T")]
        Txpdo,
        [XmlEnum("R")]
        Rxpdo,
        [XmlEnum("TR")]
        All,
        [XmlEnum("RT")]
        Both,
        [XmlEnum("t")]
        InitializedByTxpdo,
        [XmlEnum("r")]
        InitializedByRxpdo,
        [XmlEnum("tr")]
        InitializedByAll,
        [XmlEnum("rt")]
        InitializedByBoth
    }

    public enum SubItemTypeFlagsPdoMapping
    {
        [XmlEnum("T")]
        Txpdo,
        [XmlEnum("R")]
        Rxpdo,
        [XmlEnum("TR")]
        All,
        [XmlEnum("RT")]
        Both,
        [XmlEnum("t")]
        InitializedByTxpdo,
        [XmlEnum("r")]
        InitializedByRxpdo,
        [XmlEnum("tr")]
        InitializedByAll,
        [XmlEnum("rt")]
        InitializedByBoth
    }

    public enum ObjectTypeFlagsSafetyMapping
    {
        /// <summary>
        /// Case selects the member: "si" is Allowed and "SI" is AllowedSrcMapping.
        /// </summary>
        [XmlEnum("si")]
        Allowed,
        [XmlEnum("SI")]
        AllowedSrcMapping,
        [XmlEnum("so")]
        Forbidden,
        [XmlEnum("SO")]
        ForbiddenSrcMapping,
        [XmlEnum("sio")]
        SrcMappingOnly,
        [XmlEnum("SIO")]
        xSRCMappingOnly,
        [XmlEnum("sp")]
        xSRCforbidden,
        [XmlEnum("SP")]
        xSRCforbiddenSrcMapping
    }

    public enum SubItemTypeFlagsSafetyMapping
    {
        [XmlEnum("si")]
        Allowed,
        [XmlEnum("SI")]
        AllowedSrcMapping,
        [XmlEnum("so")]
        Forbidden,
        [XmlEnum("SO")]
        ForbiddenSrcMapping,
        [XmlEnum("sio")]
        SrcMappingOnly,
        [XmlEnum("SIO")]
        xSRCMappingOnly,
        [XmlEnum("sp")]
        xSRCforbidden,
        [XmlEnum("SP")]
        xSRCforbiddenSrcMapping
    }

    public enum ObjectTypeFlagsSdoAccess
    {
        /// <summary>
        /// Array is written as "CompleteAccess" and Single as "SubIndexAccess"; RecordItem has no
        /// XmlEnum and uses its own name.
        /// </summary>
        [XmlEnum("CompleteAccess")]
        Array,
        [XmlEnum("SubIndexAccess")]
        Single,
        RecordItem
    }

    #endregion

    #region Eeprom

    [Serializable]
    public class DeviceTypeEeprom
    {
        /// <summary>
        /// BootStrap, ConfigData and Data all hold byte[], so ItemsElementName must run parallel to
        /// Items to say which element each entry becomes.
        /// </summary>
        [XmlElement("BootStrap", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("ByteSize", typeof(int))]
        [XmlElement("Category", typeof(EepromTypeCategory))]
        [XmlElement("ConfigData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("Data", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName { get; set; }

        [XmlAttribute]
        public bool AssignToPdi { get; set; }
    }

    public enum ItemsChoiceType2
    {
        BootStrap,
        ByteSize,
        /// <summary>
        /// Maps the element name Category to this member; the choice enum needs a member for every
        /// element listed on Items.
        /// </summary>
        [XmlEnum("Category")]
        CategoryItem,
        ConfigData,
        Data
    }

    [Serializable]
    public class EepromTypeCategory
    {
        /// <summary>
        /// The number is the text of a CatNo element; a null CatNo leaves the element out.
        /// </summary>
        public EepromTypeCategoryCatNo CatNo { get; set; }

        /// <summary>
        /// ItemElementName must agree with the runtime type of Item. DataUint needs a ushort and
        /// DataUdint a uint, so an int value matches neither.
        /// </summary>
        [XmlElement("Data", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("DataString", typeof(string))]
        [XmlElement("DataUint", typeof(ushort))]
        [XmlElement("DataUdint", typeof(uint))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType5 ItemElementName { get; set; }
    }

    [Serializable]
    public class EepromTypeCategoryCatNo
    {
        [XmlText]
        public int Value { get; set; }
    }

    public enum ItemChoiceType5
    {
        /// <summary>
        /// The element Data maps to DataBlob and DataUdint to Dataudint through these XmlEnum
        /// names.
        /// </summary>
        [XmlEnum("Data")]
        DataBlob,
        DataString,
        DataUint,
        [XmlEnum("DataUdint")]
        Dataudint
    }

    #endregion
}
