using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

// The slave description (ESI) of one device as the engine edits it: identity, information,
// process data, mailbox, slots and modules. EniImport converts it from and to the ESI schema
// classes (EcEniEngine.Xsd.Generated).
namespace EcEniEngine.Xml.Esi
{
    #region Base types

    /// <summary>
    /// The engine instance the ESI descriptions are read with.
    /// </summary>
    public class EcEsiEngineApp
    {
    }

    /// <summary>
    /// The device the slave descriptions are built for.
    /// </summary>
    public class EcEsiConfigDevice
    {
        public EcEsiEngineApp Engine { get; private set; }

        /// <summary>
        /// Each device built this way gets its own new engine instance, so no engine is shared with
        /// other devices.
        /// </summary>
        public EcEsiConfigDevice()
            : this(new EcEsiEngineApp())
        {
        }

        public EcEsiConfigDevice(EcEsiEngineApp engine)
        {
            Engine = engine;
        }
    }

    /// <summary>
    /// A text given in several languages, keyed by language id.
    /// </summary>
    public class EcEsiText
    {
        public class Language
        {
            public int LcId { get; set; }

            public string Text { get; set; }
        }

        /// <summary>
        /// Language id of the texts that are given without one.
        /// </summary>
        public const int DefaultLcId = 1033;

        /// <summary>
        /// Never null and never replaced, only its content changes. Entries keep the order they
        /// were added in, and Get relies on that order when the default language is missing.
        /// </summary>
        public List<Language> Languages { get; private set; }

        public EcEsiText()
        {
            Languages = new List<Language>();
        }

        /// <summary>
        /// Sets the text of the language; a later text of the same language replaces the earlier
        /// one.
        /// </summary>
        public void Set(string text, string lcId)
        {
            int id;
            // A null, empty or non-numeric lcId falls back to DefaultLcId. NumberStyles.Integer
            // also accepts surrounding spaces and a sign, so " 1031 " is stored as id 1031.
            if (!int.TryParse(lcId, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                id = DefaultLcId;
            }
            // There is at most one entry per language id. For example, Set("a", "1031") then
            // Set("b", null) gives two entries, 1031 and DefaultLcId, and a following Set("c",
            // "x") replaces "b" because "x" also falls back to DefaultLcId.
            Language language = Languages.FirstOrDefault(l => l.LcId == id);
            if (language == null)
            {
                Languages.Add(new Language { LcId = id, Text = text });
            }
            else
            {
                // The entry is changed in place, so a Language object a caller already holds sees
                // the new text.
                language.Text = text;
            }
        }

        /// <summary>
        /// The text of the default language, else the first text; null without texts.
        /// </summary>
        public static string Get(EcEsiText text)
        {
            // A null EcEsiText gives null, so the implicit conversion to string accepts null as
            // well.
            if (text == null || text.Languages.Count == 0)
            {
                return null;
            }
            // The default language wins wherever it stands in the list; otherwise the entry added
            // first is used. With entries 1031 "a" and 1033 "b" the result is "b"; with only 1031
            // "a" and 1036 "c" it is "a".
            Language language = text.Languages.FirstOrDefault(l => l.LcId == DefaultLcId) ?? text.Languages[0];
            return language.Text;
        }

        public static implicit operator string(EcEsiText text)
        {
            return Get(text);
        }

        public static implicit operator EcEsiText(string text)
        {
            // A null string stays null rather than becoming an EcEsiText without languages; any
            // other string becomes the text of DefaultLcId.
            if (text == null)
            {
                return null;
            }
            var esiText = new EcEsiText();
            esiText.Set(text, null);
            return esiText;
        }

        /// <summary>
        /// Returns null when there are no texts, not an empty string.
        /// </summary>
        public override string ToString()
        {
            return Get(this);
        }
    }

    public enum EcEsiTransitionType
    {
        None,
        I,
        IP,
        PS,
        SP,
        SO,
        OS,
        OP,
        PO
    }

    public enum EcEsiVersionCheckType
    {
        None,
        Equal,
        EqualOrGreater,
        LowWordEqual,
        LowWordEqualOrGreater,
        HighWordEqual,
        HighWordEqualOrGreater
    }

    #endregion

    #region Slave

    public class EcEsiConfigSlave
    {
        public class SlaveId
        {
            public uint VendorId { get; set; }

            public EcEsiText VendorName { get; set; }

            public string EsiFileName { get; set; }
        }

        public EcEsiConfigDevice Device { get; private set; }

        public SlaveId Id { get; private set; }

        public EcEsiInfoSlave Information { get; private set; }

        public EcEsiConfigSlave(EcEsiConfigDevice device)
        {
            Device = device;
            Id = new SlaveId();
            // Information receives this slave as its owner, so Information.Slave points back to
            // the slave that created it.
            Information = new EcEsiInfoSlave(this);
        }
    }

    /// <summary>
    /// What the description says about the device.
    /// </summary>
    public class EcEsiInfoSlave
    {
        public enum CurrentTypes
        {
            None,
            NotApplicable,
            Low,
            High
        }

        public class Port
        {
            public string Type { get; set; }

            public string Label { get; set; }

            public double MaxCurrentUp { get; set; }

            public double MaxCurrentUs { get; set; }

            public double ResistanceUp { get; set; }

            public double ResistanceUs { get; set; }
        }

        public EcEsiConfigSlave Slave { get; private set; }

        public string Type { get; set; }

        public EcEsiText Name { get; set; }

        public EcEsiText Url { get; set; }

        public string Physics { get; set; }

        public uint ProductCode { get; set; }

        public uint? RevisionNo { get; set; }

        public uint SerialNo { get; set; }

        public bool CheckProductCode { get; set; }

        public EcEsiVersionCheckType CheckRevisionNo { get; set; }

        public bool CheckSerialNo { get; set; }

        public uint ModulePdoGroup { get; set; }

        public bool UseLrdLwr { get; set; }

        public byte[] IconAsBytes { get; set; }

        public bool IsSci { get; set; }

        public EcEsiText SciName { get; set; }

        public List<EcEsiInfoSubDevice> SubDevices { get; private set; }

        public bool Invisible { get; set; }

        public uint? Crc32 { get; set; }

        public EcEsiInfo Info { get; set; }

        public List<EcEsiInfoSyncUnit> SyncUnits { get; private set; }

        public XmlDocument VendorSpecific { get; set; }

        public List<EcEsiInfoProfile> Profiles { get; private set; }

        /// <summary>
        /// Null when the description has no profile.
        /// </summary>
        public EcEsiInfoProfile FirstProfile
        {
            get { return Profiles.FirstOrDefault(); }
        }

        public List<EcEsiInfoFmmu> Fmmus { get; private set; }

        public List<EcEsiInfoSyncManager> SyncManagers { get; private set; }

        public List<EcEsiInfoPdo> OutputPdos { get; private set; }

        public List<EcEsiInfoPdo> InputPdos { get; private set; }

        public EcEsiInfoMailbox Mailbox { get; set; }

        public EcEsiInfoSlotList Slots { get; set; }

        /// <summary>
        /// The module files the description refers to, each with its module types.
        /// </summary>
        public EcEsiInfoReferenceList InfoReferenceList { get; set; }

        /// <summary>
        /// The module types known to the description; they are held per file in
        /// InfoReferenceList.
        /// </summary>
        public EcEsiInfoReferenceList ModulesCache
        {
            // This is the same list object as InfoReferenceList, not a copy. Changes made through
            // either property are seen through both, and it is null while InfoReferenceList is
            // null.
            get { return InfoReferenceList; }
        }

        public EcEsiInfoDc Dc { get; set; }

        public EcEsiEsc Esc { get; set; }

        public EcEsiInfoEeprom Eeprom { get; set; }

        /// <summary>
        /// Every list with a private setter starts empty here and is never replaced, so it is never
        /// null. Info, Mailbox, Slots, InfoReferenceList, Dc, Esc, Eeprom and VendorSpecific stay
        /// null until set.
        /// </summary>
        public EcEsiInfoSlave(EcEsiConfigSlave slave)
        {
            Slave = slave;
            SubDevices = new List<EcEsiInfoSubDevice>();
            SyncUnits = new List<EcEsiInfoSyncUnit>();
            Profiles = new List<EcEsiInfoProfile>();
            Fmmus = new List<EcEsiInfoFmmu>();
            SyncManagers = new List<EcEsiInfoSyncManager>();
            OutputPdos = new List<EcEsiInfoPdo>();
            InputPdos = new List<EcEsiInfoPdo>();
        }
    }

    public class EcEsiInfoSubDevice
    {
        public uint? PreviousDevice { get; set; }

        public uint? ProductCode { get; set; }

        public uint? RevisionNo { get; set; }

        public uint? PreviousPortNo { get; set; }
    }

    /// <summary>
    /// The Info part of the description: electrical data, state machine and mailbox timeouts and
    /// the ports.
    /// </summary>
    public class EcEsiInfo
    {
        public int? EbusCurrent { get; set; }

        public bool EtherCatpSupported { get; set; }

        public double WireGauge { get; set; }

        public double WireLength { get; set; }

        public double UserVoltageUs { get; set; }

        public double UserVoltageUp { get; set; }

        public double LoadUs { get; set; }

        public double LoadUp { get; set; }

        public double MinVoltageUp { get; set; }

        public bool PowerSupplyUp { get; set; }

        public double CurrentUp { get; set; }

        public EcEsiInfoSlave.CurrentTypes CurrentTypeUp { get; set; }

        public double MaxCurrentUp { get; set; }

        public bool UpLoadEnable { get; set; }

        public double MinVoltageUs { get; set; }

        public bool PowerSupplyUs { get; set; }

        public double CurrentUs { get; set; }

        public EcEsiInfoSlave.CurrentTypes CurrentTypeUs { get; set; }

        public double MaxCurrentUs { get; set; }

        public bool UsLoadEnable { get; set; }

        public EcEsiInfoStateMachine StateMachine { get; set; }

        public List<EcEsiInfoSlave.Port> Ports { get; private set; }

        public XmlDocument VendorSpecific { get; set; }

        public ushort? IdentificationAdo { get; set; }

        public bool IdentificationReg134 { get; set; }

        public int? MailboxRequestTimeout { get; set; }

        public int? MailboxResponseTimeout { get; set; }

        public EcEsiInfo()
        {
            // Ports starts empty and is never replaced; StateMachine and VendorSpecific stay null
            // until set.
            Ports = new List<EcEsiInfoSlave.Port>();
        }
    }

    public class EcEsiInfoStateMachine
    {
        public EcEsiInfoStateMachineTimeout Timeout { get; set; }
    }

    public class EcEsiInfoStateMachineTimeout
    {
        public uint PreopTimeout { get; set; }

        public uint SafeopOpTimeout { get; set; }

        public uint BackToInitTimeout { get; set; }

        public uint BackToSafeopTimeout { get; set; }
    }

    public class EcEsiInfoSyncUnit
    {
        public EcEsiInfoSlave Parent { get; private set; }

        public bool? SeparateSu { get; set; }

        public bool? SeparateFrame { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Parent is only recorded; the unit is not added to the parent's SyncUnits, so the caller
        /// adds it.
        /// </summary>
        public EcEsiInfoSyncUnit(EcEsiInfoSlave parent)
        {
            Parent = parent;
        }
    }

    public enum EcEsiFmmuType
    {
        Unknown,
        Out,
        In,
        MBoxState
    }

    public class EcEsiInfoFmmu
    {
        public EcEsiFmmuType Type { get; set; }

        public uint? Sm { get; set; }

        public uint? Su { get; set; }
    }

    public enum EcEsiSyncManagerType
    {
        Unknown,
        MBoxOut,
        MBoxIn,
        Out,
        In
    }

    public class EcEsiInfoSyncManager
    {
        public EcEsiSyncManagerType Type { get; set; }

        public uint? DefaultSize { get; set; }

        public uint? MinSize { get; set; }

        public uint? MaxSize { get; set; }

        public bool? Virtual { get; set; }

        public uint StartAddress { get; set; }

        public byte ControlByte { get; set; }

        public bool? Enable { get; set; }

        public bool OpOnly { get; set; }
    }

    public class EcEsiEsc
    {
        public uint? WatchdogMultiplier { get; set; }

        public uint? PdiWatchdog { get; set; }

        public uint? SmWatchdog { get; set; }
    }

    public class EcEsiInfoEeprom
    {
        public class Category
        {
            public uint CatNo { get; set; }

            public byte[] Data { get; set; }

            public string DataString { get; set; }

            public uint? DataUdint { get; set; }

            public ushort? DataUint { get; set; }
        }

        public EcEsiInfoSlave Parent { get; private set; }

        public bool AssignToPdi { get; set; }

        public byte[] Data { get; set; }

        public uint ByteSize { get; set; }

        public byte[] ConfigData { get; set; }

        public byte[] BootStrap { get; set; }

        public List<Category> Categories { get; private set; }

        /// <summary>
        /// Parent is only recorded; this object is not assigned to the parent's Eeprom, so the
        /// caller does that. Categories starts empty and is never replaced.
        /// </summary>
        public EcEsiInfoEeprom(EcEsiInfoSlave parent)
        {
            Parent = parent;
            Categories = new List<Category>();
        }
    }

    #endregion

    #region Process data

    public enum EcEsiPdoType
    {
        Input,
        Output,
        SafetyParaMapping
    }

    public enum EcEsiPdoEntrySwapDataType
    {
        None,
        Byte,
        Word,
        Dword
    }

    public enum EcEsiSafetyPdoType
    {
        None
    }

    public static class EcEsiSafetyPdoTypeHelper
    {
        /// <summary>
        /// For a value without a member name, ToString gives its number as decimal text.
        /// </summary>
        public static string GetName(EcEsiSafetyPdoType type)
        {
            return type.ToString();
        }

        /// <summary>
        /// The type of the given name; an unknown or missing name gives defaultValue.
        /// </summary>
        public static EcEsiSafetyPdoType Parse(EcEsiSafetyPdoType defaultValue, string name)
        {
            EcEsiSafetyPdoType type;
            // Enum.TryParse matches the name case-sensitively here, and a numeric text such as "0"
            // is taken as that number instead of as a name.
            if (string.IsNullOrEmpty(name) || !Enum.TryParse(name, out type))
            {
                return defaultValue;
            }
            return type;
        }
    }

    public class EcEsiInfoPdo
    {
        public EcEsiPdoType Source { get; private set; }

        public EcEsiText Name { get; set; }

        public uint Index { get; set; }

        public bool DependOnSlot { get; set; }

        public bool DependOnSlotGroup { get; set; }

        public bool OverwrittenByModule { get; set; }

        public bool? Fixed { get; set; }

        public bool? Mandatory { get; set; }

        public bool? Virtual { get; set; }

        public uint? Sm { get; set; }

        public uint? Su { get; set; }

        public bool? SraParameter { get; set; }

        public EcEsiSafetyPdoType SafetyPdoType { get; set; }

        public int? SafetyConnNumber { get; set; }

        public List<EcEsiInfoPdoExclude> Exclude { get; set; }

        public int? OsFac { get; set; }

        public int? OsIndexInc { get; set; }

        public List<uint> ExcludedSm { get; set; }

        public List<EcEsiInfoPdoEntry> PdoEntries { get; set; }

        /// <summary>
        /// Source is set once here and cannot change later. Exclude, ExcludedSm and PdoEntries
        /// start empty, but their setters allow replacing them, even with null.
        /// </summary>
        public EcEsiInfoPdo(EcEsiPdoType source)
        {
            Source = source;
            Exclude = new List<EcEsiInfoPdoExclude>();
            ExcludedSm = new List<uint>();
            PdoEntries = new List<EcEsiInfoPdoEntry>();
        }
    }

    public class EcEsiInfoPdoExclude
    {
        public uint Index { get; set; }

        public bool DependOnSlot { get; set; }

        public bool DependOnSlotGroup { get; set; }
    }

    public class EcEsiInfoPdoEntry
    {
        public EcEsiText Name { get; set; }

        public uint Index { get; set; }

        public uint? Subindex { get; set; }

        public bool DependOnSlot { get; set; }

        public bool DependOnSlotGroup { get; set; }

        public uint BitLen { get; set; }

        public string Datatype { get; set; }

        public string DScale { get; set; }

        public EcEsiPdoEntrySwapDataType SwapData { get; set; }

        public bool? Fixed { get; set; }

        public string Comment { get; set; }
    }

    #endregion

    #region Mailbox

    public enum EEsiEoeFrameType
    {
    }

    public class EcEsiInfoMailbox
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public bool? DataLinkLayer { get; set; }

        public EcEsiInfoMailboxAoe Aoe { get; set; }

        public EcEsiInfoMailboxEoe Eoe { get; set; }

        public EcEsiInfoMailboxCoe Coe { get; set; }

        public EcEsiInfoMailboxSoe Soe { get; set; }

        public EcEsiInfoMailboxFoe Foe { get; set; }

        public EcEsiInfoMailboxVoe Voe { get; set; }

        /// <summary>
        /// None of the protocol parts is created here, so each stays null until it is set. The
        /// parts are given the slave itself, not this mailbox.
        /// </summary>
        public EcEsiInfoMailbox(EcEsiConfigSlave slave)
        {
            Slave = slave;
        }
    }

    public class EcEsiInfoMailboxAoe
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public bool AdsRouter { get; set; }

        public bool GenerateOwnNetId { get; set; }

        public bool InitializeOwnNetId { get; set; }

        public List<EcEsiInfoAoeInitCommand> AoEInitCommands { get; set; }

        public EcEsiInfoMailboxAoe(EcEsiConfigSlave slave)
        {
            Slave = slave;
            // AoEInitCommands starts empty, but its setter allows replacing it.
            AoEInitCommands = new List<EcEsiInfoAoeInitCommand>();
        }
    }

    public class EcEsiInfoMailboxEoe
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public bool IpAddressAssigned { get; set; }

        public bool VirtualMacAddressAssigned { get; set; }

        public bool TimeStampSupported { get; set; }

        public List<EcEsiInfoEoeInitCommand> EoEInitCommands { get; set; }

        public EcEsiInfoMailboxEoe(EcEsiConfigSlave slave)
        {
            Slave = slave;
            // EoEInitCommands starts empty, but its setter allows replacing it.
            EoEInitCommands = new List<EcEsiInfoEoeInitCommand>();
        }
    }

    public class EcEsiInfoMailboxCoe
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public bool? SdoInfo { get; set; }

        public bool? PdoAssign { get; set; }

        public bool? PdoConfig { get; set; }

        public bool? PdoUpload { get; set; }

        public bool? CompleteAccess { get; set; }

        public bool? SegmentedSdo { get; set; }

        public bool? DiagHistory { get; set; }

        public bool SdoUploadWithMaxLength { get; set; }

        public bool TimeDistribution { get; set; }

        public string EdsFile { get; set; }

        public List<EcEsiInfoCoeInitCommand> CoEInitCommands { get; set; }

        public EcEsiInfoMailboxCoe(EcEsiConfigSlave slave)
        {
            Slave = slave;
            // CoEInitCommands starts empty, but its setter allows replacing it.
            CoEInitCommands = new List<EcEsiInfoCoeInitCommand>();
        }
    }

    public class EcEsiInfoMailboxSoe
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public uint ChannelCount { get; set; }

        public List<EcEsiInfoSoeInitCommand> SoEInitCommands { get; set; }

        public EcEsiInfoMailboxSoe(EcEsiConfigSlave slave)
        {
            Slave = slave;
            // SoEInitCommands starts empty, but its setter allows replacing it.
            SoEInitCommands = new List<EcEsiInfoSoeInitCommand>();
        }
    }

    public class EcEsiInfoMailboxFoe
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public EcEsiInfoMailboxFoe(EcEsiConfigSlave slave)
        {
            Slave = slave;
        }
    }

    public class EcEsiInfoMailboxVoe
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public EcEsiInfoMailboxVoe(EcEsiConfigSlave slave)
        {
            Slave = slave;
        }
    }

    public class EcEsiInfoAoeInitCommand
    {
        public List<EcEsiTransitionType> Transition { get; set; }

        public byte[] Data { get; set; }

        public string Comment { get; set; }

        public EcEsiInfoAoeInitCommand()
        {
            // Transition starts empty, and the same holds for the other init command types below.
            Transition = new List<EcEsiTransitionType>();
        }
    }

    public class EcEsiInfoEoeInitCommand
    {
        public List<EcEsiTransitionType> Transition { get; set; }

        public EEsiEoeFrameType EsiEoeFrameType { get; set; }

        public byte[] Data { get; set; }

        public string Comment { get; set; }

        public EcEsiInfoEoeInitCommand()
        {
            Transition = new List<EcEsiTransitionType>();
        }
    }

    public class EcEsiInfoCoeInitCommand
    {
        public List<EcEsiTransitionType> Transition { get; set; }

        public uint Index { get; set; }

        public uint SubIndex { get; set; }

        public bool DependOnSlot { get; set; }

        public bool DependOnSlotGroup { get; set; }

        public bool CompleteAccess { get; set; }

        public bool? Fixed { get; set; }

        public byte[] Data { get; set; }

        public string Comment { get; set; }

        public EcEsiInfoCoeInitCommand()
        {
            Transition = new List<EcEsiTransitionType>();
        }
    }

    public class EcEsiInfoSoeInitCommand
    {
        public List<EcEsiTransitionType> Transition { get; set; }

        public uint Idn { get; set; }

        public uint Chn { get; set; }

        public byte[] Data { get; set; }

        public string Comment { get; set; }

        public EcEsiInfoSoeInitCommand()
        {
            Transition = new List<EcEsiTransitionType>();
        }
    }

    #endregion

    #region Slots and modules

    public enum EEsiTreeviewType
    {
        NoTreeview,
        GroupType2,
        GroupType4,
        GroupType5
    }

    public class EcEsiInfoSlotList
    {
        public uint? MaxSlotCount { get; set; }

        public uint? MaxSlotGroupCount { get; set; }

        public uint SlotPdoIncrement { get; set; }

        public uint SlotGroupPdoIncrement { get; set; }

        public uint SlotIndexIncrement { get; set; }

        public uint SlotGroupIndexIncrement { get; set; }

        public bool DownloadModuleIdentList { get; set; }

        public bool? DownloadModuleAddressList { get; set; }

        public EcEsiTransitionType DownloadModuleListTransition { get; set; }

        public List<EcEsiInfoSlotGroupData> SlotGroupDataList { get; set; }

        public List<EcEsiInfoModulePdoGroup> ModulePdoGroupList { get; set; }

        public List<EcEsiInfoSlot> Items { get; private set; }

        /// <summary>
        /// All three lists start empty. SlotGroupDataList and ModulePdoGroupList can be replaced
        /// through their setters; Items never can.
        /// </summary>
        public EcEsiInfoSlotList()
        {
            SlotGroupDataList = new List<EcEsiInfoSlotGroupData>();
            ModulePdoGroupList = new List<EcEsiInfoModulePdoGroup>();
            Items = new List<EcEsiInfoSlot>();
        }
    }

    public class EcEsiInfoSlot
    {
        public EcEsiInfoSlotList Parent { get; private set; }

        public uint SlotGroup { get; set; }

        public uint MinInstances { get; set; }

        public uint MaxInstances { get; set; }

        public uint SlotPdoIncrement { get; set; }

        public uint SlotGroupPdoIncrement { get; set; }

        public uint SlotIndexIncrement { get; set; }

        public uint SlotGroupIndexIncrement { get; set; }

        public EEsiTreeviewType TreeviewType { get; set; }

        public EcEsiText Name { get; set; }

        public byte[] ImageData16X14 { get; set; }

        public List<EcEsiInfoModuleClass> ModuleClasses { get; set; }

        public List<EcEsiInfoModuleIdent> ModuleIdents { get; set; }

        /// <summary>
        /// Parent is only recorded; the slot is not added to the parent's Items. Both lists start
        /// empty, but their setters allow replacing them.
        /// </summary>
        public EcEsiInfoSlot(EcEsiInfoSlotList parent)
        {
            Parent = parent;
            ModuleClasses = new List<EcEsiInfoModuleClass>();
            ModuleIdents = new List<EcEsiInfoModuleIdent>();
        }
    }

    public class EcEsiInfoModuleClass
    {
        public EcEsiText Name { get; set; }

        public byte[] ImageData16X14 { get; set; }

        public uint? VendorId { get; set; }

        public string Class { get; set; }
    }

    public class EcEsiInfoModuleIdent
    {
        public uint Ident { get; set; }

        public bool Default { get; set; }
    }

    public class EcEsiInfoSlotGroupData
    {
        public uint SlotGroup { get; set; }

        public EcEsiText Name { get; set; }

        public byte[] ImageData { get; set; }
    }

    public class EcEsiInfoModulePdoGroup
    {
        public uint? Alignment { get; set; }

        public uint? RxPdo { get; set; }

        public uint? TxPdo { get; set; }
    }

    /// <summary>
    /// The module files a description refers to.
    /// </summary>
    public class EcEsiInfoReferenceList : List<EcEsiInfoModuleTypeList>
    {
    }

    /// <summary>
    /// The module types of one module file.
    /// </summary>
    public class EcEsiInfoModuleTypeList
    {
        public string ModulesFilename { get; set; }

        public List<EcEsiInfoModuleType> Items { get; private set; }

        public EcEsiInfoModuleTypeList(string modulesFilename)
        {
            ModulesFilename = modulesFilename;
            // Items starts empty and is never replaced; module types keep the order they were
            // added in.
            Items = new List<EcEsiInfoModuleType>();
        }
    }

    public class EcEsiInfoModuleType
    {
        public EcEsiInfoModuleTypeList Parent { get; private set; }

        public uint? Crc32 { get; set; }

        public uint ModuleIdent { get; set; }

        public string ModuleClass { get; set; }

        public string Type { get; set; }

        public uint ModulePdoGroup { get; set; }

        public bool? SraParameterSupported { get; set; }

        public EcEsiText Name { get; set; }

        public List<EcEsiInfoCoeInitCommand> CoEInitCommands { get; set; }

        public EcEsiInfoProfile Profile { get; set; }

        public string DcOpModeName { get; set; }

        public byte[] ImageData16X14 { get; set; }

        public List<EcEsiInfoPdo> RxPdo { get; set; }

        public List<EcEsiInfoPdo> TxPdo { get; set; }

        public List<EcEsiInfoPdo> SafetyParaMapping { get; set; }

        /// <summary>
        /// Parent is only recorded; the type is not added to Parent.Items, so the caller adds it.
        /// CoEInitCommands starts empty, while RxPdo, TxPdo, SafetyParaMapping and Profile stay
        /// null until set.
        /// </summary>
        public EcEsiInfoModuleType(EcEsiInfoModuleTypeList parent)
        {
            Parent = parent;
            CoEInitCommands = new List<EcEsiInfoCoeInitCommand>();
        }
    }

    #endregion

    #region Profile

    /// <summary>
    /// The member values are the profile numbers themselves, which GetName and Parse convert to and
    /// from text.
    /// </summary>
    public enum EcEsiInfoProfileNo
    {
        NotAssigned = 0,
        CiA402 = 402
    }

    public static class EcEsiInfoProfileNoHelper
    {
        /// <summary>
        /// The profile number as decimal text.
        /// </summary>
        public static string GetName(EcEsiInfoProfileNo profileNo)
        {
            // CiA402 gives "402" and NotAssigned gives "0"; Parse reads these numbers back, not
            // the member names.
            return ((int)profileNo).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The profile of the given decimal number; an unknown number gives defaultValue.
        /// </summary>
        public static EcEsiInfoProfileNo Parse(EcEsiInfoProfileNo defaultValue, string name)
        {
            int number;
            // Only numbers that have an enum member are accepted: "402" gives CiA402 and "0" gives
            // NotAssigned, while "401", the name "CiA402" or null give defaultValue.
            if (!int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || !Enum.IsDefined(typeof(EcEsiInfoProfileNo), number))
            {
                return defaultValue;
            }
            return (EcEsiInfoProfileNo)number;
        }
    }

    public class EcEsiInfoProfileChannelInfo
    {
        public EcEsiInfoProfileNo ProfileNo { get; set; }

        public int? AddInfo { get; set; }

        public EcEsiText DisplayName { get; set; }
    }

    /// <summary>
    /// A device profile: its number, channels, object dictionary and diagnosis messages. A profile
    /// taken over as XML keeps its text in Xml.
    /// </summary>
    public class EcEsiInfoProfile
    {
        public EcEsiInfoProfileNo ProfileNo { get; set; }

        public int? AddInfo { get; set; }

        public uint? ChannelCount { get; set; }

        public List<EcEsiInfoProfileChannelInfo> ChannelInfo { get; private set; }

        public EcInfoOd ObjectDictionary { get; set; }

        /// <summary>
        /// There is one text per diagnosis number; adding an existing number with Add throws, while
        /// the indexer replaces the text.
        /// </summary>
        public Dictionary<uint, EcEsiText> DiagMessages { get; private set; }

        public string Xml { get; set; }

        /// <summary>
        /// ChannelInfo and DiagMessages start empty and are never replaced.
        /// </summary>
        public EcEsiInfoProfile()
        {
            ChannelInfo = new List<EcEsiInfoProfileChannelInfo>();
            DiagMessages = new Dictionary<uint, EcEsiText>();
        }

        /// <summary>
        /// Keeps Xml in step with the profile; a profile read as XML keeps its text unchanged.
        /// </summary>
        public void UpdateCacheData()
        {
        }

        /// <summary>
        /// A profile that keeps the given profile element as its XML text.
        /// </summary>
        public static EcEsiInfoProfile DeserializeXmlWithCache(EcSerializationInfo serInfo, XPathNavigator profileNode)
        {
            // A null element gives null, not an empty profile.
            if (profileNode == null)
            {
                return null;
            }
            // Only Xml is filled. OuterXml includes the element's own start and end tags;
            // ProfileNo stays NotAssigned, ObjectDictionary stays null and ChannelInfo and
            // DiagMessages stay empty.
            return new EcEsiInfoProfile { Xml = profileNode.OuterXml };
        }
    }

    #endregion

    #region Distributed clocks

    public class EcEsiInfoDc
    {
        public EcEsiInfoSlave Parent { get; private set; }

        public bool ExternalRefClock { get; set; }

        public bool? PotentialRefClock { get; set; }

        public bool? TimeLoopControlOnly { get; set; }

        public bool Unknown64Bit { get; set; }

        public bool UnknownFrmw { get; set; }

        public List<EcEsiInfoDcOpMode> OpModes { get; set; }

        /// <summary>
        /// Parent is only recorded and the parent's Dc is not set here. OpModes starts empty, but
        /// its setter allows replacing it.
        /// </summary>
        public EcEsiInfoDc(EcEsiInfoSlave parent)
        {
            Parent = parent;
            OpModes = new List<EcEsiInfoDcOpMode>();
        }
    }

    public class EcEsiInfoDcOpMode
    {
        /// <summary>
        /// A sync manager of the operation mode with the PDOs assigned to it.
        /// </summary>
        public class Sm
        {
            public class Pdo
            {
                public uint Index { get; set; }

                public int? OsFac { get; set; }
            }

            public int No { get; set; }

            public List<Pdo> Pdos { get; private set; }

            public Sm()
            {
                // Pdos starts empty and is never replaced; PDOs keep the order they were added in.
                Pdos = new List<Pdo>();
            }
        }

        public EcEsiInfoDc Parent { get; private set; }

        public string Name { get; set; }

        public string Desc { get; set; }

        public List<Sm> SmList { get; set; }

        public byte RegLatch { get; set; }

        public byte RegSyncControl { get; set; }

        public uint? CycleTimeSync0 { get; set; }

        public int? FactorCycleTimeSync0 { get; set; }

        public uint? CycleTimeSync1 { get; set; }

        public int? FactorCycleTimeSync1 { get; set; }

        public int? ShiftTimeSync0 { get; set; }

        public int? FactorShiftTimeSync0 { get; set; }

        public bool InputShiftTimeSync0 { get; set; }

        public int? ShiftTimeSync1 { get; set; }

        public int? FactorShiftTimeSync1 { get; set; }

        public bool InputShiftTimeSync1 { get; set; }

        /// <summary>
        /// Parent is only recorded; the mode is not added to the parent's OpModes. SmList stays
        /// null until it is set.
        /// </summary>
        public EcEsiInfoDcOpMode(EcEsiInfoDc parent)
        {
            Parent = parent;
        }
    }

    #endregion
}

namespace EcEniEngine.Xml.Esi
{
    /// <summary>
    /// The object dictionary of a slave description: the dictionary its profile gives.
    /// </summary>
    public class EcEsiOd
    {
        public EcEsiConfigSlave Slave { get; private set; }

        public EcInfoOd Dictionary { get; private set; }

        /// <summary>
        /// Internal, so code outside this assembly cannot construct an EcEsiOd directly.
        /// </summary>
        internal EcEsiOd(EcEsiConfigSlave slave, EcInfoOd dictionary)
        {
            Slave = slave;
            // The profile dictionary is kept by reference, so this EcEsiOd and the profile share
            // one dictionary object.
            Dictionary = dictionary;
        }
    }

    /// <summary>
    /// Creates the object dictionary of a slave description from a profile dictionary.
    /// </summary>
    public class EcEsiOdCreator
    {
        private readonly EcEsiConfigSlave slave;

        public EcEsiOdCreator(EcEsiConfigSlave slave)
        {
            this.slave = slave;
        }

        public EcEsiOd CreateOd(EcEsiEngineApp engine, EcInfoOd profile)
        {
            // Without a profile dictionary there is no object dictionary: the result is null, not
            // an empty one.
            if (profile == null)
            {
                return null;
            }
            return new EcEsiOd(slave, profile);
        }
    }
}
