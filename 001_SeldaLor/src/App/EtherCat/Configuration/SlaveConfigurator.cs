/*
 * Seeds placeholder process data definitions for an EtherCAT slave and turns the user's
 * assignments into that slave's init commands and input and output process variables. The data
 * comes from a device description embedded as a resource. The nested EsiLoader parses that XML
 * into mapping, sync manager and device object arrays, which the outer methods read through one
 * lazily created shared instance. IsSupported switches the loader to the slave's language and adds
 * 256 placeholder PDO definitions. Prepare builds, or takes from a per-type cache, the selectable
 * objects and profiles and fills CoeDictionary.ObjectValues from the slave's entry values.
 * RequiresSync then rebuilds init commands and process variables from those assignments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using App.Engine;
using App.Engine.Codec;
using App.Engine.Models;
using EcEniEngine;
using Topology;
using CoeObject = App.Engine.SlaveConfiguration2.CoeObject;
using CoeProfile = App.Engine.SlaveConfiguration2.CoeProfile;
using CoeProperty = App.Engine.SlaveConfiguration2.CoeProperty;
using CoeSnapshot = App.Engine.SlaveConfiguration2.ConfigStore.CoeSnapshot;
using ConfigStore = App.Engine.SlaveConfiguration2.ConfigStore;
using PdoDefinition = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition;
using ProcessDataEntry = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry;

namespace App.Ethercat.Configuration
{
    /// <summary>
    /// Mode handler that the owning SlaveConfiguration2 calls through the overridden hooks; every
    /// hook reads or writes state on the configuration object passed to the constructor.
    /// </summary>
    internal class SlaveConfigurator : SlaveConfiguration2.SlaveModeHandler
    {
        /// <summary>
        /// Shared with every hook; its ActiveDescription, CoeDictionary and slave context are all
        /// mutated in place rather than copied.
        /// </summary>
        private readonly SlaveConfiguration2 slaveConfiguration;

        public SlaveConfigurator(SlaveConfiguration2 configuration)
        {
            slaveConfiguration = configuration;
        }

        /// <summary>
        /// The slave counts as ready only when subindex 0 of PDO entry 1 holds exactly the mode
        /// text; a missing entry (null) means not ready.
        /// </summary>
        public override bool IsReady()
        {
            string modeValue = slaveConfiguration.GetPdoEntryValue(1, 0);
            return modeValue != null && modeValue.Equals(Localization.Messages.CoeModeValue());
        }

        public override bool IsSupported()
        {
            // Reparses the embedded description only when the slave's language tag differs from
            // the one last loaded, so repeated calls for the same language cost nothing.
            EsiLoader.Instance.LoadEsi(slaveConfiguration.Slave.GetEniDocument().GetAppInstance().LanguageTag);
            slaveConfiguration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Standard);
            slaveConfiguration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Mapped);
            slaveConfiguration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Unchecked);

            // The check makes seeding happen once per description: if any definition already uses
            // index 0x1000, it is assumed the whole block is present and nothing is added.
            if (slaveConfiguration.ActiveDescription.PdoDefinitions.All(pdo => pdo.Index != 0x1000))
            {
                // Creates 256 definitions with indices 0x1000 through 0x10FF; Prepare later reads
                // subindexes 0 and 1 of these same indices as the vendor and product text of each
                // slot.
                for (uint i = 0; i < 256; i++)
                {
                    PdoDefinition pdo = new PdoDefinition
                    {
                        Index = 0x1000 + i,
                        Name = String.Format(Localization.Messages.GeneratedPdoNameFormat(), i),
                        IsMandatory = false
                    };
                    // Each placeholder carries two disabled 32-bit entries, the first read by
                    // Prepare as the vendor value and the second as the product value.
                    pdo.Entries.Add(new ProcessDataEntry
                    {
                        Pdo = pdo,
                        Name = Localization.Messages.FirstEntryName(),
                        DataType = Localization.Messages.EntryDataType(),
                        BitSize = 32,
                        DisplayName = Localization.Messages.EntryDisplayName(),
                        Description = Localization.Messages.EntryDescription(),
                        Unit = Localization.Messages.EmptyText(),
                        IsEnabled = false
                    });
                    pdo.Entries.Add(new ProcessDataEntry
                    {
                        Pdo = pdo,
                        Name = Localization.Messages.SecondEntryName(),
                        DataType = Localization.Messages.EntryDataType(),
                        BitSize = 32,
                        DisplayName = Localization.Messages.EntryDisplayName(),
                        Description = Localization.Messages.EntryDescription(),
                        Unit = Localization.Messages.EmptyText(),
                        IsEnabled = false
                    });
                    slaveConfiguration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }
            // Always reports support; the seeding above is a side effect of the check.
            return true;
        }

        /// <summary>
        /// Builds the object and profile lists the UI offers, then maps each slot to its chosen
        /// profile property, using the slave's current entry values.
        /// </summary>
        public override void Prepare()
        {
            // Snapshots are cached per slave type in the shared ConfigStore, so the loops below
            // run only the first time a type is seen.
            CoeSnapshot snapshot = ConfigStore.GetInstance().GetSection(slaveConfiguration.Slave.Type);
            if (snapshot == null)
            {
                string slaveType = slaveConfiguration.Slave.Type;

                List<CoeObject> objects = new List<CoeObject>();
                // One object per slot: Tag holds the slot number 0 to 255, which the assignment
                // loop below matches back with a cast to uint.
                for (uint i = 0; i < 256; i++)
                {
                    objects.Add(new CoeObject
                    {
                        Tag = i,
                        Index = 0x1000 + i,
                        Name = String.Format(Localization.Messages.CoeObjectNameFormat(), i)
                    });
                }

                // Keyed by VendorId << 16 | ProductId so that a slot's two stored numbers can find
                // their property in one lookup.
                Dictionary<uint, CoeProperty> values = new Dictionary<uint, CoeProperty>();
                List<CoeProfile> profiles = new List<CoeProfile>();
                // Every device object becomes a profile, but only profiles that end up with at
                // least one property are kept.
                foreach (EsiLoader.DeviceObject deviceObject in EsiLoader.Instance.DeviceObjects)
                {
                    CoeProfile profile = new CoeProfile { Name = deviceObject.Description };
                    List<CoeProperty> properties = new List<CoeProperty>();
                    foreach (EsiLoader.SyncManager2 syncManager in EsiLoader.Instance.SyncManagers)
                    {
                        // A sync manager belongs to this profile only if its Owner text equals the
                        // device object's Unit; any with a fixed address are left out of every
                        // profile.
                        if (!deviceObject.Unit.Equals(syncManager.Owner) || syncManager.FixedAddress.HasValue)
                            continue;

                        // The flag is true when the description or the owner begins with its
                        // configured prefix.
                        bool excluded = syncManager.Description.StartsWith(Localization.Messages.DescriptionPrefix())
                            || syncManager.Owner.StartsWith(Localization.Messages.OwnerPrefix());
                        // Keeps a sync manager only when the flag agrees with whether the slave
                        // type starts with the type prefix: prefixed types get only flagged sync
                        // managers, other types only unflagged ones.
                        if (slaveType.StartsWith(Localization.Messages.TypePrefix()) != excluded)
                            continue;

                        // Only sync managers that carry the offset extra are offered, because
                        // AddSyncManagerEntries later finds their mapping through that extra's
                        // value.
                        if (syncManager.Extras.Any(extra => extra.Name.Equals(Localization.Messages.ExtraOffsetName())))
                        {
                            CoeProperty property = new CoeProperty
                            {
                                Tag = syncManager,
                                Text = syncManager.Label,
                                Segments = new string[] { syncManager.VendorId.ToString(), syncManager.ProductId.ToString() }
                            };
                            properties.Add(property);
                            // Example: VendorId 3 and ProductId 5 give 3 << 16 = 196608, OR 5 =
                            // 196613. Dictionary.Add throws if two listed sync managers produce
                            // the same key.
                            values.Add(syncManager.VendorId << 16 | syncManager.ProductId, property);
                        }
                    }
                    // Profiles with no matching sync managers are dropped, so the list shows only
                    // profiles that have something to pick.
                    if (properties.Count != 0)
                    {
                        profile.Properties = properties.AsReadOnly();
                        profiles.Add(profile);
                    }
                }

                CoeSnapshot newSnapshot = new CoeSnapshot
                {
                    Objects = objects,
                    Profiles = profiles,
                    Values = values
                };
                // Stores the new snapshot so later slaves of the same type reuse the same object,
                // profile and value instances.
                ConfigStore.GetInstance().Set(slaveType, newSnapshot);
                snapshot = newSnapshot;
            }

            // The dictionary gets read-only views over the cached lists, so every slave of this
            // type shares the same object instances used as assignment keys.
            slaveConfiguration.CoeDictionary.Objects = snapshot.Objects.AsReadOnly();
            slaveConfiguration.CoeDictionary.Profiles = snapshot.Profiles.AsReadOnly();

            // Rebuilt on each call from the entry values, so it always reflects what is currently
            // stored, not earlier choices.
            Dictionary<CoeObject, CoeProperty> assignments = new Dictionary<CoeObject, CoeProperty>();
            for (uint i = 0; i < 256; i++)
            {
                // Objects whose Tag is not a boxed uint would fail this cast; objects created
                // above always carry one.
                CoeObject coeObject = slaveConfiguration.CoeDictionary.Objects.FirstOrDefault(o => (uint)o.Tag == i);
                if (coeObject == null)
                    continue;

                // A slot counts as assigned only when both the vendor text at subindex 0 and the
                // product text at subindex 1 are non-empty; otherwise it is skipped.
                string vendorText = slaveConfiguration.GetEntryValueByIndex(0x1000 + i, 0);
                if (String.IsNullOrEmpty(vendorText))
                    continue;

                string productText = slaveConfiguration.GetEntryValueByIndex(0x1000 + i, 1);
                if (String.IsNullOrEmpty(productText))
                    continue;

                // uint.Parse throws on non-numeric text; the combined key must match the one built
                // in the profile loop, for example "3" and "5" give 196613.
                uint key = uint.Parse(vendorText) << 16 | uint.Parse(productText);
                // Pairs whose key is not among the offered properties are silently ignored.
                if (snapshot.Values.ContainsKey(key))
                    assignments.Add(coeObject, snapshot.Values[key]);
            }
            slaveConfiguration.CoeDictionary.ObjectValues = assignments;
        }

        /// <summary>
        /// Regenerates init commands when the mode is active, then rebuilds all input and output
        /// process variables from the current assignments.
        /// </summary>
        public override bool RequiresSync()
        {
            int commandCount = 0;
            // Subindex 1 of entry 1 holds the number of commands; a null value leaves the count at
            // 0, and non-numeric text makes int.Parse throw.
            string countText = slaveConfiguration.GetEntryValueByIndex(1, 1);
            if (countText != null)
                commandCount = int.Parse(countText);

            // Same mode test as IsReady; outside this mode the existing init commands are left as
            // they are.
            string modeValue = slaveConfiguration.GetPdoEntryValue(1, 0);
            if (modeValue != null && modeValue.Equals(Localization.Messages.CoeModeValue()))
            {
                List<CoeCommand> initCommands = slaveConfiguration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands;
                // The slave context's init command list is cleared and refilled in place, so
                // earlier generated commands never pile up.
                initCommands.Clear();
                // Builds commandCount + 1 commands with offsets 1 to commandCount + 1. With a
                // count of 2: i = 0 takes the first payload, i = 1 the third, and i = 2 the
                // second, because i == 0 is tested before i == commandCount. With a count of 0
                // only the first payload is built.
                for (int i = 0; i < commandCount + 1; i++)
                {
                    CoeCommand command = new CoeCommand();
                    command.SetIsLocked(true);
                    command.SetLengthLimit(0x4012);
                    command.SetOffset((uint)(i + 1));
                    command.SetSortOrder(2);
                    // The i == 0 test comes first, so when commandCount is 0 the single command
                    // takes the first payload, not the one for the last index.
                    command.SetPayload(i == 0 ? new byte[] { 0x60, 0x04 } : i == commandCount ? new byte[] { 0x01, 0x82 } : new byte[] { 0x02, 0x82 });
                    command.SetLabel(i == 0 ? Localization.Messages.FirstCommandComment() : String.Format(Localization.Messages.CommandCommentFormat(), i));
                    command.SetIsEnabled(false);
                    command.GetPages().Add(BlockKind.Block2);
                    initCommands.Add(command);
                }

                // Appended after the loop, so the final command always follows the numbered ones
                // in the list even though its offset is 0.
                CoeCommand finalCommand = new CoeCommand();
                finalCommand.SetIsLocked(true);
                finalCommand.SetLengthLimit(0x4012);
                finalCommand.SetOffset(0);
                finalCommand.SetSortOrder(2);
                finalCommand.SetPayload(new byte[] { 0x04 });
                finalCommand.SetLabel(Localization.Messages.FinalCommandComment());
                finalCommand.SetIsEnabled(false);
                finalCommand.GetPages().Add(BlockKind.Block2);
                initCommands.Add(finalCommand);
            }

            // Both lists are emptied before rebuilding; AddProcessVariables and
            // AddSyncManagerEntries below only append.
            slaveConfiguration.Slave.GetSlaveContext().Configuration.TxPdos.Clear();
            slaveConfiguration.Slave.GetSlaveContext().Configuration.RxPdos.Clear();
            // Variables from the active description come first, so the generated sync manager
            // variables follow them in each list.
            slaveConfiguration.AddProcessVariables(slaveConfiguration.ActiveDescription);

            // SortedDictionary orders groups by ascending Flags, which fixes the order of
            // positions assigned below; within a group, the order of assignment enumeration is
            // kept.
            SortedDictionary<uint, List<EsiLoader.SyncManager2>> syncManagersByFlags = new SortedDictionary<uint, List<EsiLoader.SyncManager2>>();
            foreach (KeyValuePair<CoeObject, CoeProperty> assignment in slaveConfiguration.CoeDictionary.ObjectValues)
            {
                uint vendorId = uint.Parse(assignment.Value.Segments[0]);
                uint productId = uint.Parse(assignment.Value.Segments[1]);
                // A vendor of 0 is treated as unassigned; otherwise the first sync manager with
                // that vendor and product pair is used, and none found means the slot is skipped.
                EsiLoader.SyncManager2 syncManager = vendorId > 0
                    ? EsiLoader.Instance.SyncManagers.FirstOrDefault(sm => sm.VendorId == vendorId && sm.ProductId == productId)
                    : null;
                if (syncManager != null)
                {
                    if (!syncManagersByFlags.ContainsKey(syncManager.Flags))
                        syncManagersByFlags.Add(syncManager.Flags, new List<EsiLoader.SyncManager2>());
                    syncManagersByFlags[syncManager.Flags].Add(syncManager);
                }
            }

            // Positions increase by one across all groups and drive the PDO and entry indices that
            // AddSyncManagerEntries computes.
            uint position = 0;
            foreach (KeyValuePair<uint, List<EsiLoader.SyncManager2>> group in syncManagersByFlags)
            {
                foreach (EsiLoader.SyncManager2 syncManager in group.Value)
                    EsiLoader.AddSyncManagerEntries(slaveConfiguration.Slave, syncManager, position++);
            }
            // Runs last, so the padding covers the total weight of everything added above.
            EsiLoader.PadSyncManagers(slaveConfiguration.Slave);
            return true;
        }

        /// <summary>
        /// Parses the embedded device description into three arrays and builds process variables
        /// from them; one shared instance holds the last parsed language.
        /// </summary>
        private class EsiLoader
        {
            /// <summary>
            /// Created on first access by Instance and reused for the life of the process.
            /// </summary>
            private static EsiLoader instance;
            /// <summary>
            /// Starts as the empty text so that the constructor's first LoadEsi call never matches
            /// and always loads.
            /// </summary>
            private string language = Localization.Messages.EmptyText();

            public static EsiLoader Instance
            {
                get { return instance ?? (instance = new EsiLoader()); }
            }

            public PdoMapping[] Mappings { get; private set; }

            public SyncManager2[] SyncManagers { get; private set; }

            public DeviceObject[] DeviceObjects { get; private set; }

            /// <summary>
            /// Private so that only Instance creates it; parses the default language immediately.
            /// </summary>
            private EsiLoader()
            {
                LoadEsi(Localization.Messages.DefaultLanguage());
            }

            /// <summary>
            /// The language is recorded before Load runs, so a later call with the same tag does
            /// not reload even if the resource was missing or parsing failed.
            /// </summary>
            public void LoadEsi(string language)
            {
                if (this.language.Equals(language))
                    return;
                this.language = language;
                Load();
            }

            /// <summary>
            /// Streams the resource and hands each of the three known section elements, as a
            /// detached subtree, to its reader; any other element is skipped.
            /// </summary>
            private void Load()
            {
                // When the resource is absent the method returns quietly and all three arrays keep
                // their previous values, which are null on the first load.
                Stream stream = EcResources.EcResourcesHelper.GetEmbeddedResourceStream(Localization.Messages.ResourceAssembly(), Localization.Messages.EsiResourceName());
                if (stream == null)
                    return;

                try
                {
                    // The three name checks are independent ifs, so each section is recognised
                    // wherever it appears; if a section occurs twice, the later one replaces the
                    // array.
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                                continue;

                            if (reader.Name.Equals(Localization.Messages.MappingsElement()))
                            {
                                // ReadSubtree copies only this element into an XPathDocument, so
                                // the XPath queries in the readers are relative to that section.
                                XPathNavigator navigator = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                ReadMappings(navigator.SelectSingleNode(Localization.Messages.MappingsElement()));
                            }
                            if (reader.Name.Equals(Localization.Messages.SyncManagersElement()))
                            {
                                XPathNavigator navigator = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                ReadSyncManagers(navigator.SelectSingleNode(Localization.Messages.SyncManagersElement()));
                            }
                            if (reader.Name.Equals(Localization.Messages.ObjectsElement()))
                            {
                                XPathNavigator navigator = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                ReadDeviceObjects(navigator.SelectSingleNode(Localization.Messages.ObjectsElement()));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse or format error ends the whole load; arrays already assigned keep
                    // their new values and the others keep their old ones.
                    EcResources.Logger.InternalError.Assert(false, ex.Message);
                }
            }

            /// <summary>
            /// Builds Mappings from every mapping node; child elements that are missing leave their
            /// fields at default values, such as 0 or null.
            /// </summary>
            private void ReadMappings(XPathNavigator root)
            {
                List<PdoMapping> mappings = new List<PdoMapping>();
                XPathNodeIterator iterator = root.Select(Localization.Messages.MappingXPath());
                while (iterator.MoveNext())
                {
                    XPathNavigator current = iterator.Current;
                    if (current == null)
                        continue;

                    PdoMapping mapping = new PdoMapping();
                    string text = current.GetAttribute(Localization.Messages.IndexAttribute(), Localization.Messages.EmptyText());
                    // The index attribute is read through ParseUInt; an absent attribute yields
                    // the empty text passed to it.
                    mapping.Index = EniFileWriter.ParseUInt(text, null, null);

                    XPathNavigator node = current.SelectSingleNode(Localization.Messages.FlagsElement());
                    if (node != null)
                        mapping.Flags = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.NameElement());
                    if (node != null)
                        mapping.Name = EniFileWriter.GetLocalizedText(current, Localization.Messages.NameElement(), language);
                    node = current.SelectSingleNode(Localization.Messages.SyncManagerElement());
                    if (node != null)
                        mapping.SyncManagerIndex = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.CountElement());
                    if (node != null)
                        mapping.Count = EniFileWriter.ReadUInt(null, node);

                    // A mapping with no entries section still gets an empty, non-null Entries
                    // array.
                    List<PdoEntry2> entries = new List<PdoEntry2>();
                    node = current.SelectSingleNode(Localization.Messages.EntriesElement());
                    if (node != null)
                    {
                        XPathNodeIterator entryIterator = node.Select(Localization.Messages.EntryXPath());
                        while (entryIterator.MoveNext())
                        {
                            XPathNavigator entryCurrent = entryIterator.Current;
                            if (entryCurrent == null)
                                continue;

                            PdoEntry2 entry = new PdoEntry2();
                            // The repeat attribute sets how many elements one entry expands to;
                            // when it is absent, Repeat stays null and AddSyncManagerEntries
                            // treats it as 1.
                            string repeat = entryCurrent.GetAttribute(Localization.Messages.RepeatAttribute(), Localization.Messages.EmptyText());
                            if (!String.IsNullOrEmpty(repeat))
                            {
                                // With the plus-one token, the number left after stripping it gets
                                // 1 added; the plain token gives the number as is. If both tokens
                                // match, the second assignment wins.
                                if (repeat.IndexOf(Localization.Messages.RepeatPlusOneToken()) != -1)
                                    entry.Repeat = EniFileWriter.ParseUInt(repeat.Replace(Localization.Messages.RepeatPlusOneToken(), Localization.Messages.EmptyText()), null, null) + 1;
                                if (repeat.IndexOf(Localization.Messages.RepeatToken()) != -1)
                                    entry.Repeat = EniFileWriter.ParseUInt(repeat.Replace(Localization.Messages.RepeatToken(), Localization.Messages.EmptyText()), null, null);
                            }

                            XPathNavigator entryNode = entryCurrent.SelectSingleNode(Localization.Messages.NameElement());
                            if (entryNode != null)
                                entry.Name = EniFileWriter.GetLocalizedText(entryCurrent, Localization.Messages.NameElement(), language);
                            entryNode = entryCurrent.SelectSingleNode(Localization.Messages.DirectionElement());
                            // A direction value of exactly 1 marks an output entry; any other
                            // value, or none, means input.
                            if (entryNode != null)
                                entry.IsOutput = EniFileWriter.ReadUInt(null, entryNode) == 1;
                            entryNode = entryCurrent.SelectSingleNode(Localization.Messages.BitLengthElement());
                            if (entryNode != null)
                                entry.BitLength = EniFileWriter.ReadUInt(null, entryNode);
                            entryNode = entryCurrent.SelectSingleNode(Localization.Messages.BitOffsetElement());
                            if (entryNode != null)
                                entry.BitOffset = EniFileWriter.ReadUInt(null, entryNode);
                            entryNode = entryCurrent.SelectSingleNode(Localization.Messages.InfoElement());
                            if (entryNode != null)
                                entry.Comment = entryNode.Value;
                            entries.Add(entry);
                        }
                    }
                    // Sorting by BitOffset lets AddSyncManagerEntries fill gaps in one forward
                    // pass; List.Sort does not keep the order of equal offsets.
                    entries.Sort((first, second) => first.BitOffset.CompareTo(second.BitOffset));
                    mapping.Entries = entries.ToArray();
                    mappings.Add(mapping);
                }
                Mappings = mappings.ToArray();
            }

            /// <summary>
            /// Builds SyncManagers the same way; the vendor, product and fixed address values read
            /// here are what Prepare and RequiresSync match on.
            /// </summary>
            private void ReadSyncManagers(XPathNavigator root)
            {
                List<SyncManager2> syncManagers = new List<SyncManager2>();
                XPathNodeIterator iterator = root.Select(Localization.Messages.SyncManagerXPath());
                while (iterator.MoveNext())
                {
                    XPathNavigator current = iterator.Current;
                    if (current == null)
                        continue;

                    SyncManager2 syncManager = new SyncManager2();
                    string text = current.GetAttribute(Localization.Messages.IndexAttribute(), Localization.Messages.EmptyText());
                    syncManager.Index = EniFileWriter.ParseUInt(text, null, null);
                    text = current.GetAttribute(Localization.Messages.NameAttribute(), Localization.Messages.EmptyText());
                    syncManager.Name = text;

                    // VendorId comes from the info element's value.
                    XPathNavigator node = current.SelectSingleNode(Localization.Messages.InfoElement());
                    if (node != null)
                        syncManager.VendorId = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.ProductElement());
                    if (node != null)
                    {
                        syncManager.ProductId = EniFileWriter.ReadUInt(null, node);
                        // The fixed address is an attribute on the product element; when it is
                        // present, FixedAddress is set and Prepare leaves this sync manager out of
                        // every profile.
                        string fixedAddress = node.GetAttribute(Localization.Messages.FixedAddressAttribute(), Localization.Messages.EmptyText());
                        if (!String.IsNullOrEmpty(fixedAddress))
                            syncManager.FixedAddress = EniFileWriter.ParseUInt(fixedAddress, null, null);
                    }
                    node = current.SelectSingleNode(Localization.Messages.DescriptionElement());
                    if (node != null)
                        syncManager.Description = node.Value;
                    node = current.SelectSingleNode(Localization.Messages.NameElement());
                    if (node != null)
                        syncManager.Label = EniFileWriter.GetLocalizedText(current, Localization.Messages.NameElement(), language);
                    node = current.SelectSingleNode(Localization.Messages.FlagsValueElement());
                    if (node != null)
                        syncManager.Flags = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.ObjectElement());
                    if (node != null)
                        syncManager.Owner = node.Value;
                    node = current.SelectSingleNode(Localization.Messages.LengthElement());
                    if (node != null)
                        syncManager.Length = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.PriorityElement());
                    if (node != null)
                        syncManager.Priority = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.ExtraTextElement());
                    if (node != null)
                        syncManager.ExtraText = node.Value;
                    node = current.SelectSingleNode(Localization.Messages.ElementCountElement());
                    if (node != null)
                        syncManager.ElementCount = EniFileWriter.ReadUInt(null, node);

                    // Only the ten listed extra names are recognised; other children of the extras
                    // element are ignored, and each extra present is stored with its numeric
                    // value.
                    List<ExtraAttribute> extras = new List<ExtraAttribute>();
                    node = current.SelectSingleNode(Localization.Messages.ExtrasElement());
                    if (node != null)
                    {
                        // The offset name in this list is the extra that Prepare filters on and
                        // that GetConfiguredOffset reads.
                        string[] extraNames = new string[]
                        {
                            Localization.Messages.ExtraName1(),
                            Localization.Messages.ExtraName2(),
                            Localization.Messages.ExtraName3(),
                            Localization.Messages.ExtraName4(),
                            Localization.Messages.ExtraName5(),
                            Localization.Messages.ExtraName6(),
                            Localization.Messages.ExtraName7(),
                            Localization.Messages.ExtraOffsetName(),
                            Localization.Messages.ExtraName9(),
                            Localization.Messages.ExtraName10()
                        };
                        foreach (string extraName in extraNames)
                        {
                            XPathNavigator extraNode = node.SelectSingleNode(extraName);
                            if (extraNode != null)
                                extras.Add(new ExtraAttribute { Name = extraName, Value = EniFileWriter.ReadUInt(null, extraNode) });
                        }
                    }
                    syncManager.Extras = extras.ToArray();
                    syncManagers.Add(syncManager);
                }
                // Replaces the whole array, so entries from an earlier language are dropped.
                SyncManagers = syncManagers.ToArray();
            }

            /// <summary>
            /// Builds DeviceObjects; each object's Unit is later compared with SyncManager2.Owner
            /// to group sync managers into profiles.
            /// </summary>
            private void ReadDeviceObjects(XPathNavigator root)
            {
                List<DeviceObject> deviceObjects = new List<DeviceObject>();
                XPathNodeIterator iterator = root.Select(Localization.Messages.ObjectElement());
                while (iterator.MoveNext())
                {
                    XPathNavigator current = iterator.Current;
                    if (current == null)
                        continue;

                    DeviceObject deviceObject = new DeviceObject();
                    string text = current.GetAttribute(Localization.Messages.IndexAttribute(), Localization.Messages.EmptyText());
                    deviceObject.Index = EniFileWriter.ParseUInt(text, null, null);
                    text = current.GetAttribute(Localization.Messages.FixedAttribute(), Localization.Messages.EmptyText());
                    deviceObject.IsFixed = EniFileWriter.ParseBool(text);
                    text = current.GetAttribute(Localization.Messages.ObjectNameAttribute(), Localization.Messages.EmptyText());
                    deviceObject.Name = text;
                    text = current.GetAttribute(Localization.Messages.DataTypeAttribute(), Localization.Messages.EmptyText());
                    deviceObject.DataType = text;

                    XPathNavigator node = current.SelectSingleNode(Localization.Messages.NameElement());
                    // Unit takes the raw text of the name element, not a localized value, so the
                    // comparison with Owner is language independent.
                    if (node != null)
                        deviceObject.Unit = node.Value;
                    node = current.SelectSingleNode(Localization.Messages.LocalizedTextElement());
                    // Description is the localized text that Prepare uses as the profile name.
                    if (node != null)
                        deviceObject.Description = EniFileWriter.GetLocalizedText(current, Localization.Messages.LocalizedTextElement(), language);
                    node = current.SelectSingleNode(Localization.Messages.BitSizeElement());
                    if (node != null)
                        deviceObject.BitSize = EniFileWriter.ReadUInt(null, node);
                    node = current.SelectSingleNode(Localization.Messages.DefaultValueElement());
                    if (node != null)
                        deviceObject.DefaultValue = node.Value;
                    deviceObjects.Add(deviceObject);
                }
                DeviceObjects = deviceObjects.ToArray();
            }

            /// <summary>
            /// Appends one process variable per copy, up to the sync manager's Length, for each
            /// direction that has entries. Inputs go to TxPdos and outputs to RxPdos, and the
            /// position argument sets their indices.
            /// </summary>
            public static void AddSyncManagerEntries(EcEniSlave slave, SyncManager2 syncManager, uint position)
            {
                // The sync manager's configured offset, 0 when the extra is absent, picks the
                // first mapping with equal Flags; with no match nothing is added.
                PdoMapping mapping = Instance.Mappings.FirstOrDefault(m => m.Flags == syncManager.GetConfiguredOffset());
                if (mapping == null)
                    return;

                // Slot 0 holds input entries and slot 1 output entries, each still in BitOffset
                // order from ReadMappings.
                List<PdoEntry2[]> entriesByDirection = new List<PdoEntry2[]>
                {
                    mapping.Entries.Where(entry => !entry.IsOutput).ToArray(),
                    mapping.Entries.Where(entry => entry.IsOutput).ToArray()
                };

                // Shared across both directions and all copies, so the counter numbers in variable
                // names continue from inputs into outputs.
                int counter = 0;
                for (int direction = 0; direction < 2; direction++)
                {
                    if (entriesByDirection[direction].Length == 0)
                        continue;

                    List<ProcessVariable> variables = direction == 0
                        ? slave.GetSlaveContext().Configuration.TxPdos
                        : slave.GetSlaveContext().Configuration.RxPdos;

                    // Length gives the number of copies; a Length of 0 adds no variables for this
                    // sync manager.
                    for (uint i = 0; i < syncManager.Length; i++)
                    {
                        // Example: position 2 and copy 1 give 0x1A03 for inputs or 0x1603 for
                        // outputs. Nearby positions and copies can share an index because both are
                        // simply added.
                        uint pdoIndex = direction == 0 ? 0x1A00 + position + i : 0x1600 + position + i;
                        // The entry index depends only on position, moving 16 per position;
                        // position 2 gives 0x6020 for inputs or 0x7020 for outputs, the same for
                        // every copy.
                        uint entryIndex = direction == 0 ? 0x6000 + position * 16 : 0x7000 + position * 16;
                        counter++;

                        ProcessVariable variable = new ProcessVariable(direction == 0 ? Region.First : Region.Second)
                        {
                            Sequence = pdoIndex,
                            Text = String.Format(Localization.Messages.PdoNameFormat(), position + 1, syncManager.Description, mapping.Name),
                            IsEnabled = true,
                            RequiredFlag = false,
                            ProhibitedFlag = false
                        };
                        // If the formatted text holds the counter token, the token is swapped for
                        // the format placeholder and filled with the running counter.
                        if (variable.Text.IndexOf(Localization.Messages.CounterToken(), StringComparison.Ordinal) != -1)
                            variable.Text = String.Format(variable.Text.Replace(Localization.Messages.CounterToken(), Localization.Messages.FormatPlaceholder()), counter);

                        // Looks up which sync manager group in the slave's description serves this
                        // direction; only a positive index is applied as the variable's minimum.
                        int syncManagerIndex = IndexAllocator.IndexOfUsage(slave.GetSlaveContext().EsiInfo.Groups, direction == 0 ? SourceKind.Source4 : SourceKind.Source3);
                        if (syncManagerIndex > 0)
                        {
                            variable.MinValue = (uint)syncManagerIndex;
                            uint? syncUnit = slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);
                            if (syncUnit.HasValue)
                                variable.MaxValue = syncUnit;
                        }

                        // Restarts for each copy, so every variable lays out its entries from bit
                        // 0.
                        uint bitPosition = 0;
                        foreach (PdoEntry2 entry in entriesByDirection[direction])
                        {
                            // Inserts an unnamed padding element for any gap. Example: entries at
                            // offset 0 (8 bits) and offset 16 (16 bits) leave bitPosition at 8, so
                            // 8 bits of padding are added before the second entry.
                            if (entry.BitOffset > bitPosition)
                            {
                                uint gap = entry.BitOffset - bitPosition;
                                AddPadding(variable, gap);
                                bitPosition += gap;
                            }

                            // Counts repeats within one entry and resets per entry; it forms the
                            // element SubIndex together with BitOffset and gives the 1-based
                            // number used in names.
                            ushort subIndex = 0;
                            // A null Repeat counts as one element; a Repeat of 0 adds no elements
                            // for the entry.
                            uint repeat = entry.Repeat ?? 1;
                            for (uint r = 0; r < repeat; r++)
                            {
                                VariableElement element = new VariableElement
                                {
                                    Index = entryIndex,
                                    SubIndex = entry.BitOffset + subIndex,
                                    Name = String.Format(Localization.Messages.FormatPlaceholder(), entry.Name),
                                    Comment = entry.Comment,
                                    BitLength = entry.BitLength
                                };
                                // Same token swap as for the variable text, but numbered by the
                                // 1-based repeat index, so repeated elements are named 1, 2, 3 and
                                // so on.
                                if (element.Name.IndexOf(Localization.Messages.CounterToken(), StringComparison.Ordinal) != -1)
                                    element.Name = String.Format(element.Name.Replace(Localization.Messages.CounterToken(), Localization.Messages.FormatPlaceholder()), subIndex + 1);
                                variable.Items.Add(element);
                                subIndex++;
                                // Each repeat moves the bit position on by the entry's full
                                // BitLength, so the next entry's gap check accounts for every
                                // repeat.
                                bitPosition += entry.BitLength;
                            }
                        }

                        // The weight must be current before it is compared with the minimum size
                        // below.
                        variable.RecomputeWeight();
                        // Inputs are padded up to the mapping's SyncManagerIndex value and outputs
                        // up to its Count value; a variable already at or above that size is left
                        // alone.
                        uint minimumBits = direction == 0 ? mapping.SyncManagerIndex : mapping.Count;
                        if (variable.Weight < minimumBits)
                        {
                            AddPadding(variable, minimumBits - variable.Weight);
                            variable.RecomputeWeight();
                        }
                        variables.Add(variable);
                    }
                }
            }

            /// <summary>
            /// Appends an unnamed element with index and subindex 0 and recomputes the weight so
            /// callers see the new total at once.
            /// </summary>
            private static void AddPadding(ProcessVariable variable, uint bitLength)
            {
                VariableElement padding = new VariableElement
                {
                    Index = 0,
                    SubIndex = 0,
                    BitLength = bitLength,
                    Name = null,
                    Comment = null,
                    BitOffset = 0
                };
                variable.Items.Add(padding);
                variable.RecomputeWeight();
            }

            /// <summary>
            /// Adds a variable holding only one padding element to the list for the region, with
            /// the same sync manager minimum and limit lookup as AddSyncManagerEntries.
            /// </summary>
            private static void AddPaddingPdo(EcEniSlave slave, Region region, uint index, string name, uint bitLength)
            {
                List<ProcessVariable> variables = region == Region.First
                    ? slave.GetSlaveContext().Configuration.TxPdos
                    : slave.GetSlaveContext().Configuration.RxPdos;

                ProcessVariable variable = new ProcessVariable(region)
                {
                    Sequence = index,
                    Text = name,
                    IsEnabled = true,
                    RequiredFlag = false,
                    ProhibitedFlag = false
                };

                // Region.First is treated as the input side, matching the choice of TxPdos above.
                int syncManagerIndex = IndexAllocator.IndexOfUsage(slave.GetSlaveContext().EsiInfo.Groups, region == Region.First ? SourceKind.Source4 : SourceKind.Source3);
                if (syncManagerIndex > 0)
                {
                    variable.MinValue = (uint)syncManagerIndex;
                    uint? syncUnit = slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);
                    if (syncUnit.HasValue)
                        variable.MaxValue = syncUnit;
                }

                VariableElement padding = new VariableElement
                {
                    Index = 0,
                    SubIndex = 0,
                    BitLength = bitLength,
                    Name = null,
                    Comment = null,
                    BitOffset = 0
                };
                variable.Items.Add(padding);
                variables.Add(variable);
            }

            /// <summary>
            /// Makes each direction's total weight a multiple of 16 by appending at most one
            /// padding variable per direction.
            /// </summary>
            public static void PadSyncManagers(EcEniSlave slave)
            {
                List<List<ProcessVariable>> variableLists = new List<List<ProcessVariable>>
                {
                    slave.GetSlaveContext().Configuration.TxPdos,
                    slave.GetSlaveContext().Configuration.RxPdos
                };

                for (int direction = 0; direction < 2; direction++)
                {
                    // Example: weights of 8 and 32 bits sum to 40, and 40 % 16 = 8, so an 8-bit
                    // padding variable is added; a sum of 48 adds nothing.
                    long remainder = variableLists[direction].Sum(variable => (long)variable.Weight) % 16L;
                    if (remainder == 0)
                        continue;

                    // A non-zero remainder means the list has at least one variable, so reading
                    // the last element always finds one.
                    string lastName = variableLists[direction][variableLists[direction].Count - 1].Text;
                    string baseName = lastName;
                    // Drops everything from the last dot on, so a last name "A.B.C" gives "A.B"
                    // before the suffix is appended; a name with no dot is used whole.
                    if (lastName.LastIndexOf('.') != -1)
                        baseName = lastName.Substring(0, lastName.LastIndexOf('.'));

                    // The padding variable takes a fixed index per direction, 0x1B01 for inputs
                    // and 0x1701 for outputs, whatever positions were used before.
                    AddPaddingPdo(slave,
                        direction == 0 ? Region.First : Region.Second,
                        (uint)(direction == 0 ? 0x1B01 : 0x1701),
                        baseName + Localization.Messages.PaddingSuffix(),
                        16 - (uint)remainder);
                }
            }

            /// <summary>
            /// One mapping from the description, chosen by AddSyncManagerEntries through Flags.
            /// </summary>
            public class PdoMapping
            {
                public uint Index { get; set; }

                /// <summary>
                /// Matched against SyncManager2.GetConfiguredOffset to choose this mapping.
                /// </summary>
                public uint Flags { get; set; }

                public string Name { get; set; }

                /// <summary>
                /// Used as the minimum bit size of each input variable built from this mapping.
                /// </summary>
                public uint SyncManagerIndex { get; set; }

                public uint Count { get; set; }

                public PdoEntry2[] Entries { get; set; }
            }

            /// <summary>
            /// One mapped entry, placed by BitOffset and repeated Repeat times.
            /// </summary>
            public class PdoEntry2
            {
                /// <summary>
                /// Null means one element.
                /// </summary>
                public uint? Repeat { get; set; }

                public string Name { get; set; }

                /// <summary>
                /// True only when the direction element held 1; output entries go to RxPdos.
                /// </summary>
                public bool IsOutput { get; set; }

                public uint BitLength { get; set; }

                /// <summary>
                /// Sort key for Entries and start of the element's SubIndex sequence.
                /// </summary>
                public uint BitOffset { get; set; }

                public string Comment { get; set; }
            }

            /// <summary>
            /// One sync manager from the description; the vendor and product pair identifies it
            /// across Prepare and RequiresSync.
            /// </summary>
            public class SyncManager2
            {
                public uint Index { get; set; }

                public string Name { get; set; }

                public uint VendorId { get; set; }

                public uint ProductId { get; set; }

                /// <summary>
                /// Non-null only when the product element carried the fixed address attribute; such
                /// sync managers are left out of profiles.
                /// </summary>
                public uint? FixedAddress { get; set; }

                public string Description { get; set; }

                public string Label { get; set; }

                /// <summary>
                /// Grouping and sort key for the positions assigned in RequiresSync.
                /// </summary>
                public uint Flags { get; set; }

                /// <summary>
                /// Compared with DeviceObject.Unit to place this sync manager under a profile.
                /// </summary>
                public string Owner { get; set; }

                /// <summary>
                /// Number of variable copies AddSyncManagerEntries creates per direction.
                /// </summary>
                public uint Length { get; set; }

                public uint Priority { get; set; }

                public string ExtraText { get; set; }

                public uint ElementCount { get; set; }

                /// <summary>
                /// Holds only the recognised extras that were present; empty, never null, once
                /// read.
                /// </summary>
                public ExtraAttribute[] Extras { get; set; }

                /// <summary>
                /// Returns the value of the offset extra, or 0 when it is missing; a 0 can still
                /// match a mapping whose Flags is 0.
                /// </summary>
                public uint GetConfiguredOffset()
                {
                    ExtraAttribute extra = Extras.FirstOrDefault(e => e.Name.Equals(Localization.Messages.ExtraOffsetName()));
                    if (extra == null)
                        return 0;
                    return extra.Value;
                }
            }

            /// <summary>
            /// A named numeric extra read from a sync manager's extras section.
            /// </summary>
            public class ExtraAttribute
            {
                public string Name { get; set; }

                public uint Value { get; set; }
            }

            /// <summary>
            /// One device object from the description; each becomes a candidate profile in Prepare.
            /// </summary>
            public class DeviceObject
            {
                public uint Index { get; set; }

                public bool IsFixed { get; set; }

                public string Name { get; set; }

                public string DataType { get; set; }

                /// <summary>
                /// Raw name element text, matched against SyncManager2.Owner.
                /// </summary>
                public string Unit { get; set; }

                public string Description { get; set; }

                public uint BitSize { get; set; }

                public string DefaultValue { get; set; }
            }
        }
    }
}
