/*
 * Builds a station-and-module process-data layout for one slave, then turns that layout into
 * process variables and CoE init commands. IsSupported clones the base description and appends
 * numbered PDO definitions in six index ranges, sized by counts read from the settings PDO at
 * 0x1000. Activate sorts those definitions into a tree of ProcessDataGroup objects whose children
 * are addressed by fixed positions, and stores the tree in ProcessDataLayout. RequiresSync
 * rebuilds markers, shapes and init commands from that tree. It therefore depends on Activate
 * having run, and Activate reads the ActiveDescription that IsSupported set.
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
    using ConfigFlag = global::App.Engine.SlaveConfiguration2.ConfigFlag;
    using DeviceDescription = global::App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.DeviceDescription;
    using PdoConfig = global::App.Engine.SlaveConfiguration2.PdoConfig;
    using PdoDefinition = global::App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition;
    using PdoEntryConfig = global::App.Engine.SlaveConfiguration2.PdoEntryConfig;
    using ProcessDataEntry = global::App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry;
    using ProcessDataGroup = global::App.Engine.SlaveConfiguration2.ProcessDataGroup;

    /// <summary>
    /// The handler keeps no state of its own beyond the configuration it edits. Its methods read
    /// and write ActiveDescription, PdoConfigs, ProcessDataLayout and the slave context reached
    /// through that object. Results are left on the configuration rather than returned, apart from
    /// the bool flags.
    /// </summary>
    internal class ModuleWriter : SlaveConfiguration2.SlaveModeHandler
    {
        /// <summary>
        /// Shared object that owns the base and active descriptions, the settings PDO configs and
        /// the resulting layout. Every step of this handler mutates it in place.
        /// </summary>
        private readonly SlaveConfiguration2 configuration;

        public ModuleWriter(SlaveConfiguration2 configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns true only when the value from GetEntryValueByIndex(1, 0) is non-null and equals
        /// the string from Localization.Messages.T(). The null test comes first, so a missing value
        /// yields false rather than an exception from Equals.
        /// </summary>
        public override bool IsReady()
        {
            string value = this.configuration.GetEntryValueByIndex(1, 0);
            return (value != null) && value.Equals(Localization.Messages.T());
        }

        /// <summary>
        /// Replaces ActiveDescription with a clone of BaseDescription and adds the Packed and
        /// Unchecked validation flags. It then appends the generated definitions, one range at a
        /// time, in ascending index order. It returns false only when the clone is null and true
        /// otherwise, so the result does not depend on the counts read below.
        /// </summary>
        public override bool IsSupported()
        {
            // A null result from Clone passes through the cast unchanged, so the next line catches
            // it. A non-null object of another type would make the cast throw instead.
            this.configuration.ActiveDescription = (DeviceDescription)this.configuration.BaseDescription.Clone();
            if (this.configuration.ActiveDescription == null) return false;

            this.configuration.ValidationFlags.Add(ConfigFlag.Packed);
            this.configuration.ValidationFlags.Add(ConfigFlag.Unchecked);

            // The six counts default to zero. A missing settings PDO or a missing entry therefore
            // produces no generated definitions for that range.
            uint inputContactCount = 0;
            uint outputContactCount = 0;
            uint inputDeviceCount = 0;
            uint inputRegisterCount = 0;
            uint outputDeviceCount = 0;
            uint outputRegisterCount = 0;

            // The counts live in the settings PDO config with index 0x1000 (4096). Each count is
            // found by entry name, not by position, and converted with Convert.ToUInt32, which
            // throws if the stored ValueObject cannot be converted.
            PdoConfig settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == 4096);
            if (settings != null)
            {
                // This count sets how many definitions are generated from 0x1001 upward.
                PdoEntryConfig entry = settings.Entries.FirstOrDefault(c => c.Name.Equals(Localization.Messages.aGM()));
                if (entry != null) inputContactCount = Convert.ToUInt32(entry.ValueObject);

                // This count sets how many definitions are generated from 0x2001 upward.
                entry = settings.Entries.FirstOrDefault(c => c.Name.Equals(Localization.Messages.aGN()));
                if (entry != null) outputContactCount = Convert.ToUInt32(entry.ValueObject);

                // This count sets how many definitions are generated from 0x2501 upward.
                entry = settings.Entries.FirstOrDefault(c => c.Name.Equals(Localization.Messages.aGn()));
                if (entry != null) inputDeviceCount = Convert.ToUInt32(entry.ValueObject);

                // This count sets how many definitions are generated from 0x3001 upward.
                entry = settings.Entries.FirstOrDefault(c => c.Name.Equals(Localization.Messages.aGo()));
                if (entry != null) inputRegisterCount = Convert.ToUInt32(entry.ValueObject);

                // This count sets how many definitions are generated from 0x4001 upward.
                entry = settings.Entries.FirstOrDefault(c => c.Name.Equals(Localization.Messages.aGO()));
                if (entry != null) outputDeviceCount = Convert.ToUInt32(entry.ValueObject);

                // This count sets how many definitions are generated from 0x6001 upward.
                entry = settings.Entries.FirstOrDefault(c => c.Name.Equals(Localization.Messages.aGm()));
                if (entry != null) outputRegisterCount = Convert.ToUInt32(entry.ValueObject);
            }

            // Each range is generated only when its first index is absent from the clone. A
            // description that already defines 0x1001 keeps its own definitions and gets none
            // added for that range. Numbering starts at one: a count of 3 adds 0x1001, 0x1002 and
            // 0x1003.
            if (this.configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 4097))
            {
                for (var i = 1; i <= inputContactCount; i++)
                {
                    // One station definition in 0x1001–0x1FFF, which Activate turns into a
                    // top-level group. Entry order matters because later code reads the built
                    // configs by position. BuildAddressBlock writes entries 0, 1, 2, 4 and 5, and
                    // several checks read entry 6, which is the aep entry created here.
                    var pdo = new PdoDefinition();
                    pdo.Index = 4096 + (uint)i;
                    pdo.Name = Localization.Messages.aFi();
                    pdo.IsMandatory = true;

                    List<ProcessDataEntry> entries = pdo.Entries;
                    var item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFJ();
                    item.DataType = Localization.Messages.Qc();
                    // Only this first entry gets an explicit BitSize, 16. BuildAddressBlock later
                    // writes it as a 16-bit value, and the other entries keep the ProcessDataEntry
                    // default.
                    item.BitSize = 16;
                    item.DisplayName = Localization.Messages.KA();
                    // The loop number is stored as this entry's Description, so station 2 gets
                    // "2". Activate puts Description into ValueObject first and then replaces it
                    // with ConvertEntryValue's result.
                    item.Description = i.ToString();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFj();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.Y();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFK();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.ah();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFk();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.T();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFL();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.aI();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFl();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.aI();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aep();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cb();
                    item.DataType = Localization.Messages.eR();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.N();
                    entries.Add(item);

                    // Definitions are appended in ascending index. Activate relies on this
                    // ordering, because slots, registers and devices look up parents among groups
                    // that were built earlier in the same pass.
                    this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            if (this.configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 8193))
            {
                for (var i = 1; i <= outputContactCount; i++)
                {
                    // Slot definition in 0x2001–0x2500, which Activate places under a station's
                    // child 1. Entry 0 starts disabled. Entry 1 is the value Activate may
                    // overwrite with a computed number. Entries 1 to 4 are read by position in
                    // AddDataProviders and BuildBufferTable.
                    var pdo = new PdoDefinition();
                    pdo.Index = 8192 + (uint)i;
                    pdo.Name = Localization.Messages.aFM();
                    pdo.IsMandatory = true;

                    List<ProcessDataEntry> entries = pdo.Entries;
                    var item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aer();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    // This is the only entry of the slot that starts disabled. Activate copies
                    // IsEnabled into the config entry for this range.
                    item.IsEnabled = false;
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFm();
                    item.DataType = Localization.Messages.QD();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.aFN();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFn();
                    item.DataType = Localization.Messages.eS();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.aJ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFO();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFo();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aep();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cb();
                    item.DataType = Localization.Messages.eR();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.N();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFP();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            if (this.configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 9473))
            {
                for (var i = 1; i <= inputDeviceCount; i++)
                {
                    // This definition has the same entry layout and PDO name as the 0x2001 slots
                    // and differs only in entry 1's Description. Both slot kinds therefore share
                    // the positional reads in Activate, AddDataProviders and BuildBufferTable.
                    // Activate puts these under a station's child 2.
                    var pdo = new PdoDefinition();
                    pdo.Index = 9472 + (uint)i;
                    pdo.Name = Localization.Messages.aFM();
                    pdo.IsMandatory = true;

                    List<ProcessDataEntry> entries = pdo.Entries;
                    var item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aer();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.IsEnabled = false;
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFm();
                    item.DataType = Localization.Messages.QD();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.aFp();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFn();
                    item.DataType = Localization.Messages.eS();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.aJ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFO();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFo();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aep();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cb();
                    item.DataType = Localization.Messages.eR();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.N();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFP();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            if (this.configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 12289))
            {
                for (var i = 1; i <= inputRegisterCount; i++)
                {
                    // Register definition in 0x3001–0x3FFF. Activate attaches it beneath a slot.
                    // Entry 1 (Cr) holds the length code that AddModuleArrays and BuildBufferTable
                    // map to 8, 16, 32 or 64 bits, and entry 2 (aep) is the enable flag Activate
                    // tests.
                    var pdo = new PdoDefinition();
                    pdo.Index = 12288 + (uint)i;
                    pdo.Name = Localization.Messages.aFQ();
                    pdo.IsMandatory = true;

                    List<ProcessDataEntry> entries = pdo.Entries;
                    var item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFq();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.IsEnabled = false;
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cr();
                    item.DataType = Localization.Messages.QC();
                    item.Unit = Localization.Messages.aL();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aep();
                    item.DataType = Localization.Messages.eQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.Unit = Localization.Messages.aeQ();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cb();
                    item.DataType = Localization.Messages.eR();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.N();
                    entries.Add(item);

                    this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            if (this.configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 16385))
            {
                // Output-device definition in 0x4001–0x5FFF. Its first six entries (aer, Cp, CW,
                // Ms, CC, aep) follow the same order as the six entries AddDataProviders builds,
                // so BuildDataProviderTable reads both kinds at positions 1 to 4.
                for (var i = 1U; i <= outputDeviceCount; i++)
                {
                    var pdo = new PdoDefinition();
                    pdo.Index = 16384 + (uint)i;
                    pdo.Name = Localization.Messages.aFR();
                    pdo.IsMandatory = true;

                    List<ProcessDataEntry> entries = pdo.Entries;
                    var item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aer();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.IsEnabled = false;
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cp();
                    item.DataType = Localization.Messages.Qc();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.CW();
                    item.DataType = Localization.Messages.eS();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Ms();
                    item.DataType = Localization.Messages.QC();
                    item.Unit = Localization.Messages.aM();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.CC();
                    item.DataType = Localization.Messages.QD();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aep();
                    item.DataType = Localization.Messages.eQ();
                    item.Unit = Localization.Messages.aeQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.Cb();
                    item.DataType = Localization.Messages.eR();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.N();
                    entries.Add(item);

                    this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }

            if (this.configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 24577))
            {
                // Definition in 0x6001–0x6FFF, which Activate collects under the net group's
                // second child. Entries 1 and 2 are declared with BitSize 32, and BuildModuleTable
                // writes them as 32-bit values.
                for (var i = 1U; i <= outputRegisterCount; i++)
                {
                    var pdo = new PdoDefinition();
                    pdo.Index = 24576 + (uint)i;
                    pdo.Name = Localization.Messages.aFr();
                    pdo.IsMandatory = true;

                    List<ProcessDataEntry> entries = pdo.Entries;
                    var item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFS();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    item.IsEnabled = false;
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFs();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aFT();
                    item.DataType = Localization.Messages.QD();
                    item.BitSize = 32;
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    entries = pdo.Entries;
                    item = new ProcessDataEntry();
                    item.Pdo = pdo;
                    item.Name = Localization.Messages.aep();
                    item.DataType = Localization.Messages.eQ();
                    item.Unit = Localization.Messages.aeQ();
                    item.DisplayName = Localization.Messages.KA();
                    item.Description = Localization.Messages.S();
                    entries.Add(item);

                    this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
                }
            }
            // This is reached even when every count is zero. ActiveDescription is then just the
            // clone, and the two validation flags have still been added to the configuration.
            return true;
        }

        /// <summary>
        /// Builds the group tree in three passes over ActiveDescription. The first pass handles
        /// index 1, the settings PDO 0x1000, stations, slots and registers. AddDataProviders then
        /// runs, and the second and third passes attach output devices and 0x6001 modules. Each
        /// station's children are fixed by position: 0 data, 1 slots from 0x2001, 2 slots from
        /// 0x2501, 3 providers and output devices. Modules whose parent is not found go to the
        /// unassigned list.
        /// </summary>
        public override void Activate()
        {
            var groups = new List<ProcessDataGroup>();
            var unassigned = new List<ProcessDataGroup>();

            foreach (var definition in this.configuration.ActiveDescription.PdoDefinitions)
            {
                // Index 1 becomes the first top-level group, with Index 127 and IsEnabled set.
                // Among top-level groups it is the only one Activate marks enabled, and the other
                // methods use IsEnabled to tell it apart from stations. Later code addresses it as
                // groups[0], so the index 1 definition must be listed before 0x1000 and before any
                // 0x6001 definition.
                if (definition.Index == 1)
                {
                    ProcessDataGroup netGroup = new ProcessDataGroup();
                    netGroup.Name = Localization.Messages.MW();
                    netGroup.Index = 127;
                    netGroup.IsEnabled = true;

                    groups.Add(netGroup);
                    {
                        ProcessDataGroup dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        netGroup.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;

                        foreach (var item in definition.Entries)
                        {
                            // Each definition entry becomes a PdoEntryConfig that keeps the source
                            // entry in CachedValue and the owning config in PdoConfig. ValueObject
                            // is first set to Description and then replaced by the converted
                            // result of GetEntryValue, with the raw string kept in Value. The same
                            // copy repeats in every branch below, but this branch does not copy
                            // IsEnabled.
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        dataGroup.PdoConfigs.Add(config);
                    }
                }

                // The settings config for 0x1000 decides whether a key group is added. The check
                // reads positions 16 and 19 through their Value strings, so the config must have
                // at least 20 entries. The key group becomes groups[0].Children[1], which is the
                // list the third pass fills with 0x6001 modules, and that pass repeats the same
                // two checks.
                if (definition.Index == 4096)
                {
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    if (settings != null && settings.Entries[16].Value.Equals(Localization.Messages.T()) &&
                        settings.Entries[19].Value.Equals(Localization.Messages.S()))
                    {
                        ProcessDataGroup keyGroup = new ProcessDataGroup();
                        keyGroup.Name = Localization.Messages.aFt();
                        groups[0].Children.Add(keyGroup);
                    }

                    {
                        // Children[0] is still the data group after the key group is appended, so
                        // the 0x1000 config lands beside the index 1 config as PdoConfigs[1]. The
                        // rest of the handler reads the switch settings through that position, for
                        // example Inputs[0].Children[0].PdoConfigs[1].Entries[16].
                        var target = groups[0].Children[0];
                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;

                        foreach (var item in definition.Entries)
                        {
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;
                            entry.IsEnabled = item.IsEnabled;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        target.PdoConfigs.Add(config);
                    }
                }

                // A station is skipped when its settings exist and entry 6 differs from S(). With
                // no settings it is kept. Its Index is the offset from 0x1000, so definition
                // 0x1003 gives Index 3, which slots and devices later use as a key to find it.
                if (definition.Index > 4096 && definition.Index < 8192)
                {
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    if (settings != null && !settings.Entries[6].Value.Equals(Localization.Messages.S()))
                    {
                        continue;
                    }

                    // The four children are added in a fixed order and are addressed only by
                    // position afterwards: 0 data, 1 slots from 0x2001, 2 slots from 0x2501, 3
                    // providers and output devices. Registers search for groups with at least
                    // three children, so this shape is required.
                    ProcessDataGroup module = new ProcessDataGroup();
                    module.Name = Localization.Messages.aFU() + (definition.Index - 4096);
                    module.Index = definition.Index - 4096;
                    groups.Add(module);

                    ProcessDataGroup dataGroup = new ProcessDataGroup();
                    dataGroup.Name = Localization.Messages.De();
                    module.Children.Add(dataGroup);

                    ProcessDataGroup baseGroup = new ProcessDataGroup();
                    baseGroup.Name = Localization.Messages.aFu();
                    module.Children.Add(baseGroup);

                    ProcessDataGroup arrayGroup = new ProcessDataGroup();
                    arrayGroup.Name = Localization.Messages.aFV();
                    module.Children.Add(arrayGroup);

                    ProcessDataGroup stationGroup = new ProcessDataGroup();
                    stationGroup.Name = Localization.Messages.aFv();
                    module.Children.Add(stationGroup);

                    PdoConfig config = new PdoConfig();
                    config.Name = definition.Name;
                    config.Index = definition.Index;

                    foreach (var item in definition.Entries)
                    {
                        PdoEntryConfig entry = new PdoEntryConfig();
                        entry.BitSize = item.BitSize;
                        entry.Name = item.Name;
                        entry.ValueObject = item.Description;
                        entry.CachedValue = item;
                        entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                        entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                        entry.DataType = item.DataType;
                        entry.PdoConfig = config;
                        entry.IsEnabled = item.IsEnabled;

                        string value = this.configuration.GetEntryValue(item);
                        entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                        entry.Value = value;

                        config.Entries.Add(entry);
                    }

                    // A non-empty string in settings entry 7 replaces the generated name, such as
                    // the aFU() prefix followed by 3. The ToString call requires that ValueObject
                    // is not null.
                    if (settings != null && settings.Entries[7].ValueObject.ToString() != string.Empty)
                    {
                        module.Name = settings.Entries[7].ValueObject.ToString();
                    }

                    dataGroup.PdoConfigs.Add(config);
                }

                // Slots are created only when settings exist and entry 5 matches S(). Unlike
                // stations, a slot with no settings config is dropped.
                if (definition.Index > 8192 && definition.Index < 9473)
                {
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    if (settings != null && settings.Entries[5].Value.Equals(Localization.Messages.S()))
                    {
                        var module = new ProcessDataGroup();
                        // Index is the offset from 0x2000, so 0x2003 gives 3. BitOffset here holds
                        // the parent station's Index read from settings entry 0, not an offset.
                        // The cast is an unboxing, so that value must be a boxed uint.
                        module.Index = definition.Index - 8192;
                        module.BitOffset = (uint)settings.Entries[0].ValueObject;
                        module.Name = Localization.Messages.aFW() + module.Index;

                        var dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        module.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;

                        foreach (var item in definition.Entries)
                        {
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;
                            entry.IsEnabled = item.IsEnabled;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        // Settings entry 6 supplies an optional display name in this range, and an
                        // empty string keeps the generated one.
                        if (settings.Entries[6].ValueObject.ToString() != string.Empty)
                        {
                            module.Name = settings.Entries[6].ValueObject.ToString();
                        }

                        dataGroup.PdoConfigs.Add(config);

                        // The parent is searched among the top-level groups already built,
                        // matching by Index. This includes the net group with Index 127, so
                        // stations listed later in the description cannot be found from here.
                        var parent = groups.FirstOrDefault(g => g.Index == module.BitOffset);
                        if (parent != null)
                        {
                            // When settings entry 7 matches S(), entry 1 is recomputed as 384,
                            // plus the station's entry 0, plus 256 for each slot already attached
                            // to child 1. For a station whose entry 0 is 2 and which already holds
                            // two slots, the result is 384 + 2 + 512 = 898. The ushort cast
                            // unboxes, so the station's entry 0 must hold a boxed ushort.
                            if (settings.Entries[7].Value.Equals(Localization.Messages.S()))
                            {
                                dataGroup.PdoConfigs[0].Entries[1].ValueObject = 384u +
                                    (ushort)parent.Children[0].PdoConfigs[0].Entries[0].ValueObject +
                                    (uint)(parent.Children[1].Children.Count * 256);
                                // Value is refreshed so that the string form and ValueObject agree
                                // for readers that use either one.
                                dataGroup.PdoConfigs[0].Entries[1].Value = dataGroup.PdoConfigs[0].Entries[1].ValueObject.ToString();
                            }

                            // The slot is appended after the computation, so the count used above
                            // excludes it. The first slot therefore adds 0 and the second adds
                            // 256.
                            parent.Children[1].Children.Add(module);
                        }
                        else
                        {
                            // A slot without a parent is kept rather than dropped, and it ends up
                            // in ProcessDataLayout.Outputs.
                            unassigned.Add(module);
                        }
                    }
                }

                if (definition.Index > 9472 && definition.Index < 12288)
                {
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    if (settings != null && settings.Entries[5].Value.Equals(Localization.Messages.S()))
                    {
                        var module = new ProcessDataGroup();
                        // Index keeps the offset from 0x2000 rather than from 0x2500, so 0x2501
                        // gives 1281 while the name subtracts 1280 to show 1. These indices stay
                        // apart from the 0x2001 slots' indices, which lets registers identify one
                        // slot by Index across both lists.
                        module.Index = definition.Index - 8192;
                        module.BitOffset = (uint)settings.Entries[0].ValueObject;
                        module.Name = Localization.Messages.aFw() + (module.Index - 1280);

                        var dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        module.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;

                        foreach (var item in definition.Entries)
                        {
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;
                            entry.IsEnabled = item.IsEnabled;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        if (settings.Entries[6].ValueObject.ToString() != string.Empty)
                        {
                            module.Name = settings.Entries[6].ValueObject.ToString();
                        }

                        dataGroup.PdoConfigs.Add(config);

                        var parent = groups.FirstOrDefault(g => g.Index == module.BitOffset);
                        if (parent != null)
                        {
                            if (settings.Entries[7].Value.Equals(Localization.Messages.S()))
                            {
                                // This uses the same numbering as the 0x2001 slots, but with base
                                // 512 and counting the slots already in child 2. A station entry 0
                                // of 2 with one existing slot gives 512 + 2 + 256 = 770.
                                dataGroup.PdoConfigs[0].Entries[1].ValueObject = 512u +
                                    (ushort)parent.Children[0].PdoConfigs[0].Entries[0].ValueObject +
                                    (uint)(parent.Children[2].Children.Count * 256);
                                dataGroup.PdoConfigs[0].Entries[1].Value = dataGroup.PdoConfigs[0].Entries[1].ValueObject.ToString();
                            }

                            parent.Children[2].Children.Add(module);
                        }
                        else
                        {
                            unassigned.Add(module);
                        }
                    }
                }

                // Registers require settings with entry 2 matching S(). Settings entry 0 names the
                // owning slot by its Index, and entry 3 can override the name.
                if (definition.Index > 12288 && definition.Index < 16384)
                {
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    if (settings != null && settings.Entries[2].Value.Equals(Localization.Messages.S()))
                    {
                        var module = new ProcessDataGroup();
                        // Index is the offset from 0x3000, and BitOffset again holds a lookup key,
                        // here the Index of the slot to attach to.
                        module.Index = definition.Index - 12288;
                        module.BitOffset = (uint)settings.Entries[0].ValueObject;
                        module.Name = Localization.Messages.aFX() + module.Index;

                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;

                        foreach (var item in definition.Entries)
                        {
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;
                            entry.IsEnabled = item.IsEnabled;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        if (settings.Entries[3].ValueObject.ToString() != string.Empty)
                        {
                            module.Name = settings.Entries[3].ValueObject.ToString();
                        }

                        // The config goes straight into module.PdoConfigs with no data child.
                        // Readers therefore reach a register's entries through item.PdoConfigs[0]
                        // on each non-data child of a slot.
                        module.PdoConfigs.Add(config);

                        bool found = false;
                        // Searches every top-level group with at least three children, matching
                        // slots by Index in child 1 and then child 2; the net group is passed over
                        // because it has fewer children. A register adds a child to its slot, so a
                        // slot with Children.Count above 1 is one that has registers, which is the
                        // test used later.
                        foreach (var shelf in groups)
                        {
                            if (shelf.Children.Count >= 3 && shelf.Children[1].Children != null)
                            {
                                foreach (var slot in shelf.Children[1].Children)
                                {
                                    if (slot.Index == module.BitOffset)
                                    {
                                        slot.Children.Add(module);
                                        found = true;
                                        break;
                                    }
                                }
                                foreach (var slot in shelf.Children[2].Children)
                                {
                                    if (slot.Index == module.BitOffset)
                                    {
                                        slot.Children.Add(module);
                                        found = true;
                                        break;
                                    }
                                }
                                // The found flag stops the search at the first group that matched,
                                // so a register is attached to at most one slot per pass.
                                if (found)
                                {
                                    break;
                                }
                            }
                        }

                        // A register listed before its slot, or pointing at no existing slot, goes
                        // to the unassigned list.
                        if (!found)
                        {
                            unassigned.Add(module);
                        }
                    }
                }
            }

            // Providers are generated between the passes. They therefore occupy the front of each
            // station's child 3, and the output devices attached in the next pass follow them.
            this.AddDataProviders(groups);

            foreach (var definition in this.configuration.ActiveDescription.PdoDefinitions)
            {
                // Output devices need settings with entry 5 matching S(). Index is the offset from
                // 0x4000, settings entry 0 names the station, and entry 6 can override the name.
                if (definition.Index > 16384 && definition.Index < 24576)
                {
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    if (settings != null && settings.Entries[5].Value.Equals(Localization.Messages.S()))
                    {
                        var module = new ProcessDataGroup();
                        module.Index = definition.Index - 16384;
                        module.BitOffset = (uint)settings.Entries[0].ValueObject;
                        module.Name = Localization.Messages.aFx() + module.Index;

                        var dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        module.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;
                        foreach (var item in definition.Entries)
                        {
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;
                            entry.IsEnabled = item.IsEnabled;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        if (settings.Entries[6].ValueObject.ToString() != string.Empty)
                        {
                            module.Name = settings.Entries[6].ValueObject.ToString();
                        }

                        dataGroup.PdoConfigs.Add(config);
                        {
                            // The device goes to the station's child 3, after that station's
                            // providers. The lookup can match the net group's Index 127, whose
                            // children do not include position 3.
                            var parent = groups.FirstOrDefault(g => g.Index == module.BitOffset);
                            if (parent != null)
                            {
                                parent.Children[3].Children.Add(module);
                            }
                            else
                            {
                                unassigned.Add(module);
                            }
                        }
                    }
                }
            }

            // The third pass takes 0x6001 modules only when settings 0x1000 entries 16 and 19
            // match T() and S(), which is the same test that created the key group. The test does
            // not depend on the current definition, so a failed check breaks out of the whole
            // pass.
            foreach (var definition in this.configuration.ActiveDescription.PdoDefinitions)
            {
                if (definition.Index > 24576 && definition.Index < 28672)
                {
                    var switchSettings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == 4096);
                    if (switchSettings != null && !switchSettings.Entries[16].Value.Equals(Localization.Messages.T()))
                    {
                        break;
                    }
                    if (!switchSettings.Entries[19].Value.Equals(Localization.Messages.S()))
                    {
                        break;
                    }
                    var settings = this.configuration.PdoConfigs.FirstOrDefault(c => c.Index == definition.Index);
                    // Entry 3 is the enable flag in this range. BitOffset is read from settings
                    // entry 0, but the module is not placed by it.
                    if (settings != null && settings.Entries[3].Value.Equals(Localization.Messages.S()))
                    {
                        var module = new ProcessDataGroup();
                        module.Index = definition.Index - 24576;
                        module.BitOffset = (uint)settings.Entries[0].ValueObject;
                        module.Name = Localization.Messages.aFY() + module.Index;

                        var dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        module.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = definition.Name;
                        config.Index = definition.Index;
                        foreach (var item in definition.Entries)
                        {
                            PdoEntryConfig entry = new PdoEntryConfig();
                            entry.BitSize = item.BitSize;
                            entry.Name = item.Name;
                            entry.ValueObject = item.Description;
                            entry.CachedValue = item;
                            entry.Options = SlaveConfiguration2.ParseKeyValueList(item.Unit);
                            entry.IsSpecialType = item.DisplayName.Equals(Localization.Messages.Ka());
                            entry.DataType = item.DataType;
                            entry.PdoConfig = config;
                            entry.IsEnabled = item.IsEnabled;

                            string value = this.configuration.GetEntryValue(item);
                            entry.ValueObject = SlaveConfiguration2.ConvertEntryValue(item, value);
                            entry.Value = value;

                            config.Entries.Add(entry);
                        }

                        dataGroup.PdoConfigs.Add(config);

                        // Every 0x6001 module goes into the key group regardless of BitOffset.
                        // BuildModuleTable later writes that list for the net group.
                        groups[0].Children[1].Children.Add(module);
                    }
                }
            }

            // Inputs holds the whole tree with the net group first, and Outputs holds only modules
            // whose parent lookup failed. RequiresSync and its helpers read Inputs by position.
            this.configuration.ProcessDataLayout.Inputs = groups;
            this.configuration.ProcessDataLayout.Outputs = unassigned;
        }

        /// <summary>
        /// Rebuilds the slave's process variables and init commands from the layout. Markers and
        /// Shapes are cleared first, so the Sequence lookups in AddModuleArrays and AddNetVariables
        /// only find variables created during this call. The variable builders run before
        /// AddProcessVariables and ApplyDescription, the three command builders run after them, and
        /// ApplySingleStationSettings runs last. Always returns true.
        /// </summary>
        public override bool RequiresSync()
        {
            this.configuration.Slave.GetSlaveContext().EsiInfo.Markers.Clear();
            this.configuration.Slave.GetSlaveContext().EsiInfo.Shapes.Clear();

            this.AddModuleArrays();
            this.AddNetVariables();

            this.configuration.AddProcessVariables(this.configuration.ActiveDescription);
            this.configuration.ClearObjects();

            this.configuration.ApplyDescription(this.configuration.ActiveDescription);

            // The three command builders count stations in the same way, so one station's commands
            // share the same 0x10 block of values passed to SetLengthLimit.
            this.AddStationCommands();
            this.AddBufferCommands();
            this.AddDataProviderCommands();

            this.ApplySingleStationSettings();

            return true;
        }

        /// <summary>
        /// Calls RemoveObject with (7218, 2) and (7219, 3) when the layout has a single top-level
        /// group, meaning no stations, and settings entry 16 matches T(). It is called after
        /// ApplyDescription in RequiresSync.
        /// </summary>
        private void ApplySingleStationSettings()
        {
            // The && short-circuits, so PdoConfigs[1] is read only when the net group is the sole
            // group. That read needs the 0x1000 config to have been placed at position 1 by
            // Activate.
            if (this.configuration.ProcessDataLayout.Inputs.Count == 1
                && this.configuration.ProcessDataLayout.Inputs[0].Children[0].PdoConfigs[1].Entries[16].Value.Equals(Localization.Messages.T()))
            {
                this.configuration.RemoveObject(7218, 2);
                this.configuration.RemoveObject(7219, 3);
            }
        }

        /// <summary>
        /// For each station, creates two providers per slot in child 1 and two per slot in child 2,
        /// appending them to child 3. number runs across all stations and sets both the provider
        /// Index and the config index 0x5000 + number. The channel counters restart per station and
        /// advance once per slot. A station with two child 1 slots and one child 2 slot gets
        /// configs 0x5000–0x5005 with entry 1 values 0x1800, 0x1800, 0x1801, 0x1801, 0x1400 and
        /// 0x1400.
        /// </summary>
        private void AddDataProviders(IEnumerable<ProcessDataGroup> groups)
        {
            uint number = 0;

            foreach (var group in groups)
            {
                uint inputChannel = 0;
                uint outputChannel = 0;

                // The net group is recognised by its name rather than by IsEnabled. It has no
                // children at positions 1 to 3, so it must not reach the loop below.
                if (group.Name == Localization.Messages.MW())
                {
                    continue;
                }

                foreach (var module in group.Children[1].Children)
                {
                    {
                        // First provider of a slot. Positions 1 to 4 hold 0x1800 + inputChannel,
                        // 1, 4 and the slot's entry 1, which are the fields BuildDataProviderTable
                        // writes. The 4 at position 3 makes that table write position 4 as a
                        // 32-bit value.
                        ProcessDataGroup provider = new ProcessDataGroup();
                        provider.Index = number;
                        // BitOffset records the owning station's Index, and position 0 repeats it
                        // as ValueObject without a Value string. BuildDataProviderTable does not
                        // read position 0.
                        provider.BitOffset = group.Index;
                        provider.Name = Localization.Messages.aFy();
                        provider.IsEnabled = true;

                        ProcessDataGroup dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        provider.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = Localization.Messages.aFZ();
                        config.Index = 20480 + number;

                        PdoEntryConfig entry1 = new PdoEntryConfig { Name = Localization.Messages.aer() };
                        entry1.ValueObject = group.Index;
                        entry1.IsSpecialType = true;
                        entry1.DataType = Localization.Messages.QD();
                        entry1.PdoConfig = config;

                        PdoEntryConfig entry2 = new PdoEntryConfig { Name = Localization.Messages.Cp() };
                        entry2.ValueObject = (ushort)(0x1800 + inputChannel);
                        entry2.IsSpecialType = true;
                        entry2.DataType = Localization.Messages.Qc();
                        entry2.PdoConfig = config;
                        entry2.Value = entry2.ValueObject.ToString();

                        PdoEntryConfig entry3 = new PdoEntryConfig { Name = Localization.Messages.CW() };
                        entry3.ValueObject = (ushort)1;
                        entry3.IsSpecialType = true;
                        entry3.DataType = Localization.Messages.Qc();
                        entry3.PdoConfig = config;
                        entry3.Value = entry3.ValueObject.ToString();

                        PdoEntryConfig entry4 = new PdoEntryConfig { Name = Localization.Messages.Ms() };
                        entry4.ValueObject = (ushort)4;
                        entry4.IsSpecialType = true;
                        entry4.DataType = Localization.Messages.Qc();
                        entry4.PdoConfig = config;
                        entry4.Value = entry4.ValueObject.ToString();

                        PdoEntryConfig entry5 = new PdoEntryConfig { Name = Localization.Messages.CC() };
                        entry5.ValueObject = module.Children[0].PdoConfigs[0].Entries[1].ValueObject;
                        entry5.IsSpecialType = true;
                        entry5.DataType = Localization.Messages.QD();
                        entry5.PdoConfig = config;
                        entry5.Value = entry5.ValueObject.ToString();

                        PdoEntryConfig entry6 = new PdoEntryConfig { Name = Localization.Messages.aep() };
                        // This is a boxed int 0 rather than a ushort. BuildDataProviderTable does
                        // not write position 5.
                        entry6.ValueObject = 0;
                        entry6.IsSpecialType = true;
                        entry6.DataType = Localization.Messages.eQ();
                        entry6.PdoConfig = config;
                        entry6.Value = entry6.ValueObject.ToString();

                        config.Entries.Add(entry1);
                        config.Entries.Add(entry2);
                        config.Entries.Add(entry3);
                        config.Entries.Add(entry4);
                        config.Entries.Add(entry5);
                        config.Entries.Add(entry6);

                        dataGroup.PdoConfigs.Add(config);

                        group.Children[3].Children.Add(provider);
                    }

                    // number advances between the two providers, so each gets its own config
                    // index. inputChannel advances only after the second provider, so both share
                    // the same channel value.
                    number++;
                    {
                        ProcessDataGroup provider = new ProcessDataGroup();
                        provider.Index = number;
                        provider.BitOffset = group.Index;
                        provider.Name = Localization.Messages.aFy();
                        provider.IsEnabled = true;

                        ProcessDataGroup dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        provider.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = Localization.Messages.aFZ();
                        config.Index = 20480 + number;

                        PdoEntryConfig entry1 = new PdoEntryConfig { Name = Localization.Messages.aer() };
                        entry1.ValueObject = group.Index;
                        entry1.IsSpecialType = true;
                        entry1.DataType = Localization.Messages.QD();
                        entry1.PdoConfig = config;

                        PdoEntryConfig entry2 = new PdoEntryConfig { Name = Localization.Messages.Cp() };
                        entry2.ValueObject = (ushort)(0x1800 + inputChannel);
                        entry2.IsSpecialType = true;
                        entry2.DataType = Localization.Messages.Qc();
                        entry2.PdoConfig = config;
                        entry2.Value = entry2.ValueObject.ToString();

                        PdoEntryConfig entry3 = new PdoEntryConfig { Name = Localization.Messages.CW() };
                        entry3.ValueObject = (ushort)2;
                        entry3.IsSpecialType = true;
                        entry3.DataType = Localization.Messages.Qc();
                        entry3.PdoConfig = config;
                        entry3.Value = entry3.ValueObject.ToString();

                        PdoEntryConfig entry4 = new PdoEntryConfig { Name = Localization.Messages.Ms() };
                        entry4.ValueObject = (ushort)1;
                        entry4.IsSpecialType = true;
                        entry4.DataType = Localization.Messages.Qc();
                        entry4.PdoConfig = config;
                        entry4.Value = entry4.ValueObject.ToString();

                        PdoEntryConfig entry5 = new PdoEntryConfig { Name = Localization.Messages.CC() };
                        // The second provider points at the slot's entry 2 and sets width 1 at
                        // position 3, so BuildDataProviderTable writes that value as a single
                        // byte.
                        entry5.ValueObject = module.Children[0].PdoConfigs[0].Entries[2].ValueObject;
                        entry5.IsSpecialType = true;
                        entry5.DataType = Localization.Messages.QD();
                        entry5.PdoConfig = config;
                        entry5.Value = entry5.ValueObject.ToString();

                        PdoEntryConfig entry6 = new PdoEntryConfig { Name = Localization.Messages.aep() };
                        entry6.ValueObject = 0;
                        entry6.IsSpecialType = true;
                        entry6.DataType = Localization.Messages.eQ();
                        entry6.PdoConfig = config;
                        entry6.Value = entry6.ValueObject.ToString();

                        config.Entries.Add(entry1);
                        config.Entries.Add(entry2);
                        config.Entries.Add(entry3);
                        config.Entries.Add(entry4);
                        config.Entries.Add(entry5);
                        config.Entries.Add(entry6);

                        dataGroup.PdoConfigs.Add(config);

                        group.Children[3].Children.Add(provider);

                        number++;
                        inputChannel++;
                    }
                }

                // Slots from child 2 follow the same pattern, with channel base 0x1400 and the
                // separate outputChannel counter. number keeps running from the child 1 slots.
                foreach (var module in group.Children[2].Children)
                {
                    {
                        ProcessDataGroup provider = new ProcessDataGroup();
                        provider.Index = number;
                        provider.BitOffset = group.Index;
                        provider.Name = Localization.Messages.aFy();
                        provider.IsEnabled = true;

                        ProcessDataGroup dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        provider.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = Localization.Messages.aFZ();
                        config.Index = 20480 + number;

                        PdoEntryConfig entry1 = new PdoEntryConfig { Name = Localization.Messages.aer() };
                        entry1.ValueObject = group.Index;
                        entry1.IsSpecialType = true;
                        entry1.DataType = Localization.Messages.QD();
                        entry1.PdoConfig = config;

                        PdoEntryConfig entry2 = new PdoEntryConfig { Name = Localization.Messages.Cp() };
                        entry2.ValueObject = (ushort)(0x1400 + outputChannel);
                        entry2.IsSpecialType = true;
                        entry2.DataType = Localization.Messages.Qc();
                        entry2.PdoConfig = config;
                        entry2.Value = entry2.ValueObject.ToString();

                        PdoEntryConfig entry3 = new PdoEntryConfig { Name = Localization.Messages.CW() };
                        entry3.ValueObject = (ushort)1;
                        entry3.IsSpecialType = true;
                        entry3.DataType = Localization.Messages.Qc();
                        entry3.PdoConfig = config;
                        entry3.Value = entry3.ValueObject.ToString();

                        PdoEntryConfig entry4 = new PdoEntryConfig { Name = Localization.Messages.Ms() };
                        entry4.ValueObject = (ushort)4;
                        entry4.IsSpecialType = true;
                        entry4.DataType = Localization.Messages.Qc();
                        entry4.PdoConfig = config;
                        entry4.Value = entry4.ValueObject.ToString();

                        PdoEntryConfig entry5 = new PdoEntryConfig { Name = Localization.Messages.CC() };
                        entry5.ValueObject = module.Children[0].PdoConfigs[0].Entries[1].ValueObject;
                        entry5.IsSpecialType = true;
                        entry5.DataType = Localization.Messages.QD();
                        entry5.PdoConfig = config;
                        entry5.Value = entry5.ValueObject.ToString();

                        PdoEntryConfig entry6 = new PdoEntryConfig { Name = Localization.Messages.aep() };
                        entry6.ValueObject = 0;
                        entry6.IsSpecialType = true;
                        entry6.DataType = Localization.Messages.eQ();
                        entry6.PdoConfig = config;
                        entry6.Value = entry6.ValueObject.ToString();

                        config.Entries.Add(entry1);
                        config.Entries.Add(entry2);
                        config.Entries.Add(entry3);
                        config.Entries.Add(entry4);
                        config.Entries.Add(entry5);
                        config.Entries.Add(entry6);

                        dataGroup.PdoConfigs.Add(config);

                        group.Children[3].Children.Add(provider);
                    }

                    number++;
                    {
                        ProcessDataGroup provider = new ProcessDataGroup();
                        provider.Index = number;
                        provider.BitOffset = group.Index;
                        provider.Name = Localization.Messages.aFy();
                        provider.IsEnabled = true;

                        ProcessDataGroup dataGroup = new ProcessDataGroup();
                        dataGroup.Name = Localization.Messages.De();
                        provider.Children.Add(dataGroup);

                        PdoConfig config = new PdoConfig();
                        config.Name = Localization.Messages.aFZ();
                        config.Index = 20480 + number;

                        PdoEntryConfig entry1 = new PdoEntryConfig { Name = Localization.Messages.aer() };
                        entry1.ValueObject = group.Index;
                        entry1.IsSpecialType = true;
                        entry1.DataType = Localization.Messages.QD();
                        entry1.PdoConfig = config;

                        PdoEntryConfig entry2 = new PdoEntryConfig { Name = Localization.Messages.Cp() };
                        entry2.ValueObject = (ushort)(0x1400 + outputChannel);
                        entry2.IsSpecialType = true;
                        entry2.DataType = Localization.Messages.Qc();
                        entry2.PdoConfig = config;
                        entry2.Value = entry2.ValueObject.ToString();

                        PdoEntryConfig entry3 = new PdoEntryConfig { Name = Localization.Messages.CW() };
                        entry3.ValueObject = (ushort)2;
                        entry3.IsSpecialType = true;
                        entry3.DataType = Localization.Messages.Qc();
                        entry3.PdoConfig = config;
                        entry3.Value = entry3.ValueObject.ToString();

                        PdoEntryConfig entry4 = new PdoEntryConfig { Name = Localization.Messages.Ms() };
                        entry4.ValueObject = (ushort)1;
                        entry4.IsSpecialType = true;
                        entry4.DataType = Localization.Messages.Qc();
                        entry4.PdoConfig = config;
                        entry4.Value = entry4.ValueObject.ToString();

                        PdoEntryConfig entry5 = new PdoEntryConfig { Name = Localization.Messages.CC() };
                        entry5.ValueObject = module.Children[0].PdoConfigs[0].Entries[2].ValueObject;
                        entry5.IsSpecialType = true;
                        entry5.DataType = Localization.Messages.QD();
                        entry5.PdoConfig = config;
                        entry5.Value = entry5.ValueObject.ToString();

                        PdoEntryConfig entry6 = new PdoEntryConfig { Name = Localization.Messages.aep() };
                        entry6.ValueObject = 0;
                        entry6.IsSpecialType = true;
                        entry6.DataType = Localization.Messages.eQ();
                        entry6.PdoConfig = config;
                        entry6.Value = entry6.ValueObject.ToString();

                        config.Entries.Add(entry1);
                        config.Entries.Add(entry2);
                        config.Entries.Add(entry3);
                        config.Entries.Add(entry4);
                        config.Entries.Add(entry5);
                        config.Entries.Add(entry6);

                        dataGroup.PdoConfigs.Add(config);

                        group.Children[3].Children.Add(provider);

                        number++;
                        outputChannel++;
                    }
                }
            }
        }

        /// <summary>
        /// For each station whose entry 6 does not match T(), adds one bit to marker 6786 at 0xF103
        /// and one byte to marker 6787 at 0xF102, with the running station number as subindex. Both
        /// markers are created the first time they are needed. Marker 6786 is then padded to a byte
        /// boundary, or to 16 bits when settings entry 6 matches T(); 6787 is padded only in the
        /// 16-bit case.
        /// </summary>
        private void AddNetVariables()
        {
            uint device = 0;
            foreach (var group in this.configuration.ProcessDataLayout.Inputs)
            {
                // The net group is excluded through IsEnabled. The entry 6 test reads the
                // station's own config, the one built from its definition.
                if (!group.IsEnabled && !group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Localization.Messages.T()))
                {
                    var variables = this.configuration.Slave.GetSlaveContext().EsiInfo.Markers;
                    var input = variables.FirstOrDefault(v => v.Sequence == 6786);
                    var output = variables.FirstOrDefault(v => v.Sequence == 6787);

                    if (input == null)
                    {
                        // MinValue and MaxValue are set only when IndexOfUsage returns a positive
                        // slot. MaxValue also needs FindRuleLimit to return a value, so either can
                        // stay unset.
                        int slot = IndexAllocator.IndexOfUsage(this.configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);

                        input = new ProcessVariable(Region.First);
                        input.Sequence = 6786u;
                        input.Text = Localization.Messages.aFz();
                        input.RequiredFlag = new bool?(true);
                        input.IsEnabled = true;

                        if (slot > 0)
                        {
                            input.MinValue = new uint?((uint)slot);
                            var address = this.configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(input.MinValue.Value);
                            if (address.HasValue)
                            {
                                input.MaxValue = address;
                            }
                        }

                        variables.Add(input);
                    }

                    if (output == null)
                    {
                        int slot = IndexAllocator.IndexOfUsage(this.configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);

                        output = new ProcessVariable(Region.First);
                        output.Sequence = 6787u;
                        output.Text = Localization.Messages.afA();
                        output.RequiredFlag = new bool?(true);
                        output.IsEnabled = true;

                        if (slot > 0)
                        {
                            output.MinValue = new uint?((uint)slot);
                            var address = this.configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(output.MinValue.Value);
                            if (address.HasValue)
                            {
                                output.MaxValue = address;
                            }
                        }
                        variables.Add(output);
                    }

                    // device is counted before use, so subindices start at 1. Three stations give
                    // subindices 1, 2 and 3 on both 0xF103 and 0xF102.
                    device++;

                    VariableElement inputElement = new VariableElement();
                    inputElement.BitLength = 1u;
                    inputElement.Name = Localization.Messages.afa() + device;
                    inputElement.DataType = Localization.Messages.eQ();
                    inputElement.Index = 0xF103u;
                    inputElement.SubIndex = new uint?(device);
                    input.Items.Add(inputElement);

                    VariableElement outputElement = new VariableElement();
                    outputElement.BitLength = 8u;
                    outputElement.Name = Localization.Messages.afa() + device;
                    outputElement.DataType = Localization.Messages.er();
                    outputElement.Index = 0xF102u;
                    outputElement.SubIndex = new uint?(device);
                    output.Items.Add(outputElement);
                }
            }

            // This also runs when no station qualified above. In that case the lookup returns null
            // and no padding is added, but Inputs[0] must still exist for the entry check.
            ProcessVariable inputVariable = this.configuration.Slave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(v => v.Sequence == 6786);
            if (inputVariable != null)
            {
                if (!this.configuration.ProcessDataLayout.Inputs[0].Children[0].PdoConfigs[1].Entries[6].Value.Equals(Localization.Messages.T()))
                {
                    // Padding fills up to the next multiple of the boundary. With Weight 5 the
                    // helper adds 8 - 5 % 8 = 3 bits, and on a 16-bit boundary the same Weight
                    // gets 11.
                    if (inputVariable.Weight % 8 != 0)
                    {
                        this.AddPadding(inputVariable, 8u - inputVariable.Weight % 8u);
                    }
                }
                else
                {
                    if (inputVariable.Weight % 16 != 0)
                    {
                        this.AddPadding(inputVariable, 16u - inputVariable.Weight % 16u);
                    }
                }
            }

            ProcessVariable outputVariable = this.configuration.Slave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(v => v.Sequence == 6787);
            // The second marker gets padding only when settings entry 6 matches T(). It then
            // aligns to 16 bits, and otherwise it is left as built.
            if (outputVariable != null && this.configuration.ProcessDataLayout.Inputs[0].Children[0].PdoConfigs[1].Entries[6].Value.Equals(Localization.Messages.T()))
            {
                if (outputVariable.Weight % 16 != 0)
                {
                    this.AddPadding(outputVariable, 16u - outputVariable.Weight % 16u);
                }
            }
        }

        /// <summary>
        /// Builds per-station array variables. Each station with at least one register-bearing slot
        /// in child 1 gets a marker with Sequence 6656 + n holding one element per such slot, and
        /// child 2 slots feed a shape with Sequence 5632 + m. n and m count only stations that
        /// produced elements. When the net switch is active, AddSwitchStationVariables uses marker
        /// 6656 and inputIndex starts at 1 for stations.
        /// </summary>
        private void AddModuleArrays()
        {
            uint inputIndex = 0;
            uint outputIndex = 0;

            foreach (var group in this.configuration.ProcessDataLayout.Inputs)
            {
                bool used = false;

                // Stations whose entry 6 matches T() are skipped entirely. The net group is not
                // skipped by this test and is handled next through IsEnabled.
                if (group.Name != Localization.Messages.MW() &&
                    group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Localization.Messages.T()))
                {
                    continue;
                }

                // Among top-level groups, Activate sets IsEnabled only on the net group, so this
                // branch covers it and always continues. inputIndex moves on only when
                // AddSwitchStationVariables ran.
                if (group.IsEnabled)
                {
                    if (group.Children[0].PdoConfigs[1].Entries[16].Value.Equals(Localization.Messages.T()))
                    {
                        this.AddSwitchStationVariables(group);

                        inputIndex++;
                    }
                    continue;
                }

                if (group.Children[1].Children != null)
                {
                    // number counts every slot, with or without registers, so SubIndex follows
                    // slot position. If only slots 1 and 3 have registers, their elements get
                    // subindices 1 and 3.
                    uint number = 1;

                    foreach (var module in group.Children[1].Children)
                    {
                        if (module.Children.Count > 1)
                        {
                            used = true;

                            var inputs = this.configuration.Slave.GetSlaveContext().EsiInfo.Markers;
                            // The marker is looked up first, so all register-bearing slots of one
                            // station share a single variable.
                            ProcessVariable variable = inputs.FirstOrDefault(v => v.Sequence == 6656u + inputIndex);
                            if (variable == null)
                            {
                                int slot = IndexAllocator.IndexOfUsage(this.configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);
                                variable = new ProcessVariable(Region.First);
                                variable.Sequence = 6656u + inputIndex;
                                variable.Text = group.Name + Localization.Messages.aeY();
                                variable.RequiredFlag = new bool?(true);
                                variable.IsEnabled = true;
                                if (slot > 0)
                                {
                                    variable.MinValue = new uint?((uint)slot);
                                    var address = this.configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);
                                    if (address.HasValue)
                                    {
                                        variable.MaxValue = address;
                                    }
                                }

                                inputs.Add(variable);
                            }

                            uint bits = 0U;
                            // Every child except the data group is a register. Its length code 0,
                            // 1, 2 or 3 adds 8, 16, 32 or 64 bits, and any other code adds
                            // nothing. Registers with codes 1 and 2 give 48 bits.
                            foreach (var item in module.Children)
                            {
                                if (!item.Name.Equals(Localization.Messages.De()))
                                {
                                    uint length = Convert.ToUInt32(item.PdoConfigs[0].Entries[1].ValueObject);
                                    switch (length)
                                    {
                                        case 0:
                                            bits += 8; break;
                                        case 1:
                                            bits += 16; break;
                                        case 2:
                                            bits += 32; break;
                                        case 3:
                                            bits += 64; break;
                                    }
                                }
                            }

                            VariableElement element = new VariableElement();
                            element.BitLength = bits;
                            element.Name = Localization.Messages.afB() + number;
                            // DataType is built from the byte count minus one, placed between two
                            // fixed strings, so 48 bits puts 5 between OB() and aez(). The element
                            // index steps by 0x10 per array station: inputIndex 1 gives 0x6010.
                            element.DataType = Localization.Messages.OB() + (uint)(bits / 8 - 1) + Localization.Messages.aez();
                            element.Index = 24576u + 16u * inputIndex;
                            element.SubIndex = new uint?(number);

                            // When settings entry 6 matches T(), each element is forced to 64 bits
                            // and the afb() type, whatever the registers summed to.
                            if (this.configuration.ProcessDataLayout.Inputs[0].Children[0].PdoConfigs[1].Entries[6].Value.Equals(Localization.Messages.T()))
                            {
                                element.BitLength = 64u;
                                element.DataType = Localization.Messages.afb();
                            }

                            variable.Items.Add(element);
                        }

                        number++;
                    }
                }

                // inputIndex advances only for stations that produced an element, so stations
                // without registered slots leave no gap in 6656 + n or in 0x6000 + 0x10 × n. used
                // is then reset for the child 2 pass.
                if (used) inputIndex++;
                used = false;

                if (group.Children[2].Children != null)
                {
                    uint number = 1;

                    foreach (var module in group.Children[2].Children)
                    {
                        if (module.Children.Count > 1)
                        {
                            used = true;

                            var outputs = this.configuration.Slave.GetSlaveContext().EsiInfo.Shapes;
                            // Output arrays use Shapes, Region.Second and Source3, where the input
                            // side used Markers, Region.First and Source4. Their element indices
                            // start at 0x7000.
                            ProcessVariable variable = outputs.FirstOrDefault(v => v.Sequence == 5632u + outputIndex);
                            if (variable == null)
                            {
                                int slot = IndexAllocator.IndexOfUsage(this.configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source3);
                                variable = new ProcessVariable(Region.Second);
                                variable.Sequence = 5632u + outputIndex;
                                variable.Text = group.Name + Localization.Messages.afC();
                                variable.RequiredFlag = new bool?(true);
                                variable.IsEnabled = true;
                                if (slot > 0)
                                {
                                    variable.MinValue = new uint?((uint)slot);
                                    var address = this.configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(variable.MinValue.Value);
                                    if (address.HasValue)
                                    {
                                        variable.MaxValue = address;
                                    }
                                }

                                outputs.Add(variable);
                            }

                            uint bits = 0U;
                            foreach (var item in module.Children)
                            {
                                if (!item.Name.Equals(Localization.Messages.De()))
                                {
                                    uint length = Convert.ToUInt32(item.PdoConfigs[0].Entries[1].ValueObject);
                                    switch (length)
                                    {
                                        case 0:
                                            bits += 8; break;
                                        case 1:
                                            bits += 16; break;
                                        case 2:
                                            bits += 32; break;
                                        case 3:
                                            bits += 64; break;
                                    }
                                }
                            }

                            VariableElement element = new VariableElement();
                            element.BitLength = bits;
                            element.Name = Localization.Messages.afc() + number;
                            element.DataType = Localization.Messages.OB() + (uint)(bits / 8 - 1) + Localization.Messages.aez();
                            element.Index = 28672u + 16u * outputIndex;
                            element.SubIndex = new uint?(number);

                            if (this.configuration.ProcessDataLayout.Inputs[0].Children[0].PdoConfigs[1].Entries[6].Value.Equals(Localization.Messages.T()))
                            {
                                element.BitLength = 64u;
                                element.DataType = Localization.Messages.afb();
                            }
                            variable.Items.Add(element);
                        }

                        number++;
                    }

                    // outputIndex likewise advances only when child 2 produced at least one
                    // element.
                    if (used) outputIndex++;
                }
            }
        }

        /// <summary>
        /// Enables settings entries 17 to 19 and creates marker 6656 and shape 5632 if they are
        /// absent, then fills them. Each gets three 16-bit elements at subindices 1 to 3 of 0x6000
        /// and 0x7000, followed by one 80-bit element per count. Input elements, counted by entry
        /// 18, start at subindex 5, and output elements, counted by entry 17, start at 4. Counts of
        /// 2 and 2 give input subindices 5 and 6 and output subindices 4 and 5.
        /// </summary>
        private void AddSwitchStationVariables(ProcessDataGroup station)
        {
            station.Children[0].PdoConfigs[1].Entries[17].IsEnabled = true;
            station.Children[0].PdoConfigs[1].Entries[18].IsEnabled = true;
            station.Children[0].PdoConfigs[1].Entries[19].IsEnabled = true;

            List<ProcessVariable> inputs = this.configuration.Slave.GetSlaveContext().EsiInfo.Markers;
            List<ProcessVariable> outputs = this.configuration.Slave.GetSlaveContext().EsiInfo.Shapes;

            ProcessVariable input = inputs.FirstOrDefault(v => v.Sequence == 6656);
            ProcessVariable output = outputs.FirstOrDefault(v => v.Sequence == 5632);

            if (input == null)
            {
                int slot = IndexAllocator.IndexOfUsage(this.configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);

                // Before the variable is created, bit 1 of the ControlRegister of the group at
                // slot is cleared or set, depending on whether entry 19 matches T(). The write
                // indexes Groups[slot] directly, so IndexOfUsage must return a valid index here.
                if (station.Children[0].PdoConfigs[1].Entries[19].Value.Equals(Localization.Messages.T()))
                {
                    this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister = (byte)(
                        this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister & 253); // 将第1位置清0
                }
                else
                {
                    this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister = (byte)(
                        this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister | 2); // 将第1位置1
                }

                input = new ProcessVariable(Region.First);
                input.Sequence = 6656u;
                input.Text = Localization.Messages.afD();
                input.RequiredFlag = new bool?(true);
                input.IsEnabled = true;
                if (slot > 0)
                {
                    input.MinValue = new uint?((uint)slot);
                    var address = this.configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(input.MinValue.Value);
                    if (address.HasValue)
                    {
                        input.MaxValue = address;
                    }
                }

                inputs.Add(input);
            }

            if (output == null)
            {
                int slot = IndexAllocator.IndexOfUsage(this.configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source3);

                if (station.Children[0].PdoConfigs[1].Entries[19].Value.Equals(Localization.Messages.T()))
                {
                    this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister = (byte)(
                        this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister & 253); // 将第1位置清0
                }
                else
                {
                    this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister = (byte)(
                        this.configuration.Slave.GetSlaveContext().EsiInfo.Groups[slot].ControlRegister | 2); // 将第1位置1
                }

                output = new ProcessVariable(Region.Second);
                output.Sequence = 5632u;
                output.Text = Localization.Messages.afd();
                output.RequiredFlag = new bool?(true);
                output.IsEnabled = true;
                if (slot > 0)
                {
                    output.MinValue = new uint?((uint)slot);
                    var address = this.configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(output.MinValue.Value);
                    if (address.HasValue)
                    {
                        output.MaxValue = address;
                    }
                }

                outputs.Add(output);
            }

            {
                {
                    // The third pair differs in name: the input uses aff() and the output uses
                    // afG(). The first two pairs share their names.
                    var element = new VariableElement();
                    element.BitLength = 16u;
                    element.Name = Localization.Messages.afE();
                    element.DataType = Localization.Messages.afe();
                    element.Index = 24576u;
                    element.SubIndex = new uint?(1u);

                    input.Items.Add(element);
                }

                {
                    var element = new VariableElement();
                    element.BitLength = 16u;
                    element.Name = Localization.Messages.afE();
                    element.DataType = Localization.Messages.afe();
                    element.Index = 28672u;
                    element.SubIndex = new uint?(1u);

                    output.Items.Add(element);
                }

                {
                    var element = new VariableElement();
                    element.BitLength = 16u;
                    element.Name = Localization.Messages.afF();
                    element.DataType = Localization.Messages.afe();
                    element.Index = 24576u;
                    element.SubIndex = new uint?(2u);

                    input.Items.Add(element);
                }

                {
                    var element = new VariableElement();
                    element.BitLength = 16u;
                    element.Name = Localization.Messages.afF();
                    element.DataType = Localization.Messages.afe();
                    element.Index = 28672u;
                    element.SubIndex = new uint?(2u);

                    output.Items.Add(element);
                }

                {
                    var element = new VariableElement();
                    element.BitLength = 16u;
                    element.Name = Localization.Messages.aff();
                    element.DataType = Localization.Messages.afe();
                    element.Index = 24576u;
                    element.SubIndex = new uint?(3u);

                    input.Items.Add(element);
                }

                {
                    var element = new VariableElement();
                    element.BitLength = 16u;
                    element.Name = Localization.Messages.afG();
                    element.DataType = Localization.Messages.afe();
                    element.Index = 28672u;
                    element.SubIndex = new uint?(3u);

                    output.Items.Add(element);
                }
            }

            uint subIndex = 5;
            // Convert.ToUInt16 accepts any convertible ValueObject. A count of zero adds no
            // elements.
            ushort count = Convert.ToUInt16(station.Children[0].PdoConfigs[1].Entries[18].ValueObject);
            for (int i = 1; i <= count; i++)
            {
                {
                    var element = new VariableElement();
                    element.BitLength = 80u;
                    element.Name = Localization.Messages.afg() + i;
                    element.DataType = Localization.Messages.afH();
                    element.Index = 24576u;
                    element.SubIndex = new uint?(subIndex);

                    input.Items.Add(element);
                    subIndex++;
                }
            }

            subIndex = 4;
            count = Convert.ToUInt16(station.Children[0].PdoConfigs[1].Entries[17].ValueObject);
            for (int i = 1; i <= count; i++)
            {
                {
                    var element = new VariableElement();
                    element.BitLength = 80u;
                    element.Name = Localization.Messages.afh() + i;
                    element.DataType = Localization.Messages.afH();
                    element.Index = 28672u;
                    element.SubIndex = new uint?(subIndex);

                    output.Items.Add(element);
                    subIndex++;
                }
            }
        }

        /// <summary>
        /// For each station whose entry 6 does not match T(), adds one init command for the child 1
        /// slot table and one for the child 2 table. station is counted as in AddStationCommands,
        /// including the net group when its entry 16 matches T(). For the second counted station,
        /// the values passed to SetLengthLimit are 0x8016 and 0x8018.
        /// </summary>
        private void AddBufferCommands()
        {
            uint station = 0;

            foreach (var group in this.configuration.ProcessDataLayout.Inputs)
            {
                if (group.IsEnabled)
                {
                    if (group.Children[0].PdoConfigs[1].Entries[16].Value.Equals(Localization.Messages.T()))
                    {
                        station++;
                    }

                    continue;
                }

                if (!group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Localization.Messages.T()))
                {
                    station++;

                    {
                        var command = new CoeCommand();
                        command.SetIsLocked(true);
                        command.SetIsEnabled(true);
                        command.SetSortOrder(1u);
                        // The label carries the zero-based station number between two fixed
                        // strings, so the second counted station shows 1.
                        command.SetLabel(Localization.Messages.afI() + (station - 1) + Localization.Messages.afi());
                        command.SetLengthLimit(32774u + 16u * (station - 1));
                        command.SetOffset(0u);
                        command.SetPages(new List<BlockKind> { BlockKind.Block2 });
                        // BuildBufferTable writes at least a 2-byte count, so a station with no
                        // slots still yields a payload holding a zero count.
                        command.SetPayload(this.BuildBufferTable(group.Children[1].Children));

                        if (command.GetData() != null && command.GetData().Length != 0)
                        {
                            this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
                        }
                    }

                    {
                        var command = new CoeCommand();
                        command.SetIsLocked(true);
                        command.SetIsEnabled(true);
                        command.SetSortOrder(1u);
                        command.SetLabel(Localization.Messages.afJ() + (station - 1) + Localization.Messages.afj());
                        command.SetLengthLimit(32776u + 16u * (station - 1));
                        command.SetOffset(0u);
                        command.SetPages(new List<BlockKind> { BlockKind.Block2 });
                        command.SetPayload(this.BuildBufferTable(group.Children[2].Children));

                        if (command.GetData() != null && command.GetData().Length != 0)
                        {
                            this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The net group, when its entry 16 matches T(), gets one command at 0x8000 built from the
        /// 0x1000 settings entries, plus the optional junction command at 0x8001. Each other
        /// station whose entry 6 does not match T() gets an address block at 0x8000 + 0x10 ×
        /// (station - 1). With the net group counted, the first station lands at 0x8010; without
        /// it, at 0x8000.
        /// </summary>
        private void AddStationCommands()
        {
            uint station = 0;

            foreach (var group in this.configuration.ProcessDataLayout.Inputs)
            {
                if (group.IsEnabled)
                {
                    if (group.Children[0].PdoConfigs[1].Entries[16].Value.Equals(Localization.Messages.T()))
                    {
                        station++;

                        {
                            var command = new CoeCommand();
                            command.SetIsLocked(true);
                            command.SetIsEnabled(true);
                            command.SetSortOrder(1u);
                            command.SetLabel(Localization.Messages.afK());
                            command.SetLengthLimit(32768u);
                            command.SetOffset(0u);
                            command.SetPages(new List<BlockKind> { BlockKind.Block2 });
                            // The payload comes from the 0x1000 config, which Activate stored at
                            // PdoConfigs[1] of the net group's data child.
                            command.SetPayload(this.BuildNetworkBlock(group.Children[0].PdoConfigs[1].Entries));

                            if (command.GetData() != null && command.GetData().Length != 0)
                            {
                                this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
                            }
                        }

                        this.AddJunctionCommand(group);
                    }

                    continue;
                }

                if (!group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Localization.Messages.T()))
                {
                    station++;

                    {
                        var command = new CoeCommand();
                        command.SetIsLocked(true);
                        command.SetIsEnabled(true);
                        command.SetSortOrder(1u);
                        command.SetLabel(Localization.Messages.afk() + (station - 1) + Localization.Messages.aFc());
                        command.SetLengthLimit(32768u + 16u * (station - 1));
                        command.SetOffset(0u);
                        command.SetPages(new List<BlockKind> { BlockKind.Block2 });
                        // The payload comes from the station's own config at PdoConfigs[0], the
                        // one built from its 0x1001-range definition.
                        command.SetPayload(this.BuildAddressBlock(group.Children[0].PdoConfigs[0].Entries));

                        if (command.GetData() != null && command.GetData().Length != 0)
                        {
                            this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a command at 0x8001 only when settings entry 19 matches S() and the net group's
        /// child 1 holds at least one module. That child is the key group, which Activate adds
        /// under the same condition and fills with 0x6001 modules.
        /// </summary>
        private void AddJunctionCommand(ProcessDataGroup station)
        {
            if (!station.Children[0].PdoConfigs[1].Entries[19].Value.Equals(Localization.Messages.S()))
            {
                return;
            }

            if (station.Children.Count > 1 && station.Children[1].Children.Count > 0)
            {
                var command = new CoeCommand();
                command.SetIsLocked(true);
                command.SetIsEnabled(true);
                command.SetSortOrder(1u);
                command.SetLabel(Localization.Messages.afL());
                command.SetLengthLimit(32769u);
                command.SetOffset(0u);
                command.SetPages(new List<BlockKind> { BlockKind.Block2 });
                command.SetPayload(this.BuildModuleTable(station.Children[1].Children));

                if (command.GetData() != null && command.GetData().Length != 0)
                {
                    this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
                }
            }
        }

        /// <summary>
        /// Layout is a 16-bit count followed by two 32-bit values per module, taken from entries 1
        /// and 2 of its data config; BinaryWriter writes them little-endian. Three modules make 2 +
        /// 3 × 8 = 26 bytes. The casts unbox, so both values must be boxed uint.
        /// </summary>
        private byte[] BuildModuleTable(List<ProcessDataGroup> modules)
        {
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                writer.Write((ushort)modules.Count);
                foreach (var module in modules)
                {
                    writer.Write((uint)module.Children[0].PdoConfigs[0].Entries[1].ValueObject);
                    writer.Write((uint)module.Children[0].PdoConfigs[0].Entries[2].ValueObject);
                }

                if (writer.BaseStream.Length == 0)
                {
                    return null;
                }
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Writes 16-bit 36 and 0, then two bytes chosen by entry 19: 0 gives 0, 8; 1 gives 0, 10;
        /// 2 gives 0, 40; any other value writes nothing. Entries 18 and 17 follow as single bytes,
        /// then two 16-bit 127s. The result is 12 bytes, or 10 when entry 19 is outside 0–2.
        /// </summary>
        private byte[] BuildNetworkBlock(List<PdoEntryConfig> entries)
        {
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                writer.Write((ushort)36);
                writer.Write((ushort)0);

                switch (Convert.ToByte(entries[19].ValueObject))
                {
                    case 0:
                        writer.Write((byte)0);
                        writer.Write((byte)8);
                        break;

                    case 1:
                        writer.Write((byte)0);
                        writer.Write((byte)10);
                        break;

                    case 2:
                        writer.Write((byte)0);
                        writer.Write((byte)40);
                        break;
                }

                // Entry 18 is written before entry 17, and both byte casts unbox, so both must
                // hold boxed bytes.
                writer.Write((byte)entries[18].ValueObject);
                writer.Write((byte)entries[17].ValueObject);
                writer.Write((ushort)0x7F);
                writer.Write((ushort)127);

                if (writer.BaseStream.Length == 0)
                {
                    return null;
                }
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Writes a fixed 76-byte record: a 16-bit 46, station entry 0, and 32 zero bytes as five
        /// 32-bit, two 16-bit and one 64-bit zero. Then come entries 1, 2, 4 and 5 as 16-bit
        /// values, the bytes 5, 0, 10, 0, and 28 zero bytes. Entry 3 is not written.
        /// </summary>
        private byte[] BuildAddressBlock(List<PdoEntryConfig> entries)
        {
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                writer.Write((ushort)46);
                // Each ushort cast here unboxes, so the station entries written this way must hold
                // boxed ushort values; entry 0 is the one declared with 16 bits.
                writer.Write((ushort)entries[0].ValueObject);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((ulong)0);
                writer.Write((ushort)entries[1].ValueObject);
                writer.Write((ushort)entries[2].ValueObject);
                writer.Write((ushort)entries[4].ValueObject);
                writer.Write((ushort)entries[5].ValueObject);
                writer.Write((byte)5);
                writer.Write((byte)0);
                writer.Write((byte)10);
                writer.Write((byte)0);

                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);
                writer.Write((uint)0);

                if (writer.BaseStream.Length == 0)
                {
                    return null;
                }
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Writes a 16-bit count of all slots, then one 12-byte record per slot in order. A slot
        /// with registers gives its entry 1 as 32 bits, entry 2 as a byte, the register byte size,
        /// entries 3 and 4 as 16 bits, and a 16-bit zero. An empty slot gives 12 zero bytes. The
        /// fixed size puts each record at 2 + 12 × position.
        /// </summary>
        private byte[] BuildBufferTable(List<ProcessDataGroup> modules)
        {
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                writer.Write((ushort)modules.Count);
                foreach (var module in modules)
                {
                    // Only slots with registers, those with more than the data child, get a real
                    // record. The count written above includes the empty slots too.
                    if (module.Children.Count > 1)
                    {
                        writer.Write((uint)module.Children[0].PdoConfigs[0].Entries[1].ValueObject);
                        writer.Write((byte)module.Children[0].PdoConfigs[0].Entries[2].ValueObject);

                        int bits = 0;

                        foreach (var item in module.Children)
                        {
                            if (!item.Name.Equals(Localization.Messages.De()))
                            {
                                switch (Convert.ToUInt32(item.PdoConfigs[0].Entries[1].ValueObject))
                                {
                                    case 0:
                                        bits += 8; break;
                                    case 1:
                                        bits += 16; break;
                                    case 2:
                                        bits += 32; break;
                                    case 3:
                                        bits += 64; break;
                                }
                            }
                        }

                        // size is the bit total rounded up to whole bytes, so registers with codes
                        // 0 and 2 give 40 bits and a size of 5. Convert.ToByte throws above 255.
                        int size = bits / 8;
                        if (bits % 8 != 0)
                        {
                            size += 1;
                        }

                        writer.Write(Convert.ToByte(size));
                        writer.Write((ushort)module.Children[0].PdoConfigs[0].Entries[3].ValueObject);
                        writer.Write((ushort)module.Children[0].PdoConfigs[0].Entries[4].ValueObject);
                        writer.Write((UInt16)0);
                    }
                    else
                    {
                        writer.Write((uint)0);
                        writer.Write((uint)0);
                        writer.Write((uint)0);
                    }
                }

                if (writer.BaseStream.Length == 0)
                {
                    return null;
                }
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Appends an unnamed element with index and subindex 0 that carries only the bit length.
        /// It then has the variable recompute its Weight, so later checks see the padded total.
        /// </summary>
        private void AddPadding(ProcessVariable variable, uint bits)
        {
            VariableElement padding = new VariableElement();
            padding.Index = 0u;
            padding.SubIndex = new uint?(0u);
            padding.BitLength = bits;
            padding.Name = (string)null;
            padding.DataType = (string)null;
            padding.BitOffset = 0u;
            variable.Items.Add(padding);

            variable.RecomputeWeight();
        }

        /// <summary>
        /// Counts stations as the other command builders do. A station with anything in child 3,
        /// providers or output devices, gets one command at 0x8003 + 0x10 × (station - 1), so the
        /// second counted station uses 0x8013.
        /// </summary>
        private void AddDataProviderCommands()
        {
            uint station = 0;

            foreach (var group in this.configuration.ProcessDataLayout.Inputs)
            {
                if (group.IsEnabled)
                {
                    if (group.Children[0].PdoConfigs[1].Entries[16].Value.Equals(Localization.Messages.T()))
                    {
                        station++;
                    }

                    continue;
                }

                if (!group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Localization.Messages.T()))
                {
                    station++;

                    if (group.Children[3].Children.Count != 0)
                    {
                        var command = new CoeCommand();
                        command.SetIsLocked(true);
                        command.SetIsEnabled(true);
                        command.SetSortOrder(1u);
                        command.SetLabel(Localization.Messages.afl() + (station - 1) + Localization.Messages.afM());
                        command.SetLengthLimit(32771u + 16u * (station - 1));
                        command.SetOffset(0u);
                        command.SetPages(new List<BlockKind> { BlockKind.Block2 });
                        command.SetPayload(this.BuildDataProviderTable(group.Children[3].Children));

                        if (command.GetData() != null && command.GetData().Length != 0)
                        {
                            this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a 16-bit count, then for each provider: entry 1 as 16 bits, entry 2 as a byte,
        /// entry 3 as 16 bits, and entry 4 in as many bytes as entry 3 gives (1, 2, 3 or 4; other
        /// widths write nothing). A width 4 provider yields 2 + 1 + 2 + 4 = 9 bytes, and a width 1
        /// provider yields 6.
        /// </summary>
        private byte[] BuildDataProviderTable(List<ProcessDataGroup> providers)
        {
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                writer.Write((ushort)providers.Count);
                foreach (var provider in providers)
                {
                    writer.Write(Convert.ToUInt16(provider.Children[0].PdoConfigs[0].Entries[1].ValueObject));
                    writer.Write(Convert.ToByte(provider.Children[0].PdoConfigs[0].Entries[2].ValueObject));
                    writer.Write(Convert.ToUInt16(provider.Children[0].PdoConfigs[0].Entries[3].ValueObject));
                    // Entry 3 is read twice, once to write the width field and once to choose how
                    // entry 4 is written.
                    switch (Convert.ToUInt16(provider.Children[0].PdoConfigs[0].Entries[3].ValueObject))
                    {
                        case 1:
                            writer.Write(Convert.ToByte(provider.Children[0].PdoConfigs[0].Entries[4].ValueObject));
                            break;
                        case 2:
                            writer.Write(Convert.ToUInt16(provider.Children[0].PdoConfigs[0].Entries[4].ValueObject));
                            break;
                        case 3:
                            // BinaryWriter has no 24-bit integer write, so width 3 copies the
                            // first three bytes of RawBytes instead of converting ValueObject.
                            // RawBytes must hold at least three bytes.
                            writer.Write(provider.Children[0].PdoConfigs[0].Entries[4].RawBytes, 0, 3);
                            break;
                        case 4:
                            writer.Write(Convert.ToUInt32(provider.Children[0].PdoConfigs[0].Entries[4].ValueObject));
                            break;
                    }
                }

                if (writer.BaseStream.Length == 0)
                {
                    return null;
                }
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }
    }
}
