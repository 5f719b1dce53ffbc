/*
 * Builds and edits the configuration of one slave from XML device descriptions stored as embedded
 * resources. DeviceDescriptionLoader parses each resource into a DeviceDescription, and Create
 * picks the description whose identity matches the slave and attaches a mode handler chosen by its
 * DeviceType. Values the user enters live in the Settings dictionary, keyed by PDO index and entry
 * position. They are projected lazily into PdoConfigs and turned into CoE init commands and
 * process variables written into the slave's context. Reload drops the cached views so the next
 * read rebuilds them and runs the handler's Prepare and Activate hooks again.
 */
namespace App.Engine
{
    using App.Diagnostics;
    using App.Engine.Codec;
    using App.Engine.Models;
    using App.Ethercat.Configuration;
    using EcEniEngine;
    using EcResources;
    using Logger = EcResources.Logger;
    using Localization;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    /// <summary>
    /// Holds one slave's configuration: the matched description, the user's entry values, and
    /// lazily built views over them. The three cached views (pdoConfigs, coeDictionary,
    /// processDataLayout) stay null until first read and are set back to null by Reload. The
    /// constructor is protected, so instances come from Create or a subclass, and only Create
    /// attaches a mode handler.
    /// </summary>
    internal class SlaveConfiguration2
    {
        /// <summary>
        /// The slave this configuration belongs to. Its slave context holds the CoE init command
        /// list and the process variable lists that the builders below read and extend.
        /// </summary>
        private readonly EcEniSlave slave;
        /// <summary>
        /// Built on the first read of PdoConfigs and kept until Reload clears it. Values stored
        /// after the last build therefore show up in PdoConfigs only once the cache has been
        /// dropped.
        /// </summary>
        private List<PdoConfig> pdoConfigs;
        /// <summary>
        /// Chosen once in Create from ActiveDescription.DeviceType. It is null when no description
        /// matched or no type name matched. In that case Reload returns true at once, and the lazy
        /// properties create empty objects without calling any hook.
        /// </summary>
        private SlaveModeHandler modeHandler;
        /// <summary>
        /// Created empty on first read of CoeDictionary and reset by Reload, so Prepare runs once
        /// per cache lifetime.
        /// </summary>
        private CoeDictionary2 coeDictionary;
        /// <summary>
        /// Created empty on first read of ProcessDataLayout and reset by Reload, so Activate runs
        /// once per cache lifetime.
        /// </summary>
        private ProcessDataLayout2 processDataLayout;

        /// <summary>
        /// Set to true only by the constructor, when a matching description was found. Nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool IsConfigured { get; private set; }

        /// <summary>
        /// Type name of the identity that matched the slave; stays null when no description was
        /// found.
        /// </summary>
        public string SourceName { get; private set; }

        public List<PdoConfig> PdoConfigs
        {
            // Builds on first access through BuildPdoConfigs, and the same list is returned until
            // Reload sets the field to null.
            get { return this.pdoConfigs ?? (this.pdoConfigs = this.BuildPdoConfigs()); }
        }

        /// <summary>
        /// User-entered entry values keyed by BuildEntryKey. An entry with no key here reads back
        /// as its description text (see GetEntryValue), so having no stored value means showing the
        /// default.
        /// </summary>
        public Dictionary<string, string> Settings { get; private set; }

        public bool IsModeActive
        {
            // False when no handler is attached; otherwise whatever the handler's IsReady reports,
            // which is always false for the base SlaveModeHandler.
            get { return this.modeHandler != null && this.modeHandler.IsReady(); }
        }

        /// <summary>
        /// Recomputed by Reload: cleared first, then Padding is added when a handler and a
        /// description exist and the description flags HasDefaultTx.
        /// </summary>
        public List<ConfigFlag> ValidationFlags { get; set; }

        internal EcEniSlave Slave
        {
            get { return this.slave; }
        }

        /// <summary>
        /// The description found for the slave at construction. ActiveDescription starts as the
        /// same object and is the one every other member reads. Replacing ActiveDescription changes
        /// what the builders use, and cached PdoConfigs keep the old definitions until Reload
        /// clears them.
        /// </summary>
        internal DeviceDescriptionLoader.DeviceDescription BaseDescription { get; set; }

        internal DeviceDescriptionLoader.DeviceDescription ActiveDescription { get; set; }

        public bool HasFlag(ConfigFlag flag)
        {
            // Linear scan of ValidationFlags; duplicates in the list do not change the result, and
            // ValidationFlags must not be null.
            return this.ValidationFlags.Any<ConfigFlag>(item => item == flag);
        }

        public CoeDictionary2 CoeDictionary
        {
            get
            {
                // The field is assigned before Prepare runs, so a handler that reads CoeDictionary
                // from inside Prepare gets this same object instead of entering this branch again.
                if (this.coeDictionary == null)
                {
                    this.coeDictionary = new CoeDictionary2();
                    if (this.modeHandler != null)
                    {
                        this.modeHandler.Prepare();
                    }
                }

                return this.coeDictionary;
            }
        }

        public ProcessDataLayout2 ProcessDataLayout
        {
            get
            {
                // Same pattern as CoeDictionary: the field is set before Activate runs, so reading
                // ProcessDataLayout from inside Activate returns the new, empty layout rather than
                // recursing.
                if (this.processDataLayout == null)
                {
                    this.processDataLayout = new ProcessDataLayout2();
                    if (this.modeHandler != null)
                    {
                        this.modeHandler.Activate();
                    }
                }

                return this.processDataLayout;
            }
        }

        /// <summary>
        /// Looks up a description that matches the slave's type, vendor, product and revision. With
        /// no match, every description property stays null, IsConfigured stays false and SourceName
        /// stays null.
        /// </summary>
        protected SlaveConfiguration2(EcEniSlave slave)
        {
            this.ValidationFlags = new List<ConfigFlag>();
            this.slave = slave;
            this.Settings = new Dictionary<string, string>();
            // FindDescription returns null for a slave with an empty Type or an unknown identity,
            // which leaves the object unconfigured.
            this.BaseDescription = DeviceDescriptionLoader.FindDescription(this.slave);
            if (this.BaseDescription != null)
            {
                this.ActiveDescription = this.BaseDescription;
                this.IsConfigured = true;
                // FindIdentity cannot return null here: FindDescription returned this very object
                // only after its FindIdentity matched the same slave.
                this.SourceName = this.ActiveDescription.FindIdentity(this.slave).TypeName;
                // A description flagged HasDefaultRx removes ECoePdoUpload from the slave's
                // feature set. The removal happens once, here, and nothing in this class adds the
                // feature back.
                if (this.slave.Features.Contains(EcEniSlave.EFeature.ECoePdoUpload) && this.ActiveDescription.Flags.HasDefaultRx)
                {
                    this.slave.Features.Remove(EcEniSlave.EFeature.ECoePdoUpload);
                }
            }
        }

        /// <summary>
        /// Factory that builds the configuration and attaches the handler that matches the
        /// description's DeviceType. The checks are separate ifs, so if more than one name matched,
        /// the last assignment would win. With no description or no matching name, the handler
        /// stays null.
        /// </summary>
        public static SlaveConfiguration2 Create(EcEniSlave slave)
        {
            // When this argument check returns true, Create returns null and builds nothing.
            if (Logger.InternalError.AssertArgument(slave != null, Messages.pY()))
            {
                return null;
            }

            SlaveConfiguration2 configuration = new SlaveConfiguration2(slave);
            if (configuration.ActiveDescription != null)
            {
                if (configuration.ActiveDescription.DeviceType.Equals(Messages.py()))
                {
                    configuration.modeHandler = new SlaveConfigurator(configuration);
                }

                if (configuration.ActiveDescription.DeviceType.Equals(Messages.pZ()))
                {
                    configuration.modeHandler = new CoeInitConfigurator(configuration);
                }

                if (configuration.ActiveDescription.DeviceType.Equals(Messages.MW()))
                {
                    configuration.modeHandler = new ModuleWriter(configuration);
                }

                if (configuration.ActiveDescription.DeviceType.Equals(Messages.Mw()))
                {
                    configuration.modeHandler = new TableRewriter(configuration);
                }

                if (configuration.ActiveDescription.DeviceType.Equals(Messages.pz()))
                {
                    configuration.modeHandler = new EniSlaveConfigurator(configuration);
                }

                if (configuration.ActiveDescription.DeviceType.Equals(Messages.QA()))
                {
                    configuration.modeHandler = new LayoutBuilder(configuration);
                }

                if (configuration.ActiveDescription.DeviceType.Equals(Messages.Qa()))
                {
                    configuration.modeHandler = new SlaveConfigurator2(configuration);
                }
            }

            return configuration;
        }

        /// <summary>
        /// Replaces rather than merges: this object's settings are emptied before other's pairs are
        /// copied in. Cached PdoConfigs keep the values they were built with until Reload clears
        /// the cache.
        /// </summary>
        public void CopySettingsFrom(SlaveConfiguration2 other)
        {
            this.Settings.Clear();
            foreach (KeyValuePair<string, string> setting in other.Settings)
            {
                this.Settings.Add(setting.Key, setting.Value);
            }
        }

        /// <summary>
        /// Turns the active description's input-direction data types into object-dictionary types,
        /// with the size in bits set to ByteSize times 8 (ByteSize 4 gives BitSize 32). Output and
        /// Unknown definitions are skipped. When none are inputs, the library's default type list
        /// is returned instead of an empty list. ActiveDescription must be non-null.
        /// </summary>
        public List<EcEniSlaveCoe.OdDataType> GetOdDataTypes()
        {
            List<EcEniSlaveCoe.OdDataType> dataTypes = new List<EcEniSlaveCoe.OdDataType>();
            foreach (DeviceDescriptionLoader.DataTypeDefinition definition in this.ActiveDescription.DataTypes)
            {
                if (definition.Direction == DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input)
                {
                    EcEniSlaveCoe.OdDataType dataType = new EcEniSlaveCoe.OdDataType()
                    {
                        BitSize = definition.ByteSize * 8u,
                        Name = definition.Name
                    };
                    dataTypes.Add(dataType);
                }
            }

            if (dataTypes.Count <= 0)
            {
                return EcEniSlaveCoe.OdDataType.BuildListWithDefaultDataTypes();
            }

            return dataTypes;
        }

        /// <summary>
        /// Re-evaluates the validation flags and drops the cached views. It returns true without
        /// touching the caches when there is no handler or no description. It returns false when
        /// the handler is not supported, and the Padding flag is still set in that case. Otherwise
        /// it clears pdoConfigs, coeDictionary and processDataLayout.
        /// </summary>
        public bool Reload()
        {
            this.ValidationFlags.Clear();
            if (this.modeHandler == null)
            {
                return true;
            }

            if (this.ActiveDescription == null)
            {
                return true;
            }

            // Padding has to be in ValidationFlags before the builders run, because
            // AddDataTypeVariables checks it to decide whether to append a padding element.
            if (this.ActiveDescription.Flags.HasDefaultTx)
            {
                this.ValidationFlags.Add(ConfigFlag.Padding);
            }

            if (!this.modeHandler.IsSupported())
            {
                return false;
            }

            // After these three lines, the next read of PdoConfigs rebuilds from the current
            // Settings, and the next reads of CoeDictionary and ProcessDataLayout call Prepare and
            // Activate again.
            this.pdoConfigs = null;
            this.coeDictionary = null;
            this.processDataLayout = null;
            // A ready handler must also report RequiresSync. Otherwise false is returned, with the
            // caches already dropped. When it does, the slave's ENI document is marked dirty and
            // true is returned.
            if (this.modeHandler.IsReady())
            {
                if (!this.modeHandler.RequiresSync())
                {
                    return false;
                }

                this.slave.GetEniDocument().SetDirty(true);
            }

            return true;
        }

        /// <summary>
        /// Projects each PdoDefinition of the active description into a PdoConfig with one
        /// PdoEntryConfig per entry, in description order. Each entry keeps its ProcessDataEntry in
        /// CachedValue, which the index-based getters and setters cast back to compute the settings
        /// key. With no active description the result is empty, and that empty list stays cached
        /// until Reload.
        /// </summary>
        private List<PdoConfig> BuildPdoConfigs()
        {
            List<PdoConfig> configs = new List<PdoConfig>();
            if (this.ActiveDescription == null)
            {
                return configs;
            }

            foreach (DeviceDescriptionLoader.PdoDefinition pdo in this.ActiveDescription.PdoDefinitions)
            {
                PdoConfig config = new PdoConfig();
                config.Owner = this;
                config.Index = pdo.Index;
                config.Name = pdo.Name;
                config.IsMandatory = pdo.IsMandatory;
                // Tag keeps the source definition so callers can get back from the editable
                // PdoConfig to the parsed PdoDefinition.
                config.Tag = pdo;
                foreach (DeviceDescriptionLoader.ProcessDataEntry entry in pdo.Entries)
                {
                    PdoEntryConfig entryConfig = new PdoEntryConfig();
                    entryConfig.PdoConfig = config;
                    entryConfig.CachedValue = entry;
                    entryConfig.Name = entry.Name;
                    entryConfig.DataType = entry.DataType;
                    entryConfig.BitSize = entry.BitSize;
                    // Every entry needs a DisplayName here, because Equals is called on it; an
                    // entry read without that node has a null DisplayName.
                    entryConfig.IsSpecialType = entry.DisplayName.Equals(Messages.Ka());
                    // Value is the stored setting or, if none, the entry's description text.
                    // ValueObject is that same string parsed by DataType: for example, text "12"
                    // under an int type becomes the boxed int 12.
                    string value = this.GetEntryValue(entry);
                    entryConfig.ValueObject = ConvertEntryValue(entry, value);
                    entryConfig.Value = value;
                    entryConfig.Description = entry.Description;
                    // The entry's Unit text is read as a "key=value;key=value" option list; see
                    // ParseKeyValueList.
                    entryConfig.Options = ParseKeyValueList(entry.Unit);
                    entryConfig.IsEnabled = entry.IsEnabled;
                    config.Entries.Add(entryConfig);
                }

                configs.Add(config);
            }

            return configs;
        }

        /// <summary>
        /// Returns true only when the file can be read far enough to reach its root element and
        /// that element's name equals Messages.QB(). Any exception from opening or reading, such as
        /// a missing file or malformed XML, is swallowed and gives false.
        /// </summary>
        public static bool IsValidDescriptionFile(string path)
        {
            try
            {
                using (Stream stream = File.OpenRead(path))
                {
                    XmlReader reader = XmlReader.Create(new StreamReader(stream));
                    reader.MoveToContent();
                    if (reader.Name.Equals(Messages.QB()))
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// subIndex is a zero-based position in the entry list of the first PdoConfig whose Index
        /// matches; subIndex 2 needs at least three entries. The first PdoConfig with that index
        /// and enough entries is used, and false is returned when none qualifies. Reading
        /// PdoConfigs may build the cache first.
        /// </summary>
        public bool SetEntryValueByIndex(uint index, uint subIndex, object value, bool deferReload = false)
        {
            foreach (PdoConfig config in this.PdoConfigs)
            {
                if (config.Index == index && config.Entries.Count > subIndex)
                {
                    return this.SetEntryValue(config.Entries[(int)subIndex], value, deferReload);
                }
            }

            return false;
        }

        /// <summary>
        /// Stores value.ToString() under the entry's settings key, so value must be non-null.
        /// entry.CachedValue must hold the ProcessDataEntry the entry was built from. With
        /// deferReload the cached views keep the old value until a later Reload. Otherwise Reload
        /// runs and the ENI document is flagged as changed. True is returned either way, whatever
        /// Reload reports.
        /// </summary>
        public bool SetEntryValue(PdoEntryConfig entry, object value, bool deferReload = false)
        {
            this.StoreEntryValue((DeviceDescriptionLoader.ProcessDataEntry)entry.CachedValue, value.ToString());
            if (deferReload)
            {
                return true;
            }

            this.Reload();
            this.slave.GetEniDocument().SetChanged();
            return true;
        }

        /// <summary>
        /// Splits on ';', then each item on '='. Only items with exactly one '=' are kept, with
        /// both sides trimmed. Example: " 0=Off ; 1 = On;bad;a=b=c" gives Key "0"/Value "Off" and
        /// Key "1"/Value "On"; "bad" and "a=b=c" are dropped. Null gives an empty list, and so does
        /// an empty string, since its single empty item has no '='.
        /// </summary>
        internal static List<KeyValueOption> ParseKeyValueList(string text)
        {
            List<KeyValueOption> options = new List<KeyValueOption>();
            if (text == null)
            {
                return options;
            }

            string[] items = text.Split(';');
            if (items.Length == 0)
            {
                return options;
            }

            foreach (string item in items)
            {
                string[] parts = item.Split('=');
                if (parts.Length == 2)
                {
                    KeyValueOption option = new KeyValueOption();
                    option.Value = parts[1].Trim();
                    option.Key = parts[0].Trim();
                    options.Add(option);
                }
            }

            return options;
        }

        /// <summary>
        /// The key combines the owning PDO's Index with the entry's position in that PDO's Entries
        /// list, formatted with Messages.aP(). Because the position comes from IndexOf, a key stays
        /// the same only while the entries keep their order. The entry's Pdo must point at the
        /// definition whose list holds it, or IndexOf gives -1.
        /// </summary>
        private static string BuildEntryKey(DeviceDescriptionLoader.ProcessDataEntry entry)
        {
            return string.Format(Messages.aP(), entry.Pdo.Index, entry.Pdo.Entries.IndexOf(entry));
        }

        /// <summary>
        /// Falls back to entry.Description when nothing is stored, so an untouched entry shows its
        /// description text as its value.
        /// </summary>
        internal string GetEntryValue(DeviceDescriptionLoader.ProcessDataEntry entry)
        {
            string key = BuildEntryKey(entry);
            if (!this.Settings.ContainsKey(key))
            {
                return entry.Description;
            }

            return this.Settings[key];
        }

        /// <summary>
        /// Overwrites an existing value for the key, otherwise adds one, so a key never appears
        /// twice and the last store wins.
        /// </summary>
        internal void StoreEntryValue(DeviceDescriptionLoader.ProcessDataEntry entry, string value)
        {
            string key = BuildEntryKey(entry);
            if (this.Settings.ContainsKey(key))
            {
                this.Settings[key] = value;
                return;
            }

            this.Settings.Add(key, value);
        }

        /// <summary>
        /// Parses text by the entry's data type name. Names are tested in order and the first match
        /// decides. A failed parse, including text out of range for the type, gives zero of that
        /// branch's type: "300" in a byte branch becomes (byte)0, and "-1" in the Qc branch becomes
        /// (ushort)0. A name that matches no branch leaves the text as a string. entry.DataType
        /// must be non-null.
        /// </summary>
        internal static object ConvertEntryValue(DeviceDescriptionLoader.ProcessDataEntry entry, string text)
        {
            string dataType = entry.DataType;
            if (dataType.Equals(Messages.eQ()))
            {
                int intValue;
                return int.TryParse(text, out intValue) ? intValue : 0;
            }

            if (dataType.Equals(Messages.eS()))
            {
                byte byteValue;
                return byte.TryParse(text, out byteValue) ? byteValue : (byte)0;
            }

            if (dataType.Equals(Messages.Qb()))
            {
                byte byteValue;
                return byte.TryParse(text, out byteValue) ? byteValue : (byte)0;
            }

            if (dataType.Equals(Messages.QC()))
            {
                int intValue;
                return int.TryParse(text, out intValue) ? intValue : 0;
            }

            if (dataType.Equals(Messages.Qc()))
            {
                ushort ushortValue;
                return ushort.TryParse(text, out ushortValue) ? ushortValue : (ushort)0;
            }

            if (dataType.Equals(Messages.QD()))
            {
                uint uintValue;
                return uint.TryParse(text, out uintValue) ? uintValue : 0u;
            }

            if (dataType.Equals(Messages.Qd()))
            {
                ulong ulongValue;
                return ulong.TryParse(text, out ulongValue) ? ulongValue : 0UL;
            }

            if (dataType.Equals(Messages.QE()))
            {
                sbyte sbyteValue;
                return sbyte.TryParse(text, out sbyteValue) ? sbyteValue : (sbyte)0;
            }

            if (dataType.Equals(Messages.Qe()))
            {
                short shortValue;
                return short.TryParse(text, out shortValue) ? shortValue : (short)0;
            }

            if (dataType.Equals(Messages.QF()))
            {
                int intValue;
                return int.TryParse(text, out intValue) ? intValue : 0;
            }

            return text;
        }

        /// <summary>
        /// Returns the source ProcessDataEntry of the first entry whose Name equals name, searching
        /// PdoConfigs in order. Null or empty names and names not found give null. Reading
        /// PdoConfigs may build the cache.
        /// </summary>
        internal DeviceDescriptionLoader.ProcessDataEntry FindEntry(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (PdoConfig config in this.PdoConfigs)
            {
                PdoEntryConfig entry = config.Entries.Find(item => item.Name == name);
                if (entry != null)
                {
                    return (DeviceDescriptionLoader.ProcessDataEntry)entry.CachedValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the slave's CoE init commands from a description. New commands are built first,
        /// since building reads PdoConfigs and Settings. Each sync manager's old command is then
        /// removed and the new ones appended. Removing before AddObjects keeps the fresh commands
        /// out of RemoveObjects' reach.
        /// </summary>
        internal void ApplyDescription(DeviceDescriptionLoader.DeviceDescription description)
        {
            List<CoeCommand> commands = new List<CoeCommand>();
            this.AddVariablesFromDescription(description, commands);
            this.RemoveObjects(description);
            this.AddObjects(commands);
        }

        /// <summary>
        /// For each sync manager definition, removes the first init command whose LengthLimit
        /// equals the definition's Index and whose Offset equals its ControlType. This is the same
        /// pair AddVariablesFromDescription writes. At most one command is removed per definition,
        /// so further commands with the same pair remain.
        /// </summary>
        internal void RemoveObjects(DeviceDescriptionLoader.DeviceDescription description)
        {
            foreach (DeviceDescriptionLoader.SyncManagerDefinition syncManager in description.SyncManagers)
            {
                foreach (CoeCommand command in this.slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
                {
                    if (command.GetLengthLimit() == syncManager.Index && command.GetOffset() == syncManager.ControlType)
                    {
                        // The break right after Remove is needed: continuing a foreach over a
                        // List<T> after changing it throws InvalidOperationException.
                        this.slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(command);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first init command whose LengthLimit and Offset equal index and
        /// subIndex; it returns straight after Remove for the same enumeration reason as
        /// RemoveObjects.
        /// </summary>
        internal void RemoveObject(uint index, uint subIndex)
        {
            foreach (CoeCommand command in this.slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
            {
                if (command.GetLengthLimit() == index && command.GetOffset() == subIndex)
                {
                    this.slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(command);
                    return;
                }
            }
        }

        /// <summary>
        /// Empties the slave context's whole init command list, not only the commands created from
        /// a description.
        /// </summary>
        internal void ClearObjects()
        {
            this.slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Clear();
        }

        /// <summary>
        /// Appends without looking for commands with the same pair; inside ApplyDescription it is
        /// RemoveObjects that keeps the pairs from repeating.
        /// </summary>
        internal void AddObjects(List<CoeCommand> commands)
        {
            this.slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.AddRange(commands);
        }

        /// <summary>
        /// Builds one CoE init command per sync manager definition. The definition's Index and
        /// ControlType are stored through SetLengthLimit and SetOffset, the pair that RemoveObjects
        /// and BuildObjectKey read back. The payload is the bytes of every name in PdoNames,
        /// concatenated in order.
        /// </summary>
        internal void AddVariablesFromDescription(DeviceDescriptionLoader.DeviceDescription description, List<CoeCommand> commands)
        {
            foreach (DeviceDescriptionLoader.SyncManagerDefinition syncManager in description.SyncManagers)
            {
                CoeCommand command = new CoeCommand();
                command.SetIsLocked(true);
                command.SetSortOrder(1u);
                command.SetIsEnabled(syncManager.IsEnabled);
                command.SetLabel(syncManager.Name);
                command.SetLengthLimit(syncManager.Index);
                command.SetOffset(syncManager.ControlType);
                command.SetPages(new List<BlockKind>()
                {
                    BlockKind.Block2
                });
                using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
                {
                    foreach (string pdoName in syncManager.PdoNames)
                    {
                        // Starts empty, so a reference that finds no usable value adds no bytes to
                        // the payload.
                        byte[] data = new byte[0];
                        // Names with the Qf prefix refer to a configured entry as "index:position"
                        // once the prefix is replaced with Messages.N(); any other name is decoded
                        // as literal hex bytes.
                        if (pdoName.StartsWith(Messages.Qf()))
                        {
                            string[] parts = pdoName.Replace(Messages.Qf(), Messages.N()).Split(':');
                            if (parts.Length != 2)
                            {
                                continue;
                            }

                            // Both parsers are checked against uint.MaxValue, and a name with
                            // either part equal to it is skipped without adding bytes.
                            uint index = EniFileWriter.ReadUInt(parts[0], null, null);
                            uint subIndex = EcEniEngine.EcXmlUtility.ParseUint(parts[1], null, null);
                            if (index == uint.MaxValue || subIndex == uint.MaxValue)
                            {
                                continue;
                            }

                            // Only PdoConfigs with the same Index are used. Too few entries ends
                            // the search, and an empty stored value moves on to the next PdoConfig
                            // with the same Index. Otherwise the value is encoded and the search
                            // stops.
                            foreach (PdoConfig config in this.PdoConfigs)
                            {
                                if (config.Index != index)
                                {
                                    continue;
                                }

                                if (config.Entries.Count <= subIndex)
                                {
                                    break;
                                }

                                PdoEntryConfig entry = config.Entries[(int)subIndex];
                                string value = this.GetEntryValue((DeviceDescriptionLoader.ProcessDataEntry)entry.CachedValue);
                                if (value.Length == 0)
                                {
                                    continue;
                                }

                                string dataType = entry.DataType;
                                // Fixed encodings by type name: Qb gives one byte, Qc two bytes
                                // and QD four bytes. The multi-byte types go through BitConverter
                                // in machine byte order, so 258 under Qc gives {2, 1} on a
                                // little-endian machine. Convert throws on text that is not a
                                // number in range.
                                if (dataType == Messages.Qb())
                                {
                                    data = new byte[]
                                    {
                                        Convert.ToByte(value)
                                    };
                                    Array.Resize<byte>(ref data, 1);
                                }
                                else if (dataType == Messages.Qc())
                                {
                                    data = BitConverter.GetBytes(Convert.ToUInt16(value));
                                }
                                else if (dataType == Messages.QD())
                                {
                                    data = BitConverter.GetBytes(Convert.ToUInt32(value));
                                }
                                else
                                {
                                    // For any other type, a QG-prefixed type is decoded from the
                                    // value as hex text. When the entry has options, the option
                                    // selected by ValueObject then replaces those bytes, and its
                                    // Key is encoded according to the type name.
                                    if (entry.DataType.StartsWith(Messages.QG()))
                                    {
                                        data = Topology.ValueConverter.HexToBytes(value);
                                    }

                                    if (entry.Options != null && entry.Options.Count > 0)
                                    {
                                        // ValueObject is used as a position in Options. A position
                                        // at or past the end keeps whatever data held before, for
                                        // example the hex bytes.
                                        int optionIndex = Convert.ToInt32(entry.ValueObject);
                                        if (optionIndex < entry.Options.Count)
                                        {
                                            string key = entry.Options[optionIndex].Key;
                                            dataType = entry.DataType;
                                            if (dataType == Messages.eQ())
                                            {
                                                data = new byte[]
                                                {
                                                    Convert.ToByte(key)
                                                };
                                            }
                                            else if (dataType == Messages.eS())
                                            {
                                                data = new byte[]
                                                {
                                                    Convert.ToByte(key)
                                                };
                                            }
                                            else if (dataType == Messages.QE())
                                            {
                                                data = new byte[]
                                                {
                                                    (byte)Convert.ToSByte(key)
                                                };
                                            }
                                            else if (dataType == Messages.QF())
                                            {
                                                data = BitConverter.GetBytes(Convert.ToInt32(key));
                                            }
                                            else if (dataType == Messages.QC())
                                            {
                                                // The int's four bytes, in machine order, are cut to
                                                // the first one: key "3" gives {3, 0, 0, 0} and then
                                                // {3} on a little-endian machine.
                                                data = BitConverter.GetBytes(Convert.ToInt32(key));
                                                Array.Resize<byte>(ref data, 1);
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                        }
                        else
                        {
                            // Literal hex names are decoded as they are; the result is
                            // null-checked before it is written.
                            data = Topology.ValueConverter.HexToBytes(pdoName);
                        }

                        if (data != null)
                        {
                            writer.Write(data);
                        }
                    }

                    // The buffer is read before the using block disposes the writer and its
                    // stream.
                    command.SetPayload(((MemoryStream)writer.BaseStream).ToArray());
                }

                // A command is kept only when GetData() reports bytes, so a sync manager whose
                // names yield nothing adds no command.
                if (command.GetData() != null && command.GetData().Length != 0)
                {
                    commands.Add(command);
                }
            }
        }

        /// <summary>
        /// Same lookup rule as SetEntryValueByIndex: subIndex is a zero-based position, and the
        /// first PdoConfig with enough entries wins. Returns the stored value or the description
        /// text, or null when nothing matches. Reading PdoConfigs may build the cache.
        /// </summary>
        internal string GetEntryValueByIndex(uint index, uint subIndex)
        {
            foreach (PdoConfig config in this.PdoConfigs)
            {
                if (config.Index == index && config.Entries.Count > subIndex)
                {
                    return this.GetEntryValue((DeviceDescriptionLoader.ProcessDataEntry)config.Entries[(int)subIndex].CachedValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the same result as GetEntryValueByIndex but walks ActiveDescription's definitions
        /// directly, so it neither builds nor reads the PdoConfigs cache. ActiveDescription must be
        /// non-null.
        /// </summary>
        internal string GetPdoEntryValue(uint index, uint subIndex)
        {
            foreach (DeviceDescriptionLoader.PdoDefinition pdo in this.ActiveDescription.PdoDefinitions)
            {
                if (pdo.Index == index && pdo.Entries.Count > subIndex)
                {
                    return this.GetEntryValue(pdo.Entries[(int)subIndex]);
                }
            }

            return null;
        }

        /// <summary>
        /// True only when a value has been stored for that entry. An entry that reads back its
        /// default description text gives false, and so does a position that matches no PdoConfig.
        /// </summary>
        public bool HasEntryValue(uint index, uint subIndex)
        {
            foreach (PdoConfig config in this.PdoConfigs)
            {
                if (config.Index == index && config.Entries.Count > subIndex)
                {
                    string key = BuildEntryKey((DeviceDescriptionLoader.ProcessDataEntry)config.Entries[(int)subIndex].CachedValue);
                    return this.Settings.ContainsKey(key);
                }
            }

            return false;
        }

        /// <summary>
        /// number is one-based and is added to two fixed base indexes: number 1 targets pdos 6656
        /// and 5632, and number 3 targets 6658 and 5634. Each pdo found gets an empty entry list
        /// through PdosData.Write. A pdo that does not exist is skipped without error.
        /// </summary>
        internal void ClearPdoEntries(int number)
        {
            EcEniSlavePdo.Pdo txPdo = this.slave.PdosData.Pdos.FirstOrDefault(pdo => pdo.Index == 6656 + (number - 1));
            if (txPdo != null)
            {
                // The entries are copied with ToList and the copy is cleared, so the pdo's own
                // collection is not changed here; only the empty list is passed to Write.
                List<EcEniSlavePdo.PdoEntry> txEntries = txPdo.PdoEntries.ToList();
                txEntries.Clear();
                this.slave.PdosData.Write(txPdo, null, txEntries, false);
            }

            EcEniSlavePdo.Pdo rxPdo = this.slave.PdosData.Pdos.FirstOrDefault(pdo => pdo.Index == 5632 + (number - 1));
            if (rxPdo != null)
            {
                List<EcEniSlavePdo.PdoEntry> rxEntries = rxPdo.PdoEntries.ToList();
                rxEntries.Clear();
                this.slave.PdosData.Write(rxPdo, null, rxEntries, false);
            }
        }

        /// <summary>
        /// Compares two command lists by concatenating a text key per command, so the result
        /// depends on order: the same commands in another order compare unequal. Each key covers
        /// LengthLimit, Offset, SortOrder and the hex form of the data. Label, pages and enabled
        /// state do not take part.
        /// </summary>
        internal static bool ObjectsEqual(List<CoeCommand> first, List<CoeCommand> second)
        {
            string firstKey = first.Aggregate<CoeCommand, string>(Messages.N(), (key, command) => key + BuildObjectKey(command));
            string secondKey = second.Aggregate<CoeCommand, string>(Messages.N(), (key, command) => key + BuildObjectKey(command));
            return firstKey.Equals(secondKey);
        }

        private static string BuildObjectKey(CoeCommand command)
        {
            // Fields are appended in a fixed order, and the data go in as hex text so that equal
            // bytes give equal text.
            return Messages.N() + command.GetLengthLimit() + command.GetOffset() + command.GetSortOrder() + Topology.ValueConverter.ToHexString(command.GetData());
        }

        /// <summary>
        /// Same order-sensitive comparison for process variables. Each key covers Sequence, both
        /// nullable flags, and the Index, SubIndex and BitLength of every item. Names, Text and
        /// IsEnabled do not take part.
        /// </summary>
        internal static bool ObjectsEqual(List<ProcessVariable> first, List<ProcessVariable> second)
        {
            string firstKey = first.Aggregate<ProcessVariable, string>(Messages.N(), (key, variable) => key + BuildVariableKey(variable));
            string secondKey = second.Aggregate<ProcessVariable, string>(Messages.N(), (key, variable) => key + BuildVariableKey(variable));
            return firstKey.Equals(secondKey);
        }

        /// <summary>
        /// A null flag is written as Messages.Qg() and a set flag as its bool text, so null and
        /// false give different keys. BuildVariables with clearFalseFlags turns false into null and
        /// so changes the key.
        /// </summary>
        private static string BuildVariableKey(ProcessVariable variable)
        {
            string key = Messages.N();
            key = key + variable.Sequence;
            string firstFlag;
            if (!variable.RequiredFlag.HasValue)
            {
                firstFlag = Messages.Qg();
            }
            else
            {
                firstFlag = variable.RequiredFlag.Value.ToString();
            }

            key = key + firstFlag;
            string secondFlag;
            if (!variable.ProhibitedFlag.HasValue)
            {
                secondFlag = Messages.Qg();
            }
            else
            {
                secondFlag = variable.ProhibitedFlag.Value.ToString();
            }

            key = key + secondFlag;
            foreach (VariableElement element in variable.Items)
            {
                key = key + element.Index;
                key = key + element.SubIndex;
                key = key + element.BitLength;
            }

            return key;
        }

        /// <summary>
        /// Builds variables from the description's mappings, keeping false flags, and files each
        /// one into the slave context. Region.Second goes to RxPdos and anything else to TxPdos;
        /// when the slave supports EMdp, Shapes and Markers are used instead.
        /// </summary>
        internal void AddProcessVariables(DeviceDescriptionLoader.DeviceDescription description)
        {
            List<ProcessVariable> variables = new List<ProcessVariable>();
            this.BuildVariables(description, variables, false);
            foreach (ProcessVariable variable in variables)
            {
                List<ProcessVariable> target = variable.Kind == Region.Second ? this.slave.GetSlaveContext().Configuration.RxPdos : this.slave.GetSlaveContext().Configuration.TxPdos;
                if (this.slave.IsSupported(EcEniSlave.EFeature.EMdp))
                {
                    target = variable.Kind == Region.Second ? this.slave.GetSlaveContext().EsiInfo.Shapes : this.slave.GetSlaveContext().EsiInfo.Markers;
                }

                // A variable whose Sequence already exists in its target list is not added, so
                // existing variables are never replaced; the first one with a Sequence wins.
                if (!target.Any<ProcessVariable>(item => item.Sequence == variable.Sequence))
                {
                    target.Add(variable);
                }
            }
        }

        /// <summary>
        /// Copies names, comment, root name and swap setting from source elements onto target
        /// elements. Targets are matched first by variable Sequence, then by element Index and
        /// SubIndex. Variables with no match in target, and elements with no matching target
        /// element, are left out without error.
        /// </summary>
        internal static void LinkVariables(List<ProcessVariable> source, List<ProcessVariable> target, List<FileHeader> links, List<FileHeader> matchedLinks)
        {
            foreach (ProcessVariable variable in source)
            {
                ProcessVariable match = target.FirstOrDefault(item => item.Sequence == variable.Sequence);
                if (match != null)
                {
                    foreach (VariableElement element in variable.Items)
                    {
                        // Elements with a RootVarName but no DataType are skipped.
                        // AddDataTypeVariables builds the filler and remainder pieces of a split
                        // data type that way, so only the leading named element carries names
                        // across.
                        if (!string.IsNullOrEmpty(element.RootVarName) && element.DataType == null)
                        {
                            continue;
                        }

                        VariableElement matchElement = match.Items.FirstOrDefault(item => item.Index == element.Index && item.SubIndex == element.SubIndex);
                        if (matchElement != null)
                        {
                            matchElement.Name = element.Name;
                            matchElement.Comment = element.Comment;
                            matchElement.CustomProcessVariableName = element.CustomProcessVariableName;
                            matchElement.RootVarName = element.RootVarName;
                            matchElement.SwapData = element.SwapData;
                            // A link is matched on Version equal to the variable's Sequence, Flags
                            // to the element's Index and Checksum to its SubIndex. Only the first
                            // such link is appended to matchedLinks for each element that was
                            // matched.
                            FileHeader link = links.FirstOrDefault(item => item.Version == variable.Sequence && item.Flags == element.Index && item.Checksum == element.SubIndex);
                            if (link != null)
                            {
                                matchedLinks.Add(link);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Files ready-made variables into the slave context with the same target choice and the
        /// same skip-on-existing-Sequence rule as AddProcessVariables.
        /// </summary>
        internal void AddVariablesFromDescription(DeviceDescriptionLoader.DeviceDescription description, List<ProcessVariable> variables)
        {
            foreach (ProcessVariable variable in variables)
            {
                List<ProcessVariable> target = variable.Kind == Region.Second ? this.slave.GetSlaveContext().Configuration.RxPdos : this.slave.GetSlaveContext().Configuration.TxPdos;
                if (this.slave.IsSupported(EcEniSlave.EFeature.EMdp))
                {
                    target = variable.Kind == Region.Second ? this.slave.GetSlaveContext().EsiInfo.Shapes : this.slave.GetSlaveContext().EsiInfo.Markers;
                }

                if (!target.Any<ProcessVariable>(item => item.Sequence == variable.Sequence))
                {
                    target.Add(variable);
                }
            }
        }

        /// <summary>
        /// Turns each RxMappings entry into a ProcessVariable. The two passes over Region.First and
        /// Region.Second set the output order: all non-excluded mappings first, then all excluded
        /// ones, each group in source order. Excluded mappings get Kind Region.Second, which later
        /// decides the target list.
        /// </summary>
        internal void BuildVariables(DeviceDescriptionLoader.DeviceDescription description, List<ProcessVariable> variables, bool clearFalseFlags = false)
        {
            foreach (Region region in new Region[]
            {
                Region.First,
                Region.Second
            })
            {
                foreach (DeviceDescriptionLoader.PdoMapping mapping in description.RxMappings)
                {
                    if (region == Region.First && mapping.IsExcluded || region == Region.Second && !mapping.IsExcluded)
                    {
                        continue;
                    }

                    ProcessVariable variable = new ProcessVariable(mapping.IsExcluded ? Region.Second : Region.First);
                    variable.Sequence = mapping.Index;
                    variable.Text = mapping.Name;
                    variable.IsEnabled = mapping.IsDefault;
                    variable.RequiredFlag = new bool?(mapping.IsRequired);
                    variable.ProhibitedFlag = new bool?(mapping.IsChecked);
                    // A mapping without entries is always marked prohibited, whatever flag the
                    // description gave.
                    if (mapping.Entries.Count == 0)
                    {
                        variable.ProhibitedFlag = new bool?(true);
                    }

                    // With clearFalseFlags, a false flag becomes null, which BuildVariableKey
                    // writes differently from false; a true flag stays true.
                    if (clearFalseFlags)
                    {
                        if (variable.RequiredFlag == false)
                        {
                            variable.RequiredFlag = default(bool?);
                        }

                        if (variable.ProhibitedFlag == false)
                        {
                            variable.ProhibitedFlag = default(bool?);
                        }
                    }

                    // IndexOfUsage is asked about Source3 for excluded mappings and Source4
                    // otherwise. Only a positive result sets MinValue. MaxValue is then taken from
                    // FindRuleLimit when it returns a value. With a result of 0 or below, both
                    // stay unset.
                    int position = IndexAllocator.IndexOfUsage(this.slave.GetSlaveContext().EsiInfo.Groups, mapping.IsExcluded ? SourceKind.Source3 : SourceKind.Source4);
                    if (position > 0)
                    {
                        variable.MinValue = new uint?((uint)position);
                        uint? address = this.slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);
                        if (address.HasValue)
                        {
                            variable.MaxValue = address;
                        }
                    }

                    foreach (VariableElement element in mapping.Entries.Select<DeviceDescriptionLoader.MappedEntry, VariableElement>(CreateVariableElement))
                    {
                        variable.Items.Add(element);
                    }

                    // Runs after every element has been added, so it sees the complete item list.
                    variable.RecomputeWeight();
                    variables.Add(variable);
                }
            }
        }

        /// <summary>
        /// Copies a mapped entry into a VariableElement, turning SubIndex into a nullable value;
        /// the mapped entry's IsEnabled is not copied.
        /// </summary>
        private static VariableElement CreateVariableElement(DeviceDescriptionLoader.MappedEntry entry)
        {
            VariableElement element = new VariableElement();
            element.Index = entry.Index;
            element.SubIndex = new uint?(entry.SubIndex);
            element.Name = entry.Name;
            element.DataType = entry.DataType;
            element.BitLength = entry.BitLength;
            return element;
        }

        /// <summary>
        /// Appends one element per data type definition to the existing variable for each
        /// direction, splitting types wider than 240 bits into several elements. The variable is
        /// then disabled and, if the Padding flag is set, padded. Variables must already hold the
        /// mapping variables; a direction whose variable is missing is skipped.
        /// </summary>
        internal void AddDataTypeVariables(DeviceDescriptionLoader.DeviceDescription description, List<DeviceDescriptionLoader.DataTypeDefinition> dataTypes, List<ProcessVariable> variables, bool swapDirections = false)
        {
            foreach (DeviceDescriptionLoader.DataTypeDefinition.DataDirection direction in new DeviceDescriptionLoader.DataTypeDefinition.DataDirection[]
            {
                DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input,
                DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Output
            })
            {
                // Input uses variable Sequence 6656 with element indexes from 24576, and Output
                // uses 5632 with indexes from 28672. swapDirections exchanges the pairs, so Input
                // then goes to 5632 and 28672.
                int pdoIndex = direction == DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input ? 6656 : 5632;
                uint elementIndex = direction == DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input ? 24576u : 28672u;
                if (swapDirections)
                {
                    pdoIndex = direction != DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input ? 6656 : 5632;
                    elementIndex = direction != DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input ? 24576u : 28672u;
                }

                // Only an existing variable with that Sequence is extended; no variable is created
                // here.
                ProcessVariable variable = variables.FirstOrDefault(item => item.Sequence == pdoIndex);
                if (variable == null)
                {
                    continue;
                }

                // Moves the start index past indexes already in use, one step at a time. With
                // items at 24576 and 24577, numbering starts at 24578.
                while (variable.Items.Any(item => item.Index == elementIndex))
                {
                    elementIndex++;
                }

                bool added = false;
                uint counter = 0u;
                // subIndex stays 1 for every element added here. counter numbers the names 0, 1, 2
                // and so on, and elementIndex gives each data type its own index.
                uint subIndex = 1u;
                foreach (DeviceDescriptionLoader.DataTypeDefinition dataType in dataTypes)
                {
                    if (direction == dataType.Direction)
                    {
                        uint bitSize = dataType.ByteSize * 8u;
                        VariableElement element = new VariableElement();
                        element.Index = elementIndex++;
                        element.SubIndex = new uint?(subIndex);
                        element.Name = string.Format(Messages.ak(), counter++);
                        element.DataType = dataType.Name;
                        // The named element holds at most 240 bits. Anything beyond that is
                        // carried by extra elements with the same Index and SubIndex 1.
                        element.BitLength = bitSize > 240u ? 240u : bitSize;
                        // If the formatted name still contains Messages.QH(), that text is
                        // replaced by Messages.ix() and the name is formatted again with subIndex
                        // + 1, which is always 2 here.
                        if (element.Name.IndexOf(Messages.QH(), StringComparison.Ordinal) != -1)
                        {
                            element.Name = string.Format(element.Name.Replace(Messages.QH(), Messages.ix()), subIndex + 1u);
                        }

                        element.RootVarName = element.Name;
                        variable.Items.Add(element);
                        // Adds bitSize / 240 - 1 full 240-bit fillers, using integer division.
                        // ByteSize 70 gives 560 bits: 240 in the element, one filler of 240, and
                        // 80 from the remainder step below. ByteSize 60 gives 480: the element
                        // plus one filler, with no remainder. ByteSize 10 gives 80: one element,
                        // no fillers.
                        for (uint part = 1u; part < bitSize / 240u; part++)
                        {
                            VariableElement fill = new VariableElement();
                            fill.Index = element.Index;
                            fill.SubIndex = new uint?(1u);
                            fill.BitLength = 240u;
                            fill.Name = Messages.px();
                            fill.RootVarName = element.RootVarName;
                            variable.Items.Add(fill);
                        }

                        // A remainder piece is added only when the type was split and 240 does not
                        // divide its size; the 560-bit example leaves 80.
                        if (bitSize > 240u && bitSize % 240u != 0u)
                        {
                            VariableElement rest = new VariableElement();
                            rest.Index = element.Index;
                            rest.SubIndex = new uint?(1u);
                            rest.BitLength = bitSize % 240u;
                            rest.Name = Messages.px();
                            rest.RootVarName = element.RootVarName;
                            variable.Items.Add(rest);
                        }

                        added = true;
                    }
                }

                if (added && variable.Items.Count > 0)
                {
                    // Once data-type elements are in, the variable is disabled and its prohibited
                    // flag is cleared to null, whatever BuildVariables set.
                    variable.IsEnabled = false;
                    variable.ProhibitedFlag = default(bool?);
                    if (this.HasFlag(ConfigFlag.Padding))
                    {
                        // Pads only when Reload set Padding. The padding element's length is the
                        // total bit length modulo 16: 88 bits gives 8, bringing the total to 96.
                        // The padding element has index, subindex and bit offset 0 and no name or
                        // type.
                        uint remainder = variable.Items.Aggregate(0u, (sum, item) => sum + item.BitLength) % 16u;
                        if (remainder > 0u)
                        {
                            VariableElement padding = new VariableElement();
                            padding.Index = 0u;
                            padding.SubIndex = new uint?(0u);
                            padding.BitLength = remainder;
                            padding.Name = (string)null;
                            padding.DataType = (string)null;
                            padding.BitOffset = 0u;
                            variable.Items.Add(padding);
                        }
                    }

                    variable.RecomputeWeight();
                }
            }
        }

        /// <summary>
        /// Appends to lines one entry per data type definition, formatted from its Index and
        /// SubIndex with Messages.Qh(). Definitions are collected only when the slave's XML source
        /// name equals Messages.pz() or Messages.Qa(); any other source adds nothing. lines is
        /// added to, never cleared.
        /// </summary>
        public static void AddDataTypeInfo(EcEniSlave slave, List<string> lines)
        {
            List<DeviceDescriptionLoader.DataTypeDefinition> dataTypes = new List<DeviceDescriptionLoader.DataTypeDefinition>();
            if (slave.GetXmlSlaveSource().SourceName.Equals(Messages.pz()))
            {
                EniSlaveConfigurator.CollectSlaveVariables(slave, dataTypes);
            }

            if (slave.GetXmlSlaveSource().SourceName.Equals(Messages.Qa()))
            {
                SlaveConfigurator2.CollectMappedEntries(slave, dataTypes);
            }

            foreach (DeviceDescriptionLoader.DataTypeDefinition dataType in dataTypes)
            {
                string line = string.Format(Messages.Qh(), dataType.Index, dataType.SubIndex);
                lines.Add(line);
            }
        }

        /// <summary>
        /// Base hooks for a configuration mode; each default returns false or does nothing. With
        /// these defaults, Reload returns false at the IsSupported check, IsModeActive is false,
        /// and the lazy properties stay empty objects.
        /// </summary>
        internal class SlaveModeHandler
        {
            public virtual bool IsReady()
            {
                return false;
            }

            public virtual bool IsSupported()
            {
                return false;
            }

            public virtual bool RequiresSync()
            {
                return false;
            }

            public virtual void Prepare()
            {
            }

            public virtual void Activate()
            {
            }
        }

        /// <summary>
        /// Parses the embedded description resources into DeviceDescription objects. Each loader
        /// instance caches its own parse in descriptions, while the static knownIdentities list is
        /// built once and shared by every instance.
        /// </summary>
        internal class DeviceDescriptionLoader
        {
            private List<DeviceDescription> descriptions;
            /// <summary>
            /// Filled on the first IsKnownSlave call and never rebuilt, so it reflects the
            /// EnableGatewayMasters setting at that moment.
            /// </summary>
            private static List<DeviceIdentity> knownIdentities;

            /// <summary>
            /// Quick prefilter on vendor, product and, where the identity fixes one, revision. It
            /// ignores the type name and excluded revisions, so true here does not mean
            /// FindIdentity will match.
            /// </summary>
            public static bool IsKnownSlave(EcEniSlave slave)
            {
                if (knownIdentities == null)
                {
                    DeviceDescriptionLoader loader = new DeviceDescriptionLoader();
                    List<DeviceIdentity> identities = new List<DeviceIdentity>();
                    foreach (DeviceDescription description in loader.LoadAll())
                    {
                        foreach (DeviceIdentity identity in description.Identities)
                        {
                            identities.Add(identity);
                        }
                    }

                    knownIdentities = identities;
                }

                return knownIdentities.Any<DeviceIdentity>(identity => identity.VendorId == slave.VendorId && identity.ProductCode == slave.ProductCode && (!identity.RevisionNo.HasValue || identity.RevisionNo.Value == slave.RevisionNo));
            }

            /// <summary>
            /// Returns the first description, in LoadAll order, with an identity that matches the
            /// slave under FindIdentity's stricter rules. A null or empty Type gives null before
            /// any parsing. Each call uses a new loader, so every call that passes the prefilter
            /// parses the resources again.
            /// </summary>
            public static DeviceDescription FindDescription(EcEniSlave slave)
            {
                if (string.IsNullOrEmpty(slave.Type))
                {
                    return null;
                }

                if (!IsKnownSlave(slave))
                {
                    return null;
                }

                DeviceDescriptionLoader loader = new DeviceDescriptionLoader();
                foreach (DeviceDescription description in loader.LoadAll())
                {
                    if (description.FindIdentity(slave) != null)
                    {
                        return description;
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns the cached list when there is one. Otherwise it loads four resources always
            /// and three more when gateway masters are enabled, in that order, which is also
            /// FindDescription's search order. Names without a resource are left out.
            /// </summary>
            public List<DeviceDescription> LoadAll()
            {
                if (this.descriptions != null)
                {
                    return this.descriptions;
                }

                List<DeviceDescription> loaded = new List<DeviceDescription>();
                List<string> names = new List<string>()
                {
                    Messages.pz(),
                    Messages.Qa(),
                    Messages.pZ(),
                    Messages.py()
                };
                // The static knownIdentities list is built from one such load, so the setting's
                // value at that first load also decides which identities IsKnownSlave accepts
                // afterwards.
                if (EcEniEngineDefaults.EnableGatewayMasters)
                {
                    names.AddRange(new string[]
                    {
                        Messages.MW(),
                        Messages.Mw(),
                        Messages.QA()
                    });
                }

                foreach (string name in names)
                {
                    DeviceDescription description = this.LoadDescription(name);
                    if (description != null)
                    {
                        loaded.Add(description);
                    }
                }

                this.descriptions = loaded;
                return this.descriptions;
            }

            /// <summary>
            /// Reads the resource named after the device type and fills the description section by
            /// section, with DeviceType set to the name before parsing. Returns null only when the
            /// resource is missing. If parsing throws, the message goes to the assertion logger and
            /// the partly filled description is still returned.
            /// </summary>
            public DeviceDescription LoadDescription(string name)
            {
                Stream stream = EcResourcesHelper.GetEmbeddedResourceStream(Messages.abK(), name + Messages.uD());
                if (stream == null)
                {
                    return null;
                }

                DeviceDescription description = new DeviceDescription();
                description.DeviceType = name;
                try
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Each known section is read as its own subtree into an
                                // XPathDocument, and the section element is then selected by name
                                // so each Read helper gets a navigator on it. Elements with other
                                // names are visited by the loop and ignored.
                                if (reader.Name.Equals(Messages.abk()))
                                {
                                    ReadIdentities(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abk()), description);
                                }
                                else if (reader.Name.Equals(Messages.abL()))
                                {
                                    ReadFlags(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abL()), description);
                                }
                                else if (reader.Name.Equals(Messages.abl()))
                                {
                                    ReadReservedSection(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abl()), description);
                                }
                                else if (reader.Name.Equals(Messages.abM()))
                                {
                                    ReadPdoDefinitions(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abM()), description);
                                }
                                else if (reader.Name.Equals(Messages.abm()))
                                {
                                    ReadSyncManagers(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abm()), description);
                                }
                                else if (reader.Name.Equals(Messages.abN()))
                                {
                                    ReadPdoMappings(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abN()), description);
                                }
                                else if (reader.Name.Equals(Messages.abn()))
                                {
                                    ReadDataTypes(new XPathDocument(reader.ReadSubtree()).CreateNavigator().SelectSingleNode(Messages.abn()), description);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.InternalError.Assert(false, ex.Message);
                }

                return description;
            }

            /// <summary>
            /// Adds one identity per matched node. Each child node is optional and leaves the
            /// default when missing. RevisionNo stays null unless given, which lets the identity
            /// match any revision.
            /// </summary>
            private static void ReadIdentities(XPathNavigator navigator, DeviceDescription description)
            {
                XPathNodeIterator nodes = navigator.Select(Messages.FH());
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        DeviceIdentity identity = new DeviceIdentity();
                        XPathNavigator node = nodes.Current.SelectSingleNode(Messages.jE());
                        if (node != null)
                        {
                            identity.TypeName = node.Value;
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abO());
                        if (node != null)
                        {
                            identity.VendorId = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abo());
                        if (node != null)
                        {
                            identity.ProductCode = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abP());
                        if (node != null)
                        {
                            identity.RevisionNo = EniFileWriter.ReadUInt(null, node);
                        }

                        // Comma-separated revisions to exclude; parts that the parser returns as
                        // uint.MaxValue are not added.
                        node = nodes.Current.SelectSingleNode(Messages.abp());
                        if (node != null)
                        {
                            foreach (string part in node.Value.Split(','))
                            {
                                uint revision = EcEniEngine.EcXmlUtility.ParseUint(part, null, null);
                                if (revision != uint.MaxValue)
                                {
                                    identity.ExcludedRevisions.Add(revision);
                                }
                            }
                        }

                        description.Identities.Add(identity);
                    }
                }
            }

            /// <summary>
            /// HasDefaultRx drives the feature removal in the constructor, and HasDefaultTx drives
            /// the Padding flag in Reload. A missing node leaves the flag false.
            /// </summary>
            private static void ReadFlags(XPathNavigator navigator, DeviceDescription description)
            {
                XPathNavigator node = navigator.SelectSingleNode(Messages.abQ());
                if (node != null)
                {
                    description.Flags.HasDefaultRx = EniFileWriter.ParseBool(node.Value);
                }

                node = navigator.SelectSingleNode(Messages.abq());
                if (node != null)
                {
                    description.Flags.HasDefaultTx = EniFileWriter.ParseBool(node.Value);
                }
            }

            private static void ReadReservedSection(XPathNavigator navigator, DeviceDescription description)
            {
            }

            /// <summary>
            /// Reads each PDO and its entries. Missing nodes keep the constructor defaults, so a
            /// PDO is mandatory and an entry enabled unless the description says otherwise. Both
            /// flags are read from a child selected by the same name. Each entry's Pdo is set to
            /// the PDO that holds it, which BuildEntryKey relies on.
            /// </summary>
            private static void ReadPdoDefinitions(XPathNavigator navigator, DeviceDescription description)
            {
                XPathNodeIterator nodes = navigator.Select(Messages.aaa());
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        PdoDefinition pdo = new PdoDefinition();
                        XPathNavigator node = nodes.Current.SelectSingleNode(Messages.abR());
                        if (node != null)
                        {
                            pdo.Index = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.jE());
                        if (node != null)
                        {
                            pdo.Name = node.Value;
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abr());
                        if (node != null)
                        {
                            pdo.IsMandatory = EniFileWriter.ParseBool(null, node.Value);
                        }

                        XPathNodeIterator entryNodes = nodes.Current.Select(Messages.abS());
                        while (entryNodes.MoveNext())
                        {
                            if (entryNodes.Current != null)
                            {
                                ProcessDataEntry entry = new ProcessDataEntry();
                                entry.Pdo = pdo;
                                node = entryNodes.Current.SelectSingleNode(Messages.jE());
                                if (node != null)
                                {
                                    entry.Name = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.abs());
                                if (node != null)
                                {
                                    entry.DataType = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.abT());
                                if (node != null)
                                {
                                    entry.BitSize = EniFileWriter.ReadUInt(null, node);
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.aab());
                                if (node != null)
                                {
                                    entry.DisplayName = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.je());
                                if (node != null)
                                {
                                    entry.Description = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.aaF());
                                if (node != null)
                                {
                                    entry.Unit = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.abr());
                                if (node != null)
                                {
                                    entry.IsEnabled = EniFileWriter.ParseBool(null, node.Value);
                                }

                                pdo.Entries.Add(entry);
                            }
                        }

                        description.PdoDefinitions.Add(pdo);
                    }
                }
            }

            /// <summary>
            /// A missing enable node means enabled; node.ToString() gives the node's string value,
            /// as Value would. PdoNames keeps each listed child's text in document order, the order
            /// in which the payload bytes are later concatenated.
            /// </summary>
            private static void ReadSyncManagers(XPathNavigator navigator, DeviceDescription description)
            {
                XPathNodeIterator nodes = navigator.Select(Messages.abt());
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        SyncManagerDefinition syncManager = new SyncManagerDefinition();
                        XPathNavigator node = nodes.Current.SelectSingleNode(Messages.abU());
                        if (node != null)
                        {
                            syncManager.Name = node.Value;
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abR());
                        if (node != null)
                        {
                            syncManager.Index = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abu());
                        if (node != null)
                        {
                            syncManager.ControlType = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abV());
                        if (node != null)
                        {
                            syncManager.IsEnabled = EniFileWriter.ParseBool(null, node.ToString());
                        }
                        else
                        {
                            syncManager.IsEnabled = true;
                        }

                        XPathNavigator pdoList = nodes.Current.SelectSingleNode(Messages.abv());
                        if (pdoList != null)
                        {
                            XPathNodeIterator pdoNodes = pdoList.Select(Messages.je());
                            while (pdoNodes.MoveNext())
                            {
                                if (pdoNodes.Current != null)
                                {
                                    syncManager.PdoNames.Add(pdoNodes.Current.Value);
                                }
                            }
                        }

                        description.SyncManagers.Add(syncManager);
                    }
                }
            }

            /// <summary>
            /// Reads two node sets. The first fills RxMappings with every mapping field and full
            /// entries. The second fills TxMappings with only Index, IsExcluded and entry indexes.
            /// </summary>
            private static void ReadPdoMappings(XPathNavigator navigator, DeviceDescription description)
            {
                XPathNodeIterator nodes = navigator.Select(Messages.abW());
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        PdoMapping mapping = new PdoMapping();
                        XPathNavigator node = nodes.Current.SelectSingleNode(Messages.abR());
                        if (node != null)
                        {
                            mapping.Index = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.jE());
                        if (node != null)
                        {
                            mapping.Name = node.Value;
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abw());
                        if (node != null)
                        {
                            mapping.IsExcluded = EniFileWriter.ParseBool(null, node.Value);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abX());
                        if (node != null)
                        {
                            mapping.IsDefault = EniFileWriter.ParseBool(null, node.Value);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abx());
                        if (node != null)
                        {
                            mapping.IsRequired = EniFileWriter.ParseBool(null, node.Value);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abY());
                        if (node != null)
                        {
                            mapping.IsChecked = EniFileWriter.ParseBool(null, node.Value);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.aby());
                        if (node != null)
                        {
                            mapping.IsFixed = EniFileWriter.ParseBool(null, node.Value);
                        }

                        // Each mapping must contain the child selected by Messages.abZ(). If it
                        // does not, Select is called on null, the exception ends the parse, and
                        // LoadDescription keeps only what was read so far.
                        XPathNodeIterator entryNodes = nodes.Current.SelectSingleNode(Messages.abZ()).Select(Messages.aaa());
                        while (entryNodes.MoveNext())
                        {
                            if (entryNodes.Current != null)
                            {
                                MappedEntry entry = new MappedEntry();
                                node = entryNodes.Current.SelectSingleNode(Messages.abR());
                                if (node != null)
                                {
                                    entry.Index = EniFileWriter.ReadUInt(null, node);
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.abu());
                                if (node != null)
                                {
                                    entry.SubIndex = EniFileWriter.ReadUInt(null, node);
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.jE());
                                if (node != null)
                                {
                                    entry.Name = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.abs());
                                if (node != null)
                                {
                                    entry.DataType = node.Value;
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.abz());
                                if (node != null)
                                {
                                    entry.BitLength = EniFileWriter.ReadUInt(null, node);
                                }

                                node = entryNodes.Current.SelectSingleNode(Messages.aCA());
                                if (node != null)
                                {
                                    entry.IsEnabled = EniFileWriter.ParseBool(null, node.Value);
                                }

                                mapping.Entries.Add(entry);
                            }
                        }

                        description.RxMappings.Add(mapping);
                    }
                }

                nodes = navigator.Select(Messages.aCa());
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        PdoMapping mapping = new PdoMapping();
                        XPathNavigator node = nodes.Current.SelectSingleNode(Messages.abR());
                        if (node != null)
                        {
                            mapping.Index = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abw());
                        if (node != null)
                        {
                            mapping.IsExcluded = EniFileWriter.ParseBool(null, node.Value);
                        }

                        XPathNodeIterator entryNodes = nodes.Current.SelectSingleNode(Messages.abZ()).Select(Messages.aaa());
                        while (entryNodes.MoveNext())
                        {
                            if (entryNodes.Current != null)
                            {
                                MappedEntry entry = new MappedEntry();
                                node = entryNodes.Current.SelectSingleNode(Messages.abR());
                                if (node != null)
                                {
                                    entry.Index = EniFileWriter.ReadUInt(null, node);
                                }

                                mapping.Entries.Add(entry);
                            }
                        }

                        description.TxMappings.Add(mapping);
                    }
                }
            }

            /// <summary>
            /// Reads one definition per matched node, with Name taken from an attribute and the
            /// other fields from optional children.
            /// </summary>
            private static void ReadDataTypes(XPathNavigator navigator, DeviceDescription description)
            {
                XPathNodeIterator nodes = navigator.Select(Messages.aCB());
                while (nodes.MoveNext())
                {
                    if (nodes.Current != null)
                    {
                        DataTypeDefinition dataType = new DataTypeDefinition()
                        {
                            Name = nodes.Current.GetAttribute(Messages.Cb(), Messages.N())
                        };
                        XPathNavigator node = nodes.Current.SelectSingleNode(Messages.aCb());
                        if (node != null)
                        {
                            dataType.Index = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.aCC());
                        if (node != null)
                        {
                            dataType.SubIndex = EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.abs());
                        if (node != null)
                        {
                            // Direction is a number cast onto the enum: 0 is Output, 1 is Input
                            // and 2 is Unknown. A missing node leaves the field's default of 0,
                            // which is Output.
                            dataType.Direction = (DataTypeDefinition.DataDirection)(int)EniFileWriter.ReadUInt(null, node);
                        }

                        node = nodes.Current.SelectSingleNode(Messages.aCc());
                        if (node != null)
                        {
                            dataType.TypeName = node.Value;
                        }

                        node = nodes.Current.SelectSingleNode(Messages.aCD());
                        if (node != null)
                        {
                            dataType.ByteSize = EniFileWriter.ReadUInt(null, node);
                        }

                        description.DataTypes.Add(dataType);
                    }
                }
            }

            /// <summary>
            /// Clone copies ExcludedRevisions into a new list, so changes to one copy's exclusions
            /// do not reach the other.
            /// </summary>
            public class DeviceIdentity : ICloneable
            {
                public DeviceIdentity()
                {
                    this.ExcludedRevisions = new List<uint>();
                }

                public object Clone()
                {
                    DeviceIdentity copy = (DeviceIdentity)this.MemberwiseClone();
                    copy.ExcludedRevisions = new List<uint>();
                    foreach (uint revision in this.ExcludedRevisions)
                    {
                        copy.ExcludedRevisions.Add(revision);
                    }

                    return copy;
                }

                public string TypeName { get; set; }

                public uint VendorId { get; set; }

                public uint ProductCode { get; set; }

                public uint? RevisionNo { get; set; }

                public List<uint> ExcludedRevisions { get; set; }
            }

            public class DeviceFlags : ICloneable
            {
                public bool HasDefaultRx { get; set; }

                public bool HasDefaultTx { get; set; }

                public object Clone()
                {
                    return this.MemberwiseClone();
                }
            }

            /// <summary>
            /// Entries start enabled. CloneForPdo points the copy at its new owning PDO, so
            /// BuildEntryKey on a cloned entry finds the copy's position in the clone's list.
            /// </summary>
            public class ProcessDataEntry
            {
                public ProcessDataEntry()
                {
                    this.IsEnabled = true;
                }

                public object CloneForPdo(PdoDefinition pdo)
                {
                    ProcessDataEntry copy = (ProcessDataEntry)this.MemberwiseClone();
                    copy.Pdo = pdo;
                    return copy;
                }

                public PdoDefinition Pdo { get; set; }

                public string Name { get; set; }

                public string DataType { get; set; }

                public uint BitSize { get; set; }

                public string DisplayName { get; set; }

                public string Description { get; set; }

                public string Unit { get; set; }

                public bool IsEnabled { get; set; }
            }

            /// <summary>
            /// Mandatory by default. Clone builds a fresh list of rebound entry copies in the same
            /// order, so settings keys computed from the clone match those of the original.
            /// </summary>
            public class PdoDefinition : ICloneable
            {
                public PdoDefinition()
                {
                    this.Entries = new List<ProcessDataEntry>();
                    this.IsMandatory = true;
                }

                public object Clone()
                {
                    PdoDefinition copy = (PdoDefinition)this.MemberwiseClone();
                    copy.Entries = new List<ProcessDataEntry>();
                    foreach (ProcessDataEntry entry in this.Entries)
                    {
                        copy.Entries.Add((ProcessDataEntry)entry.CloneForPdo(copy));
                    }

                    return copy;
                }

                public uint Index { get; set; }

                public string Name { get; set; }

                public bool IsMandatory { get; set; }

                public List<ProcessDataEntry> Entries { get; private set; }
            }

            /// <summary>
            /// Clone gives the copy its own PdoNames list. string.Clone returns the same string
            /// instance, so only the list is new.
            /// </summary>
            public class SyncManagerDefinition : ICloneable
            {
                public SyncManagerDefinition()
                {
                    this.PdoNames = new List<string>();
                }

                public object Clone()
                {
                    SyncManagerDefinition copy = (SyncManagerDefinition)this.MemberwiseClone();
                    copy.PdoNames = new List<string>();
                    foreach (string pdoName in this.PdoNames)
                    {
                        copy.PdoNames.Add((string)pdoName.Clone());
                    }

                    return copy;
                }

                public string Name { get; set; }

                public uint Index { get; set; }

                public uint ControlType { get; set; }

                public List<string> PdoNames { get; private set; }

                public bool IsEnabled { get; set; }
            }

            public class MappedEntry : ICloneable
            {
                public MappedEntry()
                {
                    this.IsEnabled = true;
                }

                public object Clone()
                {
                    return this.MemberwiseClone();
                }

                public uint Index { get; set; }

                public uint SubIndex { get; set; }

                public string Name { get; set; }

                public string DataType { get; set; }

                public uint BitLength { get; set; }

                public bool IsEnabled { get; set; }
            }

            /// <summary>
            /// Clone copies each mapped entry into a new list, so entries can be changed on the
            /// copy alone.
            /// </summary>
            public class PdoMapping : ICloneable
            {
                public PdoMapping()
                {
                    this.Entries = new List<MappedEntry>();
                }

                public object Clone()
                {
                    PdoMapping copy = (PdoMapping)this.MemberwiseClone();
                    copy.Entries = new List<MappedEntry>();
                    foreach (MappedEntry entry in this.Entries)
                    {
                        copy.Entries.Add((MappedEntry)entry.Clone());
                    }

                    return copy;
                }

                public uint Index { get; set; }

                public string Name { get; set; }

                public bool IsExcluded { get; set; }

                public bool IsDefault { get; set; }

                public bool IsRequired { get; set; }

                public bool IsChecked { get; set; }

                public bool IsFixed { get; set; }

                public List<MappedEntry> Entries { get; private set; }
            }

            /// <summary>
            /// Plain fields filled by ReadDataTypes. ByteSize is in bytes, and callers multiply it
            /// by 8 to get bits.
            /// </summary>
            public class DataTypeDefinition : ICloneable
            {
                public string Name;
                public DataDirection Direction;
                public string TypeName;
                public uint ByteSize;
                public uint Index;
                public uint SubIndex;

                /// <summary>
                /// Member order fixes the numbers ReadDataTypes casts from: Output 0, Input 1,
                /// Unknown 2.
                /// </summary>
                public enum DataDirection
                {
                    Output,
                    Input,
                    Unknown
                }

                public object Clone()
                {
                    return this.MemberwiseClone();
                }
            }

            /// <summary>
            /// One parsed resource. Clone copies every list item through the item's own Clone, so
            /// nothing is shared with the original except strings. DeviceType must be non-null,
            /// since Clone is called on it.
            /// </summary>
            public class DeviceDescription : ICloneable
            {
                public DeviceDescription()
                {
                    this.Identities = new List<DeviceIdentity>();
                    this.Flags = new DeviceFlags();
                    this.PdoDefinitions = new List<PdoDefinition>();
                    this.SyncManagers = new List<SyncManagerDefinition>();
                    this.RxMappings = new List<PdoMapping>();
                    this.TxMappings = new List<PdoMapping>();
                    this.DataTypes = new List<DataTypeDefinition>();
                }

                public object Clone()
                {
                    DeviceDescription copy = new DeviceDescription();
                    copy.DeviceType = (string)this.DeviceType.Clone();
                    foreach (DeviceIdentity identity in this.Identities)
                    {
                        copy.Identities.Add((DeviceIdentity)identity.Clone());
                    }

                    copy.Flags = (DeviceFlags)this.Flags.Clone();
                    foreach (PdoDefinition pdo in this.PdoDefinitions)
                    {
                        copy.PdoDefinitions.Add((PdoDefinition)pdo.Clone());
                    }

                    foreach (SyncManagerDefinition syncManager in this.SyncManagers)
                    {
                        copy.SyncManagers.Add((SyncManagerDefinition)syncManager.Clone());
                    }

                    foreach (PdoMapping mapping in this.RxMappings)
                    {
                        copy.RxMappings.Add((PdoMapping)mapping.Clone());
                    }

                    foreach (PdoMapping mapping in this.TxMappings)
                    {
                        copy.TxMappings.Add((PdoMapping)mapping.Clone());
                    }

                    foreach (DataTypeDefinition dataType in this.DataTypes)
                    {
                        copy.DataTypes.Add((DataTypeDefinition)dataType.Clone());
                    }

                    return copy;
                }

                public string DeviceType { get; set; }

                public List<DeviceIdentity> Identities { get; private set; }

                public DeviceFlags Flags { get; private set; }

                public List<PdoDefinition> PdoDefinitions { get; private set; }

                public List<SyncManagerDefinition> SyncManagers { get; private set; }

                public List<PdoMapping> RxMappings { get; private set; }

                public List<PdoMapping> TxMappings { get; private set; }

                public List<DataTypeDefinition> DataTypes { get; private set; }

                /// <summary>
                /// Returns the first definition with the same name, a size equal to ByteSize times
                /// 8 and the same direction, or null. A variable of size 16 matches ByteSize 2. Any
                /// direction other than Input counts as output.
                /// </summary>
                public DataTypeDefinition FindDataType(EcEniSlaveVariables.Variable variable)
                {
                    foreach (DataTypeDefinition dataType in this.DataTypes)
                    {
                        if (variable.DataType == dataType.Name && variable.Size == dataType.ByteSize * 8u && variable.IsInput == (dataType.Direction == DataTypeDefinition.DataDirection.Input))
                        {
                            return dataType;
                        }
                    }

                    return null;
                }

                /// <summary>
                /// Returns the first identity with equal vendor, product and type name whose
                /// excluded revisions do not include the slave's revision and whose fixed revision,
                /// if set, equals it. An identity that fails is skipped and the search goes on;
                /// null when none passes.
                /// </summary>
                public DeviceIdentity FindIdentity(EcEniSlave slave)
                {
                    foreach (DeviceIdentity identity in this.Identities)
                    {
                        if (slave.VendorId == identity.VendorId && slave.ProductCode == identity.ProductCode && slave.Type == identity.TypeName)
                        {
                            if (!identity.ExcludedRevisions.Any<uint>(revision => revision == slave.RevisionNo))
                            {
                                if (identity.RevisionNo.HasValue && slave.RevisionNo != identity.RevisionNo.Value)
                                {
                                    continue;
                                }

                                return identity;
                            }
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// One PDO shown for editing. Tag holds the PdoDefinition it came from, and Owner the
        /// configuration that built it. New instances start mandatory with an empty entry list.
        /// </summary>
        public class PdoConfig
        {
            public uint Index;
            public string Name;
            public bool IsMandatory;

            public SlaveConfiguration2 Owner { get; set; }

            public List<PdoEntryConfig> Entries { get; set; }

            public object Tag { get; set; }

            public PdoConfig()
            {
                this.Entries = new List<PdoEntryConfig>();
                this.IsMandatory = true;
            }
        }

        /// <summary>
        /// One editable entry. CachedValue holds its source ProcessDataEntry, which the settings
        /// key is computed from; Value is the text and ValueObject its typed parse.
        /// </summary>
        public class PdoEntryConfig
        {
            public string Name;
            public string DataType;
            public uint BitSize;
            public bool IsSpecialType;
            public bool IsEnabled;

            public PdoConfig PdoConfig { get; set; }

            public object ValueObject { get; set; }

            public string Value { get; set; }

            public string Description { get; set; }

            /// <summary>
            /// Encodes ValueObject by type name: eS and Qb give one byte, Qc two, QD four, QE one
            /// signed byte, and QF four, multi-byte types in machine order. The bytes are returned
            /// as hex text. Any other type, including QC, eQ and QG types, returns Value unchanged.
            /// ValueObject must convert to the target type, or Convert throws.
            /// </summary>
            public string HexValue
            {
                get
                {
                    byte[] bytes = new byte[0];
                    if (this.DataType.Equals(Messages.eS()))
                    {
                        bytes = new byte[]
                        {
                            Convert.ToByte(this.ValueObject)
                        };
                    }
                    else if (this.DataType.Equals(Messages.Qb()))
                    {
                        bytes = new byte[]
                        {
                            Convert.ToByte(this.ValueObject)
                        };
                    }
                    else if (this.DataType.Equals(Messages.Qc()))
                    {
                        bytes = BitConverter.GetBytes(Convert.ToUInt16(this.ValueObject));
                    }
                    else if (this.DataType.Equals(Messages.QD()))
                    {
                        bytes = BitConverter.GetBytes(Convert.ToUInt32(this.ValueObject));
                    }
                    else if (this.DataType.Equals(Messages.QE()))
                    {
                        bytes = new byte[]
                        {
                            (byte)Convert.ToSByte(this.ValueObject)
                        };
                    }
                    else if (this.DataType.Equals(Messages.QF()))
                    {
                        bytes = BitConverter.GetBytes(Convert.ToInt32(this.ValueObject));
                    }

                    if (bytes.Length == 0)
                    {
                        return this.Value;
                    }

                    return Topology.ValueConverter.ToHexString(bytes);
                }
            }

            /// <summary>
            /// Same encodings as HexValue, plus hex decoding of Value for QG-prefixed types. Any
            /// other type gives an empty array rather than null.
            /// </summary>
            public byte[] RawBytes
            {
                get
                {
                    byte[] bytes = new byte[0];
                    if (this.DataType.Equals(Messages.eS()))
                    {
                        bytes = new byte[]
                        {
                            Convert.ToByte(this.ValueObject)
                        };
                    }
                    else if (this.DataType.Equals(Messages.Qb()))
                    {
                        bytes = new byte[]
                        {
                            Convert.ToByte(this.ValueObject)
                        };
                    }
                    else if (this.DataType.Equals(Messages.Qc()))
                    {
                        bytes = BitConverter.GetBytes(Convert.ToUInt16(this.ValueObject));
                    }
                    else if (this.DataType.Equals(Messages.QD()))
                    {
                        bytes = BitConverter.GetBytes(Convert.ToUInt32(this.ValueObject));
                    }
                    else if (this.DataType.Equals(Messages.QE()))
                    {
                        bytes = new byte[]
                        {
                            (byte)Convert.ToSByte(this.ValueObject)
                        };
                    }
                    else if (this.DataType.Equals(Messages.QF()))
                    {
                        bytes = BitConverter.GetBytes(Convert.ToInt32(this.ValueObject));
                    }
                    else if (this.DataType.StartsWith(Messages.QG()))
                    {
                        bytes = Topology.ValueConverter.HexToBytes(this.Value);
                    }

                    return bytes;
                }
            }

            /// <summary>
            /// Parsed from the entry's Unit text; AddVariablesFromDescription uses ValueObject as a
            /// position in this list.
            /// </summary>
            public List<KeyValueOption> Options { get; set; }

            public object CachedValue { get; set; }

            public PdoEntryConfig()
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// ToString gives Value, so lists show the text while Key is what
        /// AddVariablesFromDescription encodes into the payload.
        /// </summary>
        public class KeyValueOption
        {
            public string Value { get; set; }

            public string Key { get; set; }

            public override string ToString()
            {
                return this.Value;
            }
        }

        /// <summary>
        /// CoE object view with an empty read-only entry collection by default; a new list must be
        /// assigned to change the entries.
        /// </summary>
        public class CoeObject
        {
            internal object Tag { get; set; }

            public uint Index { get; set; }

            public string Name { get; set; }

            public ReadOnlyCollection<PdoEntryConfig> Entries { get; set; }

            public CoeObject()
            {
                this.Entries = new List<PdoEntryConfig>().AsReadOnly();
            }
        }

        /// <summary>
        /// Named profile whose properties start as an empty read-only collection.
        /// </summary>
        public class CoeProfile
        {
            public string Name { get; set; }

            public ReadOnlyCollection<CoeProperty> Properties { get; set; }

            public CoeProfile()
            {
                this.Properties = new List<CoeProperty>().AsReadOnly();
            }
        }

        public class CoeProperty
        {
            internal object Tag { get; set; }

            public string Text { get; set; }

            public string[] Segments { get; set; }
        }

        /// <summary>
        /// Container filled outside this class. Its collections start empty, and CoeDictionary
        /// hands out a new one after each Reload.
        /// </summary>
        public class CoeDictionary2
        {
            public ReadOnlyCollection<CoeObject> Objects { get; set; }

            public ReadOnlyCollection<CoeProfile> Profiles { get; set; }

            public Dictionary<CoeObject, CoeProperty> ObjectValues { get; set; }

            public CoeDictionary2()
            {
                this.Objects = new List<CoeObject>().AsReadOnly();
                this.Profiles = new List<CoeProfile>().AsReadOnly();
                this.ObjectValues = new Dictionary<CoeObject, CoeProperty>();
            }
        }

        /// <summary>
        /// Input and output group lists, both starting empty; ProcessDataLayout hands out a new
        /// instance after each Reload.
        /// </summary>
        public class ProcessDataLayout2
        {
            public List<ProcessDataGroup> Inputs { get; set; }

            public List<ProcessDataGroup> Outputs { get; set; }

            public ProcessDataLayout2()
            {
                this.Inputs = new List<ProcessDataGroup>();
                this.Outputs = new List<ProcessDataGroup>();
            }
        }

        /// <summary>
        /// Tree node of the layout; Children and PdoConfigs start as empty lists, so callers can
        /// add without null checks.
        /// </summary>
        public class ProcessDataGroup
        {
            public string Name { get; set; }

            public uint Index { get; set; }

            public uint BitOffset { get; set; }

            public bool IsEnabled { get; set; }

            public List<ProcessDataGroup> Children { get; set; }

            public List<PdoConfig> PdoConfigs { get; set; }

            public ProcessDataGroup()
            {
                this.Children = new List<ProcessDataGroup>();
                this.PdoConfigs = new List<PdoConfig>();
            }
        }

        /// <summary>
        /// Process-wide key/value store reached through GetInstance, which creates the single
        /// instance on its first call. Set overwrites any earlier value for the key. Get returns
        /// null for a missing key, and GetSection also returns null when the stored object is not a
        /// CoeSnapshot.
        /// </summary>
        internal class ConfigStore
        {
            private static ConfigStore instance;

            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public static ConfigStore GetInstance()
            {
                return instance ?? (instance = new ConfigStore());
            }

            public void Set(string key, object value)
            {
                this.values[key] = value;
            }

            public object Get(string key)
            {
                if (!this.values.ContainsKey(key))
                {
                    return null;
                }

                return this.values[key];
            }

            public CoeSnapshot GetSection(string key)
            {
                return this.Get(key) as CoeSnapshot;
            }

            /// <summary>
            /// Plain snapshot of objects, profiles and per-index properties, held in ConfigStore
            /// under a caller-chosen key.
            /// </summary>
            public class CoeSnapshot
            {
                public List<CoeObject> Objects { get; set; }

                public List<CoeProfile> Profiles { get; set; }

                public Dictionary<uint, CoeProperty> Values { get; set; }
            }
        }

        /// <summary>
        /// Reload adds Padding when the description flags HasDefaultTx, and AddDataTypeVariables
        /// checks it to decide whether to pad.
        /// </summary>
        public enum ConfigFlag
        {
            Standard,
            Mapped,
            Aligned,
            Packed,
            Checked,
            Unchecked,
            Sized,
            Padding
        }
    }
}
