/*
 * Extends a slave's device description with generated process-data definitions, arranges them into
 * a tree of groups, and rebuilds process variables and two CoE init commands from that tree.
 * IsSupported clones the base description into ActiveDescription and appends definitions in three
 * index ranges; the count for each range is read from the stored PdoConfig at index 4096. Activate
 * walks ActiveDescription, builds a root group with three children, and stores the result in
 * ProcessDataLayout. RequiresSync reads that layout to refill Shapes and Markers, replace the init
 * commands and write their binary payloads. All state lives in the shared SlaveConfiguration2, so
 * each step reads what the step before it wrote.
 */
namespace App.Ethercat.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using App.Engine;
    using App.Engine.Codec;
    using App.Engine.Models;
    using Topology;
    using ConfigFlag = App.Engine.SlaveConfiguration2.ConfigFlag;
    using DeviceDescription = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.DeviceDescription;
    using PdoConfig = App.Engine.SlaveConfiguration2.PdoConfig;
    using PdoDefinition = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition;
    using PdoEntryConfig = App.Engine.SlaveConfiguration2.PdoEntryConfig;
    using ProcessDataEntry = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry;
    using ProcessDataGroup = App.Engine.SlaveConfiguration2.ProcessDataGroup;

    /// <summary>
    /// Slave mode handler with no state of its own beyond the shared configuration. IsSupported
    /// must run before Activate, because Activate enumerates ActiveDescription. Activate must run
    /// before RequiresSync, because RequiresSync reads ProcessDataLayout.Inputs[0].
    /// </summary>
    internal class TableRewriter : SlaveConfiguration2.SlaveModeHandler
    {
        /// <summary>
        /// Shared configuration that every method reads and writes. It holds the base and active
        /// descriptions, the stored PdoConfigs, the process-data layout and the slave context.
        /// </summary>
        private readonly SlaveConfiguration2 configuration;

        public TableRewriter(SlaveConfiguration2 configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Reports readiness by comparing the stored value at index 1, subindex 0 with a fixed
        /// localized message.
        /// </summary>
        public override bool IsReady()
        {
            // A missing value comes back as null. The null check below makes that case return
            // false instead of throwing.
            string value = configuration.GetEntryValueByIndex(1u, 0u);

            return value != null && value.Equals(Localization.Messages.T());
        }

        /// <summary>
        /// Rebuilds ActiveDescription from a fresh copy of BaseDescription on every call. It then
        /// appends generated PDO definitions for three families, and the stored 4096 config sets
        /// how many of each. It returns false only when that copy is null.
        /// </summary>
        public override bool IsSupported()
        {
            // Starting from a copy on each call means earlier generated definitions are not
            // carried over. The existence checks below therefore look only at what BaseDescription
            // itself contains.
            configuration.ActiveDescription = (DeviceDescription)configuration.BaseDescription.Clone();

            // The as-cast result of Clone can be null. Returning early here stops the code below
            // from dereferencing it.
            if (configuration.ActiveDescription == null)
            {
                return false;
            }

            // Both flags are added on every supported call. Whether repeated adds collapse depends
            // on the ValidationFlags collection.
            configuration.ValidationFlags.Add(ConfigFlag.Packed);
            configuration.ValidationFlags.Add(ConfigFlag.Unchecked);

            // Counts default to zero. If the 4096 config or any named entry is missing, that
            // family gets no generated definitions.
            uint firstCount = 0;
            uint secondCount = 0;
            uint thirdCount = 0;

            // The stored config at index 4096 carries the three counts, found by matching entry
            // names.
            var settings = configuration.PdoConfigs.FirstOrDefault(x => x.Index == 4096);

            if (settings != null)
            {
                // Entries are matched by exact name. The first match wins, so duplicate names
                // after the first are ignored.
                var setting = settings.Entries.FirstOrDefault(x => x.Name.Equals(Localization.Messages.aGN()));

                if (setting != null)
                {
                    // Convert.ToUInt32 gives 0 for a null ValueObject. It throws if the value
                    // cannot be converted, for example a non-numeric string or a negative number.
                    firstCount = Convert.ToUInt32(setting.ValueObject);
                }

                setting = settings.Entries.FirstOrDefault(x => x.Name.Equals(Localization.Messages.aGn()));

                if (setting != null)
                {
                    secondCount = Convert.ToUInt32(setting.ValueObject);
                }

                setting = settings.Entries.FirstOrDefault(x => x.Name.Equals(Localization.Messages.aGo()));

                if (setting != null)
                {
                    thirdCount = Convert.ToUInt32(setting.ValueObject);
                }
            }

            // The first family is generated only when no definition at 8193 exists yet. This keeps
            // definitions that BaseDescription already provides from being duplicated. Only the
            // first index is tested.
            if (configuration.ActiveDescription.PdoDefinitions.All(x => !(x.Index == 8193)))
            {
                // Loop runs from 1 through firstCount inclusive. With firstCount = 3 it creates
                // definitions at 8193, 8194 and 8195.
                for (uint number = 1; number <= firstCount; number++)
                {
                    var pdo = new PdoDefinition();
                    // Indices start at 8193, which places them in the range that Activate's 8192 <
                    // index < 9473 branch picks up.
                    pdo.Index = 8192u + number;
                    pdo.Name = Localization.Messages.aFM();
                    pdo.IsMandatory = true;

                    // Six entries are added in a fixed order, and their positions matter. Activate
                    // reads stored Entries[3], [4] and [5] for this family. BuildMappingData reads
                    // Entries[0], [1] and [2] of the resulting config.
                    var entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFm();
                    entry.DataType = Localization.Messages.QD();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.aFN();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFn();
                    entry.DataType = Localization.Messages.eS();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.aJ();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFo();
                    entry.DataType = Localization.Messages.Qc();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aep();
                    entry.DataType = Localization.Messages.eQ();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    entry.Unit = Localization.Messages.aeQ();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.Cb();
                    entry.DataType = Localization.Messages.eR();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.N();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFP();
                    entry.DataType = Localization.Messages.eQ();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    entry.Unit = Localization.Messages.aeQ();
                    pdo.Entries.Add(entry);

                    // Appends to ActiveDescription, so Activate sees these definitions in the
                    // order they were added here.
                    configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            // The second family is generated only when nothing exists at 9473, the first index
            // this loop would create.
            if (configuration.ActiveDescription.PdoDefinitions.All(x => !(x.Index == 9473)))
            {
                // Same loop shape as the first family. secondCount = 2 yields definitions at 9473
                // and 9474.
                for (uint number = 1; number <= secondCount; number++)
                {
                    var pdo = new PdoDefinition();
                    // Indices from 9473 upward fall into Activate's 9472 < index < 12288 branch.
                    pdo.Index = 9472u + number;
                    pdo.Name = Localization.Messages.aFM();
                    pdo.IsMandatory = true;

                    var entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFm();
                    entry.DataType = Localization.Messages.QD();
                    entry.DisplayName = Localization.Messages.KA();
                    // This family's first entry differs from the first family's only in its
                    // description message. The other five entries match in name, type and
                    // position.
                    entry.Description = Localization.Messages.aFp();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFn();
                    entry.DataType = Localization.Messages.eS();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.aJ();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFo();
                    entry.DataType = Localization.Messages.Qc();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aep();
                    entry.DataType = Localization.Messages.eQ();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    entry.Unit = Localization.Messages.aeQ();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.Cb();
                    entry.DataType = Localization.Messages.eR();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.N();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFP();
                    entry.DataType = Localization.Messages.eQ();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    entry.Unit = Localization.Messages.aeQ();
                    pdo.Entries.Add(entry);

                    configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            // The third family is generated only when nothing exists at 12289.
            if (configuration.ActiveDescription.PdoDefinitions.All(x => !(x.Index == 12289)))
            {
                // thirdCount = 1 yields a single definition at 12289, handled by Activate's index
                // > 12288 branch.
                for (uint number = 1; number <= thirdCount; number++)
                {
                    var pdo = new PdoDefinition();
                    pdo.Index = 12288u + number;
                    pdo.Name = Localization.Messages.aFQ();
                    pdo.IsMandatory = true;

                    // Four entries in this family, with different positions. Activate reads stored
                    // Entries[0] as a uint group target, Entries[2] as the enable test and
                    // Entries[3] as the display-name override.
                    var entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aFq();
                    entry.DataType = Localization.Messages.QD();
                    // Fixed 32-bit size. Activate later unboxes the stored Entries[0] value with a
                    // (uint) cast, so that value must be boxed as a uint.
                    entry.BitSize = 32u;
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    // Created disabled. Activate copies IsEnabled into the built entry config for
                    // this family.
                    entry.IsEnabled = false;
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.Cr();
                    entry.DataType = Localization.Messages.QC();
                    entry.Unit = Localization.Messages.aL();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.aep();
                    entry.DataType = Localization.Messages.eQ();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.S();
                    entry.Unit = Localization.Messages.aeQ();
                    pdo.Entries.Add(entry);

                    entry = new ProcessDataEntry();
                    entry.Pdo = pdo;
                    entry.Name = Localization.Messages.Cb();
                    entry.DataType = Localization.Messages.eR();
                    entry.DisplayName = Localization.Messages.KA();
                    entry.Description = Localization.Messages.N();
                    pdo.Entries.Add(entry);

                    configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            // Returns true whenever the copy succeeded, even if all three counts were zero and
            // nothing was generated.
            return true;
        }

        /// <summary>
        /// Turns the definitions in ActiveDescription into a group tree. The root's children are
        /// generalGroup, outputGroup and inputGroup, in that order; the code below reaches them by
        /// position as Children[0], [1] and [2]. Definitions of the third family are attached under
        /// a matching first- or second-family group when possible.
        /// </summary>
        public override void Activate()
        {
            // rootGroups receives the root only when a definition with index 1 is seen.
            // unassignedGroups collects third-family groups whose target group was not found.
            var rootGroups = new List<ProcessDataGroup>();
            var unassignedGroups = new List<ProcessDataGroup>();

            // Root is built unconditionally but linked into rootGroups, along with its three
            // children, only inside the index == 1 branch.
            var root = new ProcessDataGroup();
            root.Name = Localization.Messages.Mw();
            root.Index = 1u;
            root.IsEnabled = true;

            var generalGroup = new ProcessDataGroup();
            generalGroup.Name = Localization.Messages.De();

            var outputGroup = new ProcessDataGroup();
            outputGroup.Name = Localization.Messages.aFu();

            var inputGroup = new ProcessDataGroup();
            inputGroup.Name = Localization.Messages.aFV();

            // Processes definitions in list order. The index 1 definition must come before any
            // family definition, or root.Children[1] and [2] are out of range. The 4096 definition
            // must come after it, so that it becomes generalGroup's second config.
            foreach (var pdo in configuration.ActiveDescription.PdoDefinitions)
            {
                uint index = pdo.Index;

                // Index 1 attaches the three child groups in fixed order. Every later positional
                // lookup (Children[0], [1], [2]) depends on this order.
                if (index == 1)
                {
                    rootGroups.Add(root);
                    root.Children.Add(generalGroup);
                    root.Children.Add(outputGroup);
                    root.Children.Add(inputGroup);

                    // Every branch builds its PdoConfig the same way. Each entry gets its current
                    // value from GetEntryValue and a ValueObject from ConvertEntryValue, and keeps
                    // a back-reference to the PdoConfig and to its source entry through
                    // CachedValue.
                    var pdoConfig = new PdoConfig
                    {
                        Name = pdo.Name,
                        Index = pdo.Index
                    };

                    foreach (var entry in pdo.Entries)
                    {
                        string value = configuration.GetEntryValue(entry);

                        var entryConfig = new PdoEntryConfig
                        {
                            BitSize = entry.BitSize,
                            Name = entry.Name
                        };
                        entryConfig.ValueObject = entry.Description;
                        entryConfig.CachedValue = entry;
                        // Options are parsed from the entry's Unit text. Entries created with no
                        // Unit pass whatever default Unit holds.
                        entryConfig.Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit);
                        // DisplayName is compared with Equals, so an entry whose DisplayName is
                        // null throws here.
                        entryConfig.IsSpecialType = entry.DisplayName.Equals(Localization.Messages.Ka());
                        entryConfig.DataType = entry.DataType;
                        entryConfig.PdoConfig = pdoConfig;
                        entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
                        entryConfig.Value = value;

                        pdoConfig.Entries.Add(entryConfig);
                    }
                    generalGroup.PdoConfigs.Add(pdoConfig);
                }

                // The 4096 config becomes generalGroup's second PdoConfig when index 1 came first.
                // The family branches read it as root.Children[0].PdoConfigs[1].
                if (index == 4096)
                {
                    var pdoConfig = new PdoConfig
                    {
                        Name = pdo.Name,
                        Index = pdo.Index
                    };

                    foreach (var entry in pdo.Entries)
                    {
                        string value = configuration.GetEntryValue(entry);

                        var entryConfig = new PdoEntryConfig
                        {
                            BitSize = entry.BitSize,
                            Name = entry.Name
                        };
                        entryConfig.ValueObject = entry.Description;
                        entryConfig.CachedValue = entry;
                        entryConfig.Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit);
                        entryConfig.IsSpecialType = entry.DisplayName.Equals(Localization.Messages.Ka());
                        entryConfig.DataType = entry.DataType;
                        entryConfig.PdoConfig = pdoConfig;
                        entryConfig.IsEnabled = entry.IsEnabled;
                        entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
                        entryConfig.Value = value;

                        pdoConfig.Entries.Add(entryConfig);
                    }
                    generalGroup.PdoConfigs.Add(pdoConfig);
                }

                // First family, indices 8193 to 9472. A group is created only when a stored config
                // with the same index exists and its Entries[3] value equals the message tested
                // below.
                if (index > 8192 && index < 9473)
                {
                    // Enable state and overrides come from the stored configuration, not from the
                    // definition. A definition with no stored counterpart is skipped.
                    var storedConfig = configuration.PdoConfigs.FirstOrDefault(x => x.Index == pdo.Index);

                    if (storedConfig != null && storedConfig.Entries[3].Value.Equals(Localization.Messages.S()))
                    {
                        var group = new ProcessDataGroup();
                        // Group index is the position within the family. Index 8195 gives
                        // group.Index 3, and that number is also appended to the default name.
                        group.Index = index - 8192u;
                        group.BitOffset = 1u;
                        group.Name = Localization.Messages.aFW() + group.Index;

                        // subGroup is named with the same message that BuildProcessVariables and
                        // BuildMappingData skip when summing sizes. It always sits at Children[0],
                        // and those methods read the family's own config from there.
                        var subGroup = new ProcessDataGroup();
                        subGroup.Name = Localization.Messages.De();
                        group.Children.Add(subGroup);

                        var pdoConfig = new PdoConfig
                        {
                            Name = pdo.Name,
                            Index = pdo.Index
                        };

                        foreach (var entry in pdo.Entries)
                        {
                            string value = configuration.GetEntryValue(entry);

                            var entryConfig = new PdoEntryConfig
                            {
                                BitSize = entry.BitSize,
                                Name = entry.Name
                            };
                            entryConfig.ValueObject = entry.Description;
                            entryConfig.CachedValue = entry;
                            entryConfig.Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit);
                            entryConfig.IsSpecialType = entry.DisplayName.Equals(Localization.Messages.Ka());
                            entryConfig.DataType = entry.DataType;
                            entryConfig.PdoConfig = pdoConfig;
                            entryConfig.IsEnabled = entry.IsEnabled;
                            entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
                            entryConfig.Value = value;

                            pdoConfig.Entries.Add(entryConfig);
                        }

                        // A non-empty stored Entries[4] replaces the default group name. ToString
                        // throws if that ValueObject is null.
                        if (storedConfig.Entries[4].ValueObject.ToString() != string.Empty)
                        {
                            group.Name = storedConfig.Entries[4].ValueObject.ToString();
                        }

                        subGroup.PdoConfigs.Add(pdoConfig);

                        // When stored Entries[5] is set, Entries[0] of the group's config gets a
                        // computed value of 384 + b + 256 × k. Here b is the byte in Entries[0] of
                        // the 4096 config and k is the number of groups already under outputGroup.
                        // For example, b = 2 and k = 1 gives 642.
                        if (storedConfig.Entries[5].Value.Equals(Localization.Messages.S()))
                        {
                            // The (byte) cast unboxes, so the 4096 config's Entries[0].ValueObject
                            // must be boxed as a byte, or an InvalidCastException is thrown. k
                            // counts only groups added so far, so the value depends on processing
                            // order.
                            subGroup.PdoConfigs[0].Entries[0].ValueObject = 384u + (byte)root.Children[0].PdoConfigs[1].Entries[0].ValueObject + (uint)(root.Children[1].Children.Count * 256);
                            // Value is kept as the string form of the computed number, so Value
                            // and ValueObject stay in step.
                            subGroup.PdoConfigs[0].Entries[0].Value = subGroup.PdoConfigs[0].Entries[0].ValueObject.ToString();
                        }

                        // Added to outputGroup. Third-family groups later look groups up here by
                        // Index.
                        root.Children[1].Children.Add(group);
                    }
                }

                // Second family, indices 9473 to 12287. The enable test, name override and
                // computed value follow the first family, but the group is placed under
                // inputGroup.
                if (index > 9472 && index < 12288)
                {
                    var storedConfig = configuration.PdoConfigs.FirstOrDefault(x => x.Index == pdo.Index);

                    if (storedConfig != null && storedConfig.Entries[3].Value.Equals(Localization.Messages.S()))
                    {
                        var group = new ProcessDataGroup();
                        // The same 8192 offset is subtracted here, so index 9473 gives group.Index
                        // 1281. Third-family targets can then tell the two families apart: 1 to
                        // 1280 for the first, 1281 and up for the second.
                        group.Index = index - 8192u;
                        group.BitOffset = 1u;
                        // The displayed number subtracts another 1280, so group.Index 1281 is
                        // shown as 1.
                        group.Name = Localization.Messages.aFw() + (group.Index - 1280u).ToString();

                        var subGroup = new ProcessDataGroup();
                        subGroup.Name = Localization.Messages.De();
                        group.Children.Add(subGroup);

                        var pdoConfig = new PdoConfig
                        {
                            Name = pdo.Name,
                            Index = pdo.Index
                        };

                        foreach (var entry in pdo.Entries)
                        {
                            string value = configuration.GetEntryValue(entry);

                            var entryConfig = new PdoEntryConfig
                            {
                                BitSize = entry.BitSize,
                                Name = entry.Name
                            };
                            entryConfig.ValueObject = entry.Description;
                            entryConfig.CachedValue = entry;
                            entryConfig.Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit);
                            entryConfig.IsSpecialType = entry.DisplayName.Equals(Localization.Messages.Ka());
                            entryConfig.DataType = entry.DataType;
                            entryConfig.PdoConfig = pdoConfig;
                            entryConfig.IsEnabled = entry.IsEnabled;
                            entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
                            entryConfig.Value = value;

                            pdoConfig.Entries.Add(entryConfig);
                        }

                        if (storedConfig.Entries[4].ValueObject.ToString() != string.Empty)
                        {
                            group.Name = storedConfig.Entries[4].ValueObject.ToString();
                        }

                        subGroup.PdoConfigs.Add(pdoConfig);

                        if (storedConfig.Entries[5].Value.Equals(Localization.Messages.S()))
                        {
                            // Same formula as the first family but with base 512 and k counted
                            // under inputGroup. For example, b = 2 and k = 0 gives 514.
                            subGroup.PdoConfigs[0].Entries[0].ValueObject = 512u + (byte)root.Children[0].PdoConfigs[1].Entries[0].ValueObject + (uint)(root.Children[2].Children.Count * 256);
                            subGroup.PdoConfigs[0].Entries[0].Value = subGroup.PdoConfigs[0].Entries[0].ValueObject.ToString();
                        }

                        root.Children[2].Children.Add(group);
                    }
                }

                // Third family, indices above 12288. It is enabled by stored Entries[2], and it
                // attaches to an existing first- or second-family group instead of getting its own
                // place in the tree.
                if (index > 12288)
                {
                    var storedConfig = configuration.PdoConfigs.FirstOrDefault(x => x.Index == pdo.Index);

                    if (storedConfig != null && storedConfig.Entries[2].Value.Equals(Localization.Messages.S()))
                    {
                        var group = new ProcessDataGroup();
                        // Index 12290 gives group.Index 2.
                        group.Index = index - 12288u;
                        // BitOffset here holds the target group's Index, taken from stored
                        // Entries[0]. The (uint) cast needs a boxed uint. A value of 3 targets
                        // first-family group 3, and 1281 targets second-family group 1.
                        group.BitOffset = (uint)storedConfig.Entries[0].ValueObject;
                        group.Name = Localization.Messages.aFX() + group.Index;

                        var pdoConfig = new PdoConfig
                        {
                            Name = pdo.Name,
                            Index = pdo.Index
                        };

                        foreach (var entry in pdo.Entries)
                        {
                            string value = configuration.GetEntryValue(entry);

                            var entryConfig = new PdoEntryConfig
                            {
                                BitSize = entry.BitSize,
                                Name = entry.Name
                            };
                            entryConfig.ValueObject = entry.Description;
                            entryConfig.CachedValue = entry;
                            entryConfig.Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit);
                            entryConfig.IsSpecialType = entry.DisplayName.Equals(Localization.Messages.Ka());
                            entryConfig.DataType = entry.DataType;
                            entryConfig.PdoConfig = pdoConfig;
                            entryConfig.IsEnabled = entry.IsEnabled;
                            entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
                            entryConfig.Value = value;

                            pdoConfig.Entries.Add(entryConfig);
                        }

                        // For this family the name override is stored Entries[3], not Entries[4].
                        if (storedConfig.Entries[3].ValueObject.ToString() != string.Empty)
                        {
                            group.Name = storedConfig.Entries[3].ValueObject.ToString();
                        }

                        // The config sits directly on the group, with no "De" subgroup. The size
                        // sums later read child.PdoConfigs[0].Entries[1] from these groups.
                        group.PdoConfigs.Add(pdoConfig);

                        bool assigned = false;

                        // Searches outputGroup first and stops at the first group with a matching
                        // Index.
                        foreach (var child in root.Children[1].Children)
                        {
                            if (child.Index == group.BitOffset)
                            {
                                child.Children.Add(group);

                                assigned = true;

                                break;
                            }
                        }

                        // Falls back to inputGroup only when no outputGroup group matched.
                        if (!assigned)
                        {
                            foreach (var child in root.Children[2].Children)
                            {
                                if (child.Index == group.BitOffset)
                                {
                                    child.Children.Add(group);

                                    assigned = true;

                                    break;
                                }
                            }
                        }

                        // Groups with no matching target are kept rather than dropped, and are
                        // published as Outputs below.
                        if (!assigned)
                        {
                            unassignedGroups.Add(group);
                        }
                    }
                }
            }

            // Only the root tree is published as Inputs. If no index 1 definition was seen, this
            // list is empty and Inputs[0] in RequiresSync throws.
            configuration.ProcessDataLayout.Inputs = rootGroups;
            configuration.ProcessDataLayout.Outputs = unassignedGroups;
        }

        /// <summary>
        /// Rebuilds the slave's Shapes and Markers and then its init commands from the layout
        /// written by Activate. It always returns true.
        /// </summary>
        public override bool RequiresSync()
        {
            // Clearing both lists first makes the find-or-create lookups in BuildProcessVariables
            // start fresh, so no variable from an earlier run is reused.
            configuration.Slave.GetSlaveContext().EsiInfo.Markers.Clear();
            configuration.Slave.GetSlaveContext().EsiInfo.Shapes.Clear();

            // Variables are built before the description is applied. This order follows the
            // sequence of calls shown here.
            BuildProcessVariables();

            configuration.AddProcessVariables(configuration.ActiveDescription);
            configuration.ApplyDescription(configuration.ActiveDescription);

            // Init commands are rebuilt last, reading the same layout root as
            // BuildProcessVariables.
            BuildInitCommands();

            return true;
        }

        /// <summary>
        /// Adds one element per first- and second-family group that has at least one third-family
        /// child. The elements go into a shared variable in Shapes (sequence 5632) or in Markers
        /// (sequence 6656). The variable is created on first use.
        /// </summary>
        private void BuildProcessVariables()
        {
            // Assumes Activate produced a root. An empty Inputs list throws here.
            var root = configuration.ProcessDataLayout.Inputs[0];

            if (root.Children[1].Children != null)
            {
                // number counts every group, including those skipped below, so an element's
                // SubIndex matches the group's position. A skipped second group makes the next
                // element get SubIndex 3.
                uint number = 1;

                foreach (var group in root.Children[1].Children)
                {
                    // More than one child means a third-family group was attached next to the "De"
                    // subgroup.
                    if (group.Children.Count > 1)
                    {
                        var variables = configuration.Slave.GetSlaveContext().EsiInfo.Shapes;
                        // Reuses the variable if an earlier group already created it. After the
                        // clear in RequiresSync, the first qualifying group creates it.
                        var variable = variables.FirstOrDefault(x => x.Sequence == 5632);

                        if (variable == null)
                        {
                            // The allocated value is used only when positive. It then becomes
                            // MinValue, and FindRuleLimit may supply MaxValue.
                            int allocated = IndexAllocator.IndexOfUsage(configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source3);
                            variable = new ProcessVariable(Region.Second);
                            variable.Sequence = 5632u;
                            variable.Text = root.Name + Localization.Messages.afC();
                            variable.RequiredFlag = (bool?)true;
                            variable.IsEnabled = true;

                            if (allocated > 0)
                            {
                                variable.MinValue = (uint?)(uint)allocated;

                                // MaxValue stays unset when FindRuleLimit returns null.
                                uint? offset = configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);

                                if (offset != null)
                                {
                                    variable.MaxValue = offset;
                                }
                            }
                            variables.Add(variable);
                        }

                        // Total bits for the group, summed over its third-family children.
                        uint bitSize = 0;

                        foreach (var child in group.Children)
                        {
                            // Skips the "De" subgroup, which holds the family's own config rather
                            // than a sized child.
                            if (!child.Name.Equals(Localization.Messages.De()))
                            {
                                // Entries[1] of each third-family config is a size code.
                                uint sizeCode = Convert.ToUInt32(child.PdoConfigs[0].Entries[1].ValueObject);

                                // Codes 0 to 3 map to 8, 16, 32 and 64 bits. Any other code adds
                                // nothing. Children with codes 0 and 2 give 40 bits.
                                switch (sizeCode)
                                {
                                    case 0:
                                        bitSize += 8;
                                        break;
                                    case 1:
                                        bitSize += 16;
                                        break;
                                    case 2:
                                        bitSize += 32;
                                        break;
                                    case 3:
                                        bitSize += 64;
                                        break;
                                }
                            }
                        }

                        var element = new VariableElement();
                        element.BitLength = bitSize;
                        element.Name = Localization.Messages.afB() + number;
                        // DataType embeds the byte count minus one. A 40-bit group gives 40 / 8 −
                        // 1 = 4 between the two message parts.
                        element.DataType = string.Concat(Localization.Messages.OB(), bitSize / 8u - 1u, Localization.Messages.aez());
                        // Every element in this variable shares index 28672 and is told apart by
                        // SubIndex.
                        element.Index = 28672u;
                        element.SubIndex = (uint?)number;
                        variable.Items.Add(element);
                    }

                    number++;
                }
            }

            // Second pass over inputGroup's children. It fills Markers at sequence 6656 with
            // elements at index 24576, and its DataType rule differs from the first pass.
            if (root.Children[2].Children != null)
            {
                uint number = 1;

                foreach (var group in root.Children[2].Children)
                {
                    if (group.Children.Count > 1)
                    {
                        var variables = configuration.Slave.GetSlaveContext().EsiInfo.Markers;
                        var variable = variables.FirstOrDefault(x => x.Sequence == 6656);

                        if (variable == null)
                        {
                            int allocated = IndexAllocator.IndexOfUsage(configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);
                            // Region.First here versus Region.Second for the first pass. allocated
                            // is looked up with SourceKind.Source4 instead of Source3.
                            variable = new ProcessVariable(Region.First);
                            variable.Sequence = 6656u;
                            variable.Text = root.Name + Localization.Messages.aeY();
                            variable.RequiredFlag = (bool?)true;
                            variable.IsEnabled = true;

                            if (allocated > 0)
                            {
                                variable.MinValue = (uint?)(uint)allocated;

                                uint? offset = configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);

                                if (offset != null)
                                {
                                    variable.MaxValue = offset;
                                }
                            }

                            variables.Add(variable);
                        }

                        uint bitSize = 0;

                        foreach (var child in group.Children)
                        {
                            if (!child.Name.Equals(Localization.Messages.De()))
                            {
                                uint sizeCode = Convert.ToUInt32(child.PdoConfigs[0].Entries[1].ValueObject);

                                switch (sizeCode)
                                {
                                    case 0:
                                        bitSize += 8;
                                        break;
                                    case 1:
                                        bitSize += 16;
                                        break;
                                    case 2:
                                        bitSize += 32;
                                        break;
                                    case 3:
                                        bitSize += 64;
                                        break;
                                }
                            }
                        }

                        var element = new VariableElement();
                        element.BitLength = bitSize;
                        element.Name = Localization.Messages.afc() + number;
                        element.DataType = string.Concat(Localization.Messages.OB(), bitSize / 8u - 1u, Localization.Messages.aez());
                        element.Index = 24576u;
                        element.SubIndex = (uint?)number;

                        // Overrides the DataType set above. Groups of 8 bits or fewer get a fixed
                        // message type; larger ones keep the byte-count form. A 16-bit group gets
                        // 16 / 8 − 1 = 1.
                        if (bitSize > 8)
                        {
                            element.DataType = string.Concat(Localization.Messages.OB(), bitSize / 8u - 1u, Localization.Messages.aez());
                        }
                        else
                        {
                            element.DataType = Localization.Messages.afm();
                        }

                        variable.Items.Add(element);
                    }

                    number++;
                }
            }
        }

        /// <summary>
        /// Replaces the two init commands identified by LengthLimit 32774 and 32776 with offset 0.
        /// Their payloads are built from outputGroup's and inputGroup's children.
        /// </summary>
        private void BuildInitCommands()
        {
            var root = configuration.ProcessDataLayout.Inputs[0];

            // Removes at most the first matching command. Any further duplicates with the same key
            // stay in the list.
            foreach (var command in configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
            {
                if (command.GetLengthLimit() == 32774 && command.GetOffset() == 0)
                {
                    configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(command);

                    // Stops enumerating right after Remove, so the loop does not keep going over
                    // the changed collection.
                    break;
                }
            }

            foreach (var command in configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
            {
                if (command.GetLengthLimit() == 32776 && command.GetOffset() == 0)
                {
                    configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(command);

                    break;
                }
            }

            // Locked, enabled and sorted at position 1, with the same 32774/0 key the removal loop
            // above looks for, so the next run replaces it.
            var outputCommand = new CoeCommand();
            outputCommand.SetIsLocked(true);
            outputCommand.SetIsEnabled(true);
            outputCommand.SetSortOrder(1u);
            outputCommand.SetLabel(Localization.Messages.afN());
            outputCommand.SetLengthLimit(32774u);
            outputCommand.SetOffset(0u);
            outputCommand.SetPages(new List<BlockKind> { BlockKind.Block2 });
            // Payload from outputGroup's children, so record order follows the group order built
            // by Activate.
            outputCommand.SetPayload(BuildMappingData(root.Children[1].Children));

            // The command is added only when GetData returns a non-empty array. A null payload
            // from BuildMappingData leaves it out.
            if (outputCommand.GetData() != null && outputCommand.GetData().Length != 0)
            {
                configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(outputCommand);
            }

            var inputCommand = new CoeCommand();
            inputCommand.SetIsLocked(true);
            inputCommand.SetIsEnabled(true);
            inputCommand.SetSortOrder(1u);
            inputCommand.SetLabel(Localization.Messages.afn());
            inputCommand.SetLengthLimit(32776u);
            inputCommand.SetOffset(0u);
            inputCommand.SetPages(new List<BlockKind> { BlockKind.Block2 });
            // Payload from inputGroup's children, with the 32776/0 key used by the second removal
            // loop.
            inputCommand.SetPayload(BuildMappingData(root.Children[2].Children));

            if (inputCommand.GetData() != null && inputCommand.GetData().Length != 0)
            {
                configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(inputCommand);
            }
        }

        /// <summary>
        /// Writes a table with a ushort count of all groups, followed by one 12-byte record per
        /// group. Two groups give 2 + 24 = 26 bytes. BinaryWriter writes every field little-endian.
        /// </summary>
        private byte[] BuildMappingData(List<ProcessDataGroup> groups)
        {
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                // The count includes groups that get an all-zero record, so the record count
                // always equals the header.
                writer.Write((ushort)groups.Count);

                foreach (var group in groups)
                {
                    // Groups with a third-family child get a real record. Others get twelve zero
                    // bytes to keep positions aligned.
                    if (group.Children.Count > 1)
                    {
                        // First five bytes are a uint from Entries[0] and a byte from Entries[1]
                        // of the group's "De" config. These casts unbox and need exactly a boxed
                        // uint and a boxed byte.
                        writer.Write((uint)group.Children[0].PdoConfigs[0].Entries[0].ValueObject);
                        writer.Write((byte)group.Children[0].PdoConfigs[0].Entries[1].ValueObject);

                        // Same size-code sum as BuildProcessVariables: codes 0 to 3 give 8 to 64
                        // bits, and the "De" child is skipped.
                        int bitSize = 0;

                        foreach (var child in group.Children)
                        {
                            if (!child.Name.Equals(Localization.Messages.De()))
                            {
                                uint sizeCode = Convert.ToUInt32(child.PdoConfigs[0].Entries[1].ValueObject);

                                switch (sizeCode)
                                {
                                    case 0:
                                        bitSize += 8;
                                        break;
                                    case 1:
                                        bitSize += 16;
                                        break;
                                    case 2:
                                        bitSize += 32;
                                        break;
                                    case 3:
                                        bitSize += 64;
                                        break;
                                }
                            }
                        }

                        // Rounds up to whole bytes. For example, 40 bits gives 5.
                        int byteSize = bitSize / 8;

                        if (bitSize % 8 != 0)
                        {
                            byteSize++;
                        }

                        // Convert.ToByte throws OverflowException when the total exceeds 255
                        // bytes.
                        writer.Write(Convert.ToByte(byteSize));
                        // The record layout is uint, byte, byte, ushort 0, ushort from Entries[2],
                        // ushort 0, for 4 + 1 + 1 + 2 + 2 + 2 = 12 bytes.
                        writer.Write((ushort)0);
                        // The (ushort) cast needs Entries[2].ValueObject boxed as a ushort.
                        writer.Write((ushort)group.Children[0].PdoConfigs[0].Entries[2].ValueObject);
                        writer.Write((ushort)0);
                    }
                    else
                    {
                        // Three zero uints fill the same 12 bytes as a real record.
                        writer.Write(0u);
                        writer.Write(0u);
                        writer.Write(0u);
                    }
                }

                if (writer.BaseStream.Length == 0)
                {
                    return null;
                }

                // Returns the whole stream contents, including the count header.
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }
    }
}
