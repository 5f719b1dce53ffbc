using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EcEniEngine.Xml.Ebi;
using Messages = Localization.Messages;
using LogManager = EcResources.Logger.LogManager;

namespace EcEniEngine
{
    /// <summary>
    /// An Ebi (EtherCAT builder input) configuration: the device part and the slave parts of an
    /// Ebi file. LoadConfiguration reads a file (the importer then applies it to a device),
    /// CreateConfiguration builds one from a network (slaves, topology, groups, device settings)
    /// and SaveConfiguration writes it. The entries of each part are element attributes and simple
    /// child elements by name, so the names the importer asks for (Messages.Attribute...,
    /// Messages.Element...) are the names in the file.
    /// </summary>
    public class EcEniBuilderConfig
    {
        #region File names

        private const string ElemRoot = "EbiConfig";
        private const string ElemEniFile = "EniFile";
        private const string ElemDevice = "Device";
        private const string ElemSlave = "Slave";
        private const string ElemDc = "Dc";
        private const string ElemPreviousPort = "PreviousPort";
        private const string ElemCyclicTask = "CyclicTask";
        private const string ElemMasterSyncUnit = "MasterSyncUnit";
        private const string ElemTraceVariable = "TraceVariable";
        private const string ElemGroup = "Group";
        private const string ElemTypeSpecific = "TypeSpecific";
        private const string ElemMdp = "Mdp";
        private const string ElemMdpAdd = "Add";
        private const string ElemMdpRemove = "Remove";

        private const string AttrName = "Name";
        private const string AttrCycleTimeUs = "CycleTimeUs";
        private const string AttrDcMode = "DcMode";
        private const string AttrSyncWindowMonitoring = "SyncWindowMonitoring";
        private const string AttrSystemTime64Bit = "SystemTime64Bit";
        private const string AttrVendorId = "VendorId";
        private const string AttrProductCode = "ProductCode";
        private const string AttrRevisionNo = "RevisionNo";
        private const string AttrStationAddress = "StationAddress";
        private const string AttrPhysAddr = "PhysAddr";
        private const string AttrPort = "Port";
        private const string AttrOperationMode = "OperationMode";
        private const string AttrOverwriteMode = "OverwriteMode";
        private const string AttrCycleTimeSync0 = "CycleTimeSync0";
        private const string AttrShiftTimeSync0 = "ShiftTimeSync0";
        private const string AttrCycleTimeSync1 = "CycleTimeSync1";
        private const string AttrShiftTimeSync1 = "ShiftTimeSync1";

        #endregion

        public EcEniBuilderConfig()
        {
            // ElementName is preset so that a device not read from a file can still be named in
            // messages. SetPosition replaces it with the element's own name on load.
            Device = new EcEbiDevice { ElementName = ElemDevice };
            Slaves = new List<EcEbiSlave>();
        }

        /// <summary>The device part.</summary>
        public EcEbiDevice Device { get; private set; }

        /// <summary>The slave parts in file order.</summary>
        public List<EcEbiSlave> Slaves { get; private set; }

        /// <summary>The ENI file the configuration is to be built into; null when not given.</summary>
        public string EniFileName { get; set; }

        #region Load

        /// <summary>
        /// Reads an Ebi file into Device and Slaves (replacing what they held).
        /// </summary>
        /// <param name="filePath">The Ebi file.</param>
        /// <param name="logErrors">Whether problems of the file are logged.</param>
        /// <returns>False when the file cannot be read or a slave lacks its identity.</returns>
        public bool LoadConfiguration(string filePath, bool logErrors)
        {
            // Device, Slaves and EniFileName are reset before reading. On a false return they keep
            // whatever was read up to the failure, such as the device and the slaves before the
            // first slave without an identity.
            Device = new EcEbiDevice { ElementName = ElemDevice };
            Slaves = new List<EcEbiSlave>();
            EniFileName = null;

            XDocument document;
            try
            {
                // Line information is kept so that SetPosition can record where each part stands
                // in the file for messages.
                document = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            }
            catch (Exception e)
            {
                // Only file access, parse and path errors turn into a false return. Any other
                // exception reaches the caller.
                if (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    if (logErrors)
                        LogError(string.Format("{0}: {1}", filePath, e.Message));
                    return false;
                }
                throw;
            }

            XElement root = document.Root;
            // A missing root returns false without logging.
            if (root == null)
                return false;

            XElement eniFile = root.Element(ElemEniFile);
            if (eniFile != null)
                EniFileName = eniFile.Value;

            XElement device = root.Element(ElemDevice);
            // ReadDevice returns true on every path, so only a slave without its identity makes
            // the load fail.
            if (device != null && !ReadDevice(device, logErrors))
                return false;

            foreach (XElement slaveElement in root.Elements(ElemSlave))
            {
                EcEbiSlave slave = ReadSlave(slaveElement, logErrors);
                if (slave == null)
                    return false;
                Slaves.Add(slave);
            }
            return true;
        }

        private bool ReadDevice(XElement element, bool logErrors)
        {
            SetPosition(Device, element);
            Device.Name = (string)element.Attribute(AttrName);

            // A missing or invalid cycle time becomes 0.
            uint? cycleTime = ParseNumber((string)element.Attribute(AttrCycleTimeUs));
            Device.CycleTimeUs = cycleTime ?? 0;

            XElement dc = element.Element(ElemDc);
            if (dc != null)
            {
                Device.DcInfo = new EcEbiDevice.EcEbiDcInfo
                {
                    DcMode = (string)dc.Attribute(AttrDcMode),
                    SyncWindowMonitoring = EcXmlUtility.ParseBoolean((string)dc.Attribute(AttrSyncWindowMonitoring)),
                    SystemTime64Bit = EcXmlUtility.ParseBoolean((string)dc.Attribute(AttrSystemTime64Bit))
                };
            }

            Device.CyclicTasks.AddRange(element.Elements(ElemCyclicTask).Select(ToEntry));
            Device.MasterSyncUnits.AddRange(element.Elements(ElemMasterSyncUnit).Select(ToEntry));
            Device.TraceVariables.AddRange(element.Elements(ElemTraceVariable).Select(ToEntry));
            Device.Groups.AddRange(element.Elements(ElemGroup).Select(ToEntry));
            Device.SyncUnitPairs.AddRange(element.Elements(Messages.ElementSyncUnitPair()).Select(ToEntry));
            Device.CopyLinks.AddRange(element.Elements(Messages.ElementCopyLinkSource()).Select(ToEntry));
            return true;
        }

        private EcEbiSlave ReadSlave(XElement element, bool logErrors)
        {
            EcEbiSlave slave = new EcEbiSlave();
            SetPosition(slave, element);
            // A missing name becomes empty, not null.
            slave.Name = (string)element.Attribute(AttrName) ?? string.Empty;

            uint? vendorId = ParseNumber((string)element.Attribute(AttrVendorId));
            uint? productCode = ParseNumber((string)element.Attribute(AttrProductCode));
            uint? stationAddress = ParseNumber((string)element.Attribute(AttrStationAddress));
            // VendorId, ProductCode and StationAddress must be present and numeric. A missing or
            // invalid RevisionNo is read as 0 instead of failing.
            if (vendorId == null || productCode == null || stationAddress == null)
            {
                if (logErrors)
                    LogError(slave, string.Format("{0}, {1} and {2} are required", AttrVendorId, AttrProductCode, AttrStationAddress));
                return null;
            }
            slave.VendorId = vendorId.Value;
            slave.ProductCode = productCode.Value;
            slave.RevisionNo = ParseNumber((string)element.Attribute(AttrRevisionNo)) ?? 0;
            slave.StationAddress = stationAddress.Value;

            XElement previousPort = element.Element(ElemPreviousPort);
            if (previousPort != null)
            {
                slave.PreviousPort = new EcEbiSlave.EcEbiPreviousPort
                {
                    PhysAddr = ParseNumber((string)previousPort.Attribute(AttrPhysAddr)) ?? 0,
                    Port = (string)previousPort.Attribute(AttrPort) ?? string.Empty
                };
            }

            XElement dc = element.Element(ElemDc);
            if (dc != null)
            {
                slave.DcInfo = new EcEbiSlave.EcEbiDcInfo
                {
                    OperationMode = (string)dc.Attribute(AttrOperationMode),
                    OverwriteMode = EcXmlUtility.ParseBoolean((string)dc.Attribute(AttrOverwriteMode)),
                    CycleTimeSync0 = ParseNumber((string)dc.Attribute(AttrCycleTimeSync0)) ?? 0,
                    ShiftTimeSync0 = (int)(ParseNumber((string)dc.Attribute(AttrShiftTimeSync0)) ?? 0),
                    CycleTimeSync1 = ParseNumber((string)dc.Attribute(AttrCycleTimeSync1)) ?? 0,
                    ShiftTimeSync1 = (int)(ParseNumber((string)dc.Attribute(AttrShiftTimeSync1)) ?? 0)
                };
            }

            // Every child is matched by local name. Dc and PreviousPort, read above, and names not
            // listed here match no branch and are skipped. The entry lists are checked first, so a
            // name found there never reaches the later branches.
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                List<Dictionary<string, string>> list = EntryList(slave, name);
                if (list != null)
                {
                    list.Add(ToEntry(child));
                }
                else if (name == Messages.ElementActivateAllSm())
                {
                    // Repeated elements of this kind merge into one dictionary, and a later value
                    // overwrites an earlier one with the same name.
                    AddAll(slave.Pdos.Settings, ToEntry(child));
                }
                else if (name == Messages.ElementEoe())
                {
                    AddAll(slave.Eoe, ToEntry(child));
                }
                else if (name == Messages.ElementSettings())
                {
                    AddAll(slave.Settings, ToEntry(child));
                }
                else if (name == ElemTypeSpecific)
                {
                    // Only these three child names of TypeSpecific are read, and everything else
                    // inside it is skipped.
                    slave.TypeSpecific.Settings.AddRange(child.Elements(Messages.DestGatewaySettings()).Select(ToEntry));
                    slave.TypeSpecific.Inputs.AddRange(child.Elements(Messages.ElementSlotModuleInput()).Select(ToEntry));
                    slave.TypeSpecific.Outputs.AddRange(child.Elements(Messages.ElementSlotModuleOutput()).Select(ToEntry));
                }
                else if (name == ElemMdp)
                {
                    // Several Remove or Add elements may occur. Their slots are all appended in
                    // document order.
                    foreach (XElement remove in child.Elements(ElemMdpRemove))
                        slave.Mdp.DataToRemove.AddRange(remove.Elements(SeldaLor.EbiXsd.Node.Slot).Select(ToEntry));
                    foreach (XElement add in child.Elements(ElemMdpAdd))
                        slave.Mdp.DataToAdd.AddRange(add.Elements(SeldaLor.EbiXsd.Node.Slot).Select(ToEntry));
                    slave.Mdp.DataToEdit.AddRange(child.Elements(SeldaLor.EbiXsd.Node.SlotEdit).Select(ToEntry));
                }
            }
            return slave;
        }

        /// <summary>
        /// The list an entry element of a slave goes to; null for the other elements.
        /// </summary>
        private static List<Dictionary<string, string>> EntryList(EcEbiSlave slave, string elementName)
        {
            if (elementName == Messages.ElementPdoDelete()) return slave.Pdos.DataToRemove;
            if (elementName == Messages.ElementPdoAdd()) return slave.Pdos.DataToAdd;
            if (elementName == Messages.ElementPdoEdit()) return slave.Pdos.DataToEdit;
            if (elementName == Messages.ElementPdoEntryDelete()) return slave.PdoEntries.DataToRemove;
            if (elementName == Messages.ElementPdoEntryAdd()) return slave.PdoEntries.DataToAdd;
            if (elementName == Messages.ElementPdoEntryEdit()) return slave.PdoEntries.DataToEdit;
            if (elementName == Messages.ElementVariable()) return slave.Variables.DataToEdit;
            if (elementName == Messages.ElementAliasVariableAdd()) return slave.AliasVariables.DataToAdd;
            if (elementName == Messages.ElementAddExcludePdo()) return slave.ExcludePdos.DataToAdd;
            if (elementName == Messages.ElementDeleteExcludePdo()) return slave.ExcludePdos.DataToRemove;
            if (elementName == Messages.ElementInitCmdDelete()) return slave.InitCmds.DataToRemove;
            if (elementName == Messages.ElementInitCmdAdd()) return slave.InitCmds.DataToAdd;
            if (elementName == Messages.ElementInitCmdEdit()) return slave.InitCmds.DataToEdit;
            if (elementName == Messages.ElementSoeInitCmdDelete()) return slave.SoeInitCmds.DataToRemove;
            if (elementName == Messages.ElementSoeInitCmdAdd()) return slave.SoeInitCmds.DataToAdd;
            if (elementName == Messages.ElementSoeInitCmdEdit()) return slave.SoeInitCmds.DataToEdit;
            if (elementName == Messages.ElementCopyLinkAdd()) return slave.CopyLinks.DataToAdd;
            return null;
        }

        /// <summary>
        /// The attributes and the simple child elements (without element children) of an element,
        /// by name; the first of a repeated name counts.
        /// </summary>
        private static Dictionary<string, string> ToEntry(XElement element)
        {
            Dictionary<string, string> entry = new Dictionary<string, string>();
            foreach (XAttribute attribute in element.Attributes())
            {
                // Attributes are taken before child elements and the first name wins, so an
                // attribute shadows a child of the same local name. For example, <X
                // Id="1"><Id>2</Id></X> gives Id = "1". Namespaces are dropped and namespace
                // declarations are skipped.
                if (!attribute.IsNamespaceDeclaration && !entry.ContainsKey(attribute.Name.LocalName))
                    entry.Add(attribute.Name.LocalName, attribute.Value);
            }
            // Only children without element children are kept, so nested structures such as the
            // Remove and Add lists of Mdp never reach an entry.
            foreach (XElement child in element.Elements().Where(c => !c.HasElements))
            {
                if (!entry.ContainsKey(child.Name.LocalName))
                    entry.Add(child.Name.LocalName, child.Value);
            }
            return entry;
        }

        private static void AddAll(Dictionary<string, string> target, Dictionary<string, string> source)
        {
            foreach (KeyValuePair<string, string> pair in source)
                target[pair.Key] = pair.Value;
        }

        private static void SetPosition(EcEbiNode node, XElement element)
        {
            node.ElementName = element.Name.LocalName;
            IXmlLineInfo lineInfo = element;
            if (lineInfo.HasLineInfo())
            {
                node.LineNumber = lineInfo.LineNumber;
                node.LinePosition = lineInfo.LinePosition;
            }
        }

        /// <summary>
        /// Decimal or "#x"-prefixed hexadecimal number; null when empty or invalid.
        /// </summary>
        private static uint? ParseNumber(string text)
        {
            // Null or empty text gives null without calling the parser, so missing attributes and
            // empty values are handled alike.
            return string.IsNullOrEmpty(text) ? null : EcXmlUtility.ParseHexUInt32B(text);
        }

        #endregion

        #region Values

        /// <summary>
        /// Reads the text of a value of an entry.
        /// </summary>
        /// <param name="node">The part the entry belongs to (for messages).</param>
        /// <param name="entry">The entry.</param>
        /// <param name="elementName">The element of the entry (for messages).</param>
        /// <param name="valueName">The value's name.</param>
        /// <param name="optional">An optional value that is missing is not reported.</param>
        /// <param name="value">The text; null when missing.</param>
        /// <returns>True when the entry holds the value.</returns>
        public static bool ReadValue(EcEbiNode node, Dictionary<string, string> entry, string elementName, string valueName, bool optional, out string value)
        {
            value = null;
            // A key present with a null value counts as missing. The out value is null on every
            // false return.
            if (entry == null || valueName == null || !entry.TryGetValue(valueName, out value) || value == null)
            {
                value = null;
                // Only a missing required value is logged. A missing optional value returns false
                // silently.
                if (!optional)
                    LogError(node, "{0}: '{1}' missing", elementName, valueName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a decimal or "#x"-prefixed hexadecimal value of an entry; an invalid number is
        /// always reported.
        /// </summary>
        public static bool ReadValueAsHexInt(EcEbiNode node, Dictionary<string, string> entry, string elementName, string valueName, bool optional, out uint value)
        {
            value = 0;
            string text;
            if (!ReadValue(node, entry, elementName, valueName, optional, out text))
                return false;

            uint? number = ParseNumber(text);
            // An invalid number is logged even for an optional value, unlike a missing one.
            if (number == null)
            {
                LogError(node, "{0}: '{1}' is no number: {2}", elementName, valueName, text);
                return false;
            }
            value = number.Value;
            return true;
        }

        /// <summary>
        /// Like ReadValueAsHexInt; used for identifiers (module idents), which take the whole
        /// unsigned 32 bit range.
        /// </summary>
        public static bool ReadValueAsHexIntB(EcEbiNode node, Dictionary<string, string> entry, string elementName, string valueName, bool optional, out uint value)
        {
            return ReadValueAsHexInt(node, entry, elementName, valueName, optional, out value);
        }

        /// <summary>
        /// Reads a boolean value ("true"/"1", else false) of an entry.
        /// </summary>
        public static bool ReadValueAsBoolean(EcEbiNode node, Dictionary<string, string> entry, string elementName, string valueName, bool optional, out bool value)
        {
            value = false;
            string text;
            if (!ReadValue(node, entry, elementName, valueName, optional, out text))
                return false;
            value = EcXmlUtility.ParseBoolean(text);
            return true;
        }

        /// <summary>
        /// The revision check of a text: a check type name (with or without its E prefix), or a
        /// boolean (true checks for equality); anything else checks nothing.
        /// </summary>
        public static SeldaLor.EcSlaveCfgSettings.CheckType ConvertCheckType(string text)
        {
            // Null or empty text checks nothing.
            if (string.IsNullOrEmpty(text))
                return SeldaLor.EcSlaveCfgSettings.CheckType.ENone;

            string name = text.Trim();
            SeldaLor.EcSlaveCfgSettings.CheckType checkType;
            if (Enum.TryParse(name, true, out checkType) && Enum.IsDefined(typeof(SeldaLor.EcSlaveCfgSettings.CheckType), checkType))
                return checkType;
            // Enum.TryParse also accepts numeric text, so a number such as "1" becomes the member
            // with that value whenever one is defined. The boolean fallback below then never sees
            // it. IsDefined rejects numbers that name no member.
            if (Enum.TryParse("E" + name, true, out checkType) && Enum.IsDefined(typeof(SeldaLor.EcSlaveCfgSettings.CheckType), checkType))
                return checkType;
            return EcXmlUtility.ParseBoolean(name) ? SeldaLor.EcSlaveCfgSettings.CheckType.EEq : SeldaLor.EcSlaveCfgSettings.CheckType.ENone;
        }

        #endregion

        #region Messages

        /// <summary>
        /// Logs an error of a part of the file (the part is named in front).
        /// </summary>
        public static void LogError(EcEbiNode node, string message, params object[] args)
        {
            // The message is formatted only when arguments are given, so a text with braces and no
            // arguments is logged as it stands.
            string text = (args != null && args.Length > 0) ? string.Format(message, args) : message;
            // The part is put in front of the message using its string form.
            LogError(node != null ? node + ": " + text : text);
        }

        public static void LogError(string message)
        {
            LogManager.GlobalLogger.LogError(message);
        }

        public static void LogWarn(string message)
        {
            LogManager.GlobalLogger.LogWarn(message);
        }

        #endregion

        #region Create and save

        /// <summary>
        /// The configuration of a network: the device name, cycle time, DC settings, cyclic tasks
        /// and hot connect groups, and every slave with its identity, address and the port it
        /// hangs on. Null without device.
        /// </summary>
        public static EcEniBuilderConfig CreateConfiguration(EcEniDevice device)
        {
            if (device == null)
                return null;

            EcEniBuilderConfig config = new EcEniBuilderConfig();
            config.Device.Name = device.Name;
            config.Device.CycleTimeUs = device.CycleTimeUs;

            EcEniDeviceSettings.DeviceSettings settings = device.SettingsData;
            // Without device settings there are no DC settings and no cyclic tasks in the
            // configuration.
            if (settings != null)
            {
                config.Device.DcInfo = new EcEbiDevice.EcEbiDcInfo
                {
                    DcMode = DcModeName(settings.DcMode),
                    SyncWindowMonitoring = settings.SyncWindowMonitoring,
                    SystemTime64Bit = settings.SystemTime64Bit
                };
                if (settings.CyclicTasks != null)
                {
                    foreach (EcEniDeviceSettings.CyclicTask task in settings.CyclicTasks)
                    {
                        Dictionary<string, string> entry = new Dictionary<string, string>();
                        // A task without an id still gets an empty Id entry.
                        entry[Messages.AttributeId()] = task.TaskId ?? string.Empty;
                        if (!string.IsNullOrEmpty(task.Comment))
                            entry[Messages.AttributeComment()] = task.Comment;
                        if (task.CycleTime != null)
                            entry[Messages.AttributeCycleTimeUs()] = task.CycleTime.Value.ToString(CultureInfo.InvariantCulture);
                        config.Device.CyclicTasks.Add(entry);
                    }
                }
            }

            List<EcEniDeviceGroups.Group> groups = device.Groups ?? new List<EcEniDeviceGroups.Group>();
            foreach (EcEniDeviceGroups.Group group in groups)
            {
                List<EcEniSlave> members = new List<EcEniSlave>();
                if (group.HeadSlave != null)
                    members.Add(group.HeadSlave);
                if (group.Slaves != null)
                    members.AddRange(group.Slaves.Where(s => s != null && !members.Contains(s)));
                // A group with neither a head nor slaves writes no entry.
                if (members.Count == 0)
                    continue;

                Dictionary<string, string> entry = new Dictionary<string, string>();
                // Members are station addresses in invariant culture joined by ";", e.g. slaves
                // 1001 and 1002 give "1001;1002".
                entry[Messages.GroupMembers()] = string.Join(";", members.Select(s => s.Address.ToString(CultureInfo.InvariantCulture)));
                if (!string.IsNullOrEmpty(group.Name))
                    entry[Messages.AttributeName()] = group.Name;
                entry[Messages.AttributeId()] = group.TaskId.ToString(CultureInfo.InvariantCulture);
                // PDI offsets are written only for a pin group that has both offsets. Otherwise
                // neither is written.
                if (group.PinGroup && group.PdiInOffset != null && group.PdiOutOffset != null)
                {
                    entry[Messages.GroupPdiInOffset()] = group.PdiInOffset.Value.ToString(CultureInfo.InvariantCulture);
                    entry[Messages.GroupPdiOutOffset()] = group.PdiOutOffset.Value.ToString(CultureInfo.InvariantCulture);
                }
                if (group.HcIdentificationValue != null)
                    entry[Messages.GroupConfigStationAlias()] = group.HcIdentificationValue.Value.ToString(CultureInfo.InvariantCulture);
                config.Device.Groups.Add(entry);
            }

            EcEniDevice.EniDeviceTree tree = EcEniDevice.EniDeviceTree.FromEcDevice(device);
            foreach (EcEniSlave eniSlave in device.Slaves)
            {
                EcEbiSlave slave = new EcEbiSlave
                {
                    ElementName = ElemSlave,
                    Name = eniSlave.Name,
                    VendorId = eniSlave.VendorId,
                    ProductCode = eniSlave.ProductCode,
                    RevisionNo = eniSlave.RevisionNo,
                    StationAddress = eniSlave.Address
                };
                // The first tree entry with the slave's address is used. A previous port is set
                // only when that entry is of type Slave, and never when no tree could be built.
                EcEniDevice.EniDeviceTree.Entry treeEntry = tree == null ? null : tree.SortedEntries.FirstOrDefault(e => e.Slave == eniSlave.Address);
                if (treeEntry != null && treeEntry.Type == EcEniDevice.EniDeviceTree.EntryType.Slave)
                {
                    slave.PreviousPort = new EcEbiSlave.EcEbiPreviousPort
                    {
                        PhysAddr = treeEntry.ParentSlave,
                        Port = EcEniSlave.SlavePort.GetPortShortName(treeEntry.ParentPort)
                    };
                }
                config.Slaves.Add(slave);
            }
            return config;
        }

        private static string DcModeName(SeldaLor.EcDeviceCfgSettings.SettingsDcMode mode)
        {
            // Every mode other than master shift and external sync is written as bus shift.
            switch (mode)
            {
                case SeldaLor.EcDeviceCfgSettings.SettingsDcMode.EDcModeMasterShift:
                    return Messages.ValueDcTypeMasterShift();
                case SeldaLor.EcDeviceCfgSettings.SettingsDcMode.EDcModeExternalSync:
                    return Messages.ValueDcTypeExternalSync();
                default:
                    return Messages.ValueDcTypeBusShift();
            }
        }

        /// <summary>
        /// Writes the configuration as an Ebi file (the form LoadConfiguration reads).
        /// </summary>
        public bool SaveConfiguration(string filePath)
        {
            XElement root = new XElement(ElemRoot);
            // The EniFile element is written only when a name is set. Load leaves EniFileName null
            // when it is absent.
            if (!string.IsNullOrEmpty(EniFileName))
                root.Add(new XElement(ElemEniFile, EniFileName));

            XElement device = new XElement(ElemDevice);
            if (!string.IsNullOrEmpty(Device.Name))
                device.Add(new XAttribute(AttrName, Device.Name));
            // A zero cycle time is omitted. Load reads a missing value back as 0, so the round
            // trip keeps it.
            if (Device.CycleTimeUs != 0)
                device.Add(new XAttribute(AttrCycleTimeUs, Device.CycleTimeUs));
            if (Device.DcInfo != null)
            {
                XElement dc = new XElement(ElemDc,
                    new XAttribute(AttrSyncWindowMonitoring, Device.DcInfo.SyncWindowMonitoring ? "true" : "false"),
                    new XAttribute(AttrSystemTime64Bit, Device.DcInfo.SystemTime64Bit ? "true" : "false"));
                // A null DC mode is omitted, and load reads a missing attribute back as null.
                if (Device.DcInfo.DcMode != null)
                    dc.Add(new XAttribute(AttrDcMode, Device.DcInfo.DcMode));
                device.Add(dc);
            }
            AddEntries(device, ElemCyclicTask, Device.CyclicTasks);
            AddEntries(device, ElemMasterSyncUnit, Device.MasterSyncUnits);
            AddEntries(device, ElemTraceVariable, Device.TraceVariables);
            AddEntries(device, ElemGroup, Device.Groups);
            AddEntries(device, Messages.ElementSyncUnitPair(), Device.SyncUnitPairs);
            AddEntries(device, Messages.ElementCopyLinkSource(), Device.CopyLinks);
            root.Add(device);

            foreach (EcEbiSlave slave in Slaves)
            {
                XElement element = new XElement(ElemSlave,
                    new XAttribute(AttrName, slave.Name ?? string.Empty),
                    new XAttribute(AttrVendorId, EcXmlUtility.ToHexDec(slave.VendorId)),
                    new XAttribute(AttrProductCode, EcXmlUtility.ToHexDec(slave.ProductCode)),
                    new XAttribute(AttrRevisionNo, EcXmlUtility.ToHexDec(slave.RevisionNo)),
                    new XAttribute(AttrStationAddress, slave.StationAddress));
                if (slave.PreviousPort != null)
                {
                    element.Add(new XElement(ElemPreviousPort,
                        new XAttribute(AttrPhysAddr, slave.PreviousPort.PhysAddr),
                        new XAttribute(AttrPort, slave.PreviousPort.Port ?? string.Empty)));
                }
                if (slave.DcInfo != null)
                {
                    element.Add(new XElement(ElemDc,
                        new XAttribute(AttrOperationMode, slave.DcInfo.OperationMode ?? string.Empty),
                        new XAttribute(AttrOverwriteMode, slave.DcInfo.OverwriteMode ? "true" : "false"),
                        new XAttribute(AttrCycleTimeSync0, slave.DcInfo.CycleTimeSync0),
                        new XAttribute(AttrShiftTimeSync0, slave.DcInfo.ShiftTimeSync0),
                        new XAttribute(AttrCycleTimeSync1, slave.DcInfo.CycleTimeSync1),
                        new XAttribute(AttrShiftTimeSync1, slave.DcInfo.ShiftTimeSync1)));
                }
                AddEntries(element, Messages.ElementPdoDelete(), slave.Pdos.DataToRemove);
                AddEntries(element, Messages.ElementPdoAdd(), slave.Pdos.DataToAdd);
                AddEntries(element, Messages.ElementPdoEdit(), slave.Pdos.DataToEdit);
                // PDO settings are stored as one dictionary and written as a single element whose
                // attributes load merges back in.
                if (slave.Pdos.Settings.Count > 0)
                    AddEntries(element, Messages.ElementActivateAllSm(), new[] { slave.Pdos.Settings });
                AddEntries(element, Messages.ElementPdoEntryDelete(), slave.PdoEntries.DataToRemove);
                AddEntries(element, Messages.ElementPdoEntryAdd(), slave.PdoEntries.DataToAdd);
                AddEntries(element, Messages.ElementPdoEntryEdit(), slave.PdoEntries.DataToEdit);
                AddEntries(element, Messages.ElementVariable(), slave.Variables.DataToEdit);
                AddEntries(element, Messages.ElementAliasVariableAdd(), slave.AliasVariables.DataToAdd);
                AddEntries(element, Messages.ElementAddExcludePdo(), slave.ExcludePdos.DataToAdd);
                AddEntries(element, Messages.ElementDeleteExcludePdo(), slave.ExcludePdos.DataToRemove);
                AddEntries(element, Messages.ElementInitCmdDelete(), slave.InitCmds.DataToRemove);
                AddEntries(element, Messages.ElementInitCmdAdd(), slave.InitCmds.DataToAdd);
                AddEntries(element, Messages.ElementInitCmdEdit(), slave.InitCmds.DataToEdit);
                AddEntries(element, Messages.ElementSoeInitCmdDelete(), slave.SoeInitCmds.DataToRemove);
                AddEntries(element, Messages.ElementSoeInitCmdAdd(), slave.SoeInitCmds.DataToAdd);
                AddEntries(element, Messages.ElementSoeInitCmdEdit(), slave.SoeInitCmds.DataToEdit);
                AddEntries(element, Messages.ElementCopyLinkAdd(), slave.CopyLinks.DataToAdd);
                if (slave.Eoe.Count > 0)
                    element.Add(new XElement(Messages.ElementEoe(), slave.Eoe.Select(p => new XElement(p.Key, p.Value))));
                if (slave.Settings.Count > 0)
                    element.Add(new XElement(Messages.ElementSettings(), slave.Settings.Select(p => new XElement(p.Key, p.Value))));
                // TypeSpecific is written only when one of its three lists has entries.
                if (slave.TypeSpecific.Settings.Count + slave.TypeSpecific.Inputs.Count + slave.TypeSpecific.Outputs.Count > 0)
                {
                    XElement typeSpecific = new XElement(ElemTypeSpecific);
                    AddEntries(typeSpecific, Messages.DestGatewaySettings(), slave.TypeSpecific.Settings);
                    AddEntries(typeSpecific, Messages.ElementSlotModuleInput(), slave.TypeSpecific.Inputs);
                    AddEntries(typeSpecific, Messages.ElementSlotModuleOutput(), slave.TypeSpecific.Outputs);
                    element.Add(typeSpecific);
                }
                // Mdp is written only when it holds data. Remove and Add wrappers appear only when
                // non-empty, and edits sit directly under Mdp, where load looks for them.
                if (slave.Mdp.DataToRemove.Count + slave.Mdp.DataToAdd.Count + slave.Mdp.DataToEdit.Count > 0)
                {
                    XElement mdp = new XElement(ElemMdp);
                    if (slave.Mdp.DataToRemove.Count > 0)
                    {
                        XElement remove = new XElement(ElemMdpRemove);
                        AddEntries(remove, SeldaLor.EbiXsd.Node.Slot, slave.Mdp.DataToRemove);
                        mdp.Add(remove);
                    }
                    if (slave.Mdp.DataToAdd.Count > 0)
                    {
                        XElement add = new XElement(ElemMdpAdd);
                        AddEntries(add, SeldaLor.EbiXsd.Node.Slot, slave.Mdp.DataToAdd);
                        mdp.Add(add);
                    }
                    AddEntries(mdp, SeldaLor.EbiXsd.Node.SlotEdit, slave.Mdp.DataToEdit);
                    element.Add(mdp);
                }
                root.Add(element);
            }

            try
            {
                // Save replaces an existing file. Errors are always logged here because there is
                // no logErrors switch, and only the listed exception types become false.
                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(filePath);
            }
            catch (Exception e)
            {
                if (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    LogError(string.Format("{0}: {1}", filePath, e.Message));
                    return false;
                }
                throw;
            }
            return true;
        }

        private static void AddEntries(XElement parent, string elementName, IEnumerable<Dictionary<string, string>> entries)
        {
            foreach (Dictionary<string, string> entry in entries)
            {
                // A null value is written as an empty attribute. After a reload, ReadValue finds
                // it as a present empty string, not as a missing value.
                parent.Add(new XElement(elementName, entry.Select(p => new XAttribute(p.Key, p.Value ?? string.Empty))));
            }
        }

        #endregion
    }
}
