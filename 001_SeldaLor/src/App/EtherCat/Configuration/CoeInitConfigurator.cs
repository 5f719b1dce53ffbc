/*
 * Configures a slot-based slave from hex-encoded XML held in one of its own parameters.
 * RequiresSync finds the slot's parameter by index, decodes its hex value into the shared static
 * buffer eniData, and hands control to a nested SlaveConfigReader. The reader scans that XML for
 * the slot's object address, version, timeout, timing and two groups of mapped entries. It fills
 * the slave's Markers and Shapes lists with entries and gap entries, then packs a 20-byte record
 * through InitCmdSerializer into the matching init command. RequiresSync finally copies the slot's
 * name, index and subindex text back into the parameter's entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using App.Engine;
using App.Engine.Codec;

namespace App.Ethercat.Configuration
{
    /// <summary>
    /// Handler plugged into SlaveConfiguration2. Each hook acts on the configuration passed to the
    /// constructor, while the decoded buffer and its streams live in static fields that every
    /// instance shares.
    /// </summary>
    class CoeInitConfigurator : SlaveConfiguration2.SlaveModeHandler
    {
        /// <summary>
        /// Bytes decoded from the hex text of the slot parameter in RequiresSync. Because it is
        /// static, the last RequiresSync call on any instance decides what every SlaveConfigReader
        /// reads. Each lookup below opens a new MemoryStream over this same array.
        /// </summary>
        static byte[] eniData;
        /// <summary>
        /// Stream for the single forward pass made by ParseSlotEntries. It is created at position 0
        /// just before that call. A second pass without recreating it would start at the end and
        /// find nothing.
        /// </summary>
        static MemoryStream mainStream;
        /// <summary>
        /// Scratch streams for LookupName, for the reference lookups in ParseSlotEntries and for
        /// the two scans in CollectGroupNames. Each one is replaced by a new stream at the start of
        /// every lookup, so a scan always begins at the first byte, wherever another reader
        /// stopped.
        /// </summary>
        static MemoryStream nameLookupStream;
        static MemoryStream pdoLookupStream;
        static MemoryStream groupStream;
        static MemoryStream groupEntryStream;
        /// <summary>
        /// Configuration whose parameter entries are read and written. It also supplies the Slave
        /// that is passed to SlaveConfigReader.
        /// </summary>
        readonly SlaveConfiguration2 configuration;

        public CoeInitConfigurator(SlaveConfiguration2 settings)
        {
            configuration = settings;
        }

        /// <summary>
        /// Ready only when entry index 1, subindex 0 holds a value equal to Messages.T(). A null
        /// value yields false rather than throwing.
        /// </summary>
        public override bool IsReady()
        {
            string value = configuration.GetEntryValueByIndex(1, 0);
            return value != null && value.Equals(Localization.Messages.T());
        }

        /// <summary>
        /// Adds the Aligned and Unchecked flags to the configuration on every call and always
        /// reports support.
        /// </summary>
        public override bool IsSupported()
        {
            configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Aligned);
            configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Unchecked);
            return true;
        }

        public override void Prepare()
        {
        }

        /// <summary>
        /// Runs the whole configuration pass and returns true on every path that does not throw. If
        /// the slot parameter holds hex text, that text is parsed and written into mappings and an
        /// init command. Otherwise a zeroed init command is written for the slot.
        /// </summary>
        public override bool RequiresSync()
        {
            // The slot number comes from entry 0 of the parameter with index 2. If that parameter
            // is absent, it stays 0.
            byte slotNumber = 0;
            var infoSlave = configuration.PdoConfigs.FirstOrDefault(x => x.Index == 2);
            if (infoSlave != null)
            {
                slotNumber = Convert.ToByte(infoSlave.Entries[0].ValueObject);
            }
            // The parameter index is 32768 + (slotNumber - 1) * 16 in int arithmetic. Slot 1 gives
            // 32768 and slot 3 gives 32800, while a missing slot number of 0 gives 32752.
            // WriteInitCommand uses the same formula, so the command it edits pairs with this
            // parameter.
            var info2048 = configuration.PdoConfigs.FirstOrDefault(x => x.Index == 32768 + (slotNumber - 1) * 16);
            // A missing parameter and an empty entry 0 both fall to the else branch. Only
            // non-empty text is decoded.
            if(info2048 != null && !string.IsNullOrEmpty(info2048.Entries[0].Value))
            {
                // The static buffer and main stream must be set before the reader is built,
                // because CollectGroupNames, ParseSlotEntries and LookupName read only these
                // statics.
                eniData = Topology.ValueConverter.HexToBytes(info2048.Entries[0].Value);
                mainStream = new MemoryStream(eniData);
                // The slot used for parsing comes from entry 4 of the same parameter, not from
                // slotNumber, and the two can differ. Convert.ToByte throws if the value is
                // outside 0..255.
                byte slot = Convert.ToByte(info2048.Entries[4].ValueObject);
                var config = new SlaveConfigReader(configuration.Slave);
                // Group names are gathered before parsing. With more than one name the list goes
                // to OnMultipleGroupNames, and parsing continues either way.
                var groupNames = config.CollectGroupNames();
                if (groupNames.Count > 1)
                {
                    OnMultipleGroupNames(groupNames);
                }
                // Fills the reader's Slot properties for this slot, adds mapped entries to the
                // slave and writes its init command.
                config.ParseSlotEntries(slot);
                var refinfo = configuration.PdoConfigs.FirstOrDefault(x => x.Index == 1);
                // Compares against the same Messages.T() value that IsReady accepts, and writes 0
                // into that entry when it matches.
                if (refinfo != null && refinfo.Entries[0].Value == Localization.Messages.T())
                {
                    configuration.SetEntryValue(refinfo.Entries[0], 0, false);
                }
                // Entries 1, 2 and 3 receive the index, subindex and name text read for the slot.
                // For a slot outside 1..4 nothing is copied, and ParseSlotEntries also left every
                // Slot property null.
                switch (slot)
                {
                    case 1:
                        configuration.SetEntryValue(info2048.Entries[3], config.Slot1Name, false);
                        configuration.SetEntryValue(info2048.Entries[1], config.Slot1Index, false);
                        configuration.SetEntryValue(info2048.Entries[2], config.Slot1SubIndex, false);
                        break;
                    case 2:
                        configuration.SetEntryValue(info2048.Entries[3], config.Slot2Name, false);
                        configuration.SetEntryValue(info2048.Entries[1], config.Slot2Index, false);
                        configuration.SetEntryValue(info2048.Entries[2], config.Slot2SubIndex, false);
                        break;
                    case 3:
                        configuration.SetEntryValue(info2048.Entries[3], config.Slot3Name, false);
                        configuration.SetEntryValue(info2048.Entries[1], config.Slot3Index, false);
                        configuration.SetEntryValue(info2048.Entries[2], config.Slot3SubIndex, false);
                        break;
                    case 4:
                        configuration.SetEntryValue(info2048.Entries[3], config.Slot4Name, false);
                        configuration.SetEntryValue(info2048.Entries[1], config.Slot4Index, false);
                        configuration.SetEntryValue(info2048.Entries[2], config.Slot4SubIndex, false);
                        break;
                }
            }
            else
            {
                // With no hex text, the reader is built without touching the static buffer, and
                // only the init command is written.
                var config = new SlaveConfigReader(configuration.Slave);
                // Every field of the record is 0, so the 20 serialized bytes are all zero. The
                // slot number only picks which init command receives them.
                config.WriteInitCommand(0, 0, 0, 0, 0, 0, 0, 0, (int)slotNumber);
            }
            return true;
        }

        /// <summary>
        /// Receives the reader's own groupNames list when it holds more than one name. It is called
        /// before ParseSlotEntries runs.
        /// </summary>
        void OnMultipleGroupNames(List<string> names)
        {
        }

        /// <summary>
        /// Turns one InitCmdData into the byte array stored in an init command's Data.
        /// </summary>
        private class InitCmdSerializer
        {
            /// <summary>
            /// Fields of the record, declared in the same order in which Serialize writes them.
            /// </summary>
            public class InitCmdData
            {
                public uint Index { get; set; }

                public uint SubIndex { get; set; }

                public byte Flags { get; set; }

                public byte ResultCode { get; set; }

                public byte DataSize { get; set; }

                public byte Priority { get; set; }

                public byte Reserved { get; set; }

                public byte Mode { get; set; }

                public ushort Offset { get; set; }

                public ushort Length { get; set; }

                public ushort Timeout { get; set; }
            }

            /// <summary>
            /// BinaryWriter writes little-endian with no padding, which gives 20 bytes. Index fills
            /// bytes 0-3 and SubIndex bytes 4-7. Flags, ResultCode, DataSize, Priority, Reserved
            /// and Mode take one byte each at 8-13. Offset fills 14-15, Length 16-17 and Timeout
            /// 18-19. Reordering the writes changes this layout.
            /// </summary>
            public byte[] Serialize(InitCmdData data)
            {
                using (var stream = new BinaryWriter(new MemoryStream()))
                {
                    stream.Write(data.Index);
                    stream.Write(data.SubIndex);
                    stream.Write(data.Flags);
                    stream.Write(data.ResultCode);
                    stream.Write(data.DataSize);
                    stream.Write(data.Priority);
                    stream.Write(data.Reserved);
                    stream.Write(data.Mode);
                    stream.Write(data.Offset);
                    stream.Write(data.Length);
                    stream.Write(data.Timeout);

                    if (stream.BaseStream.Length == 0)
                        return null;
                    // ToArray returns the written bytes as a new array, so the buffer stays valid
                    // after the using block disposes the writer and its stream.
                    var buffer = ((MemoryStream)stream.BaseStream).ToArray();
                    return buffer;
                }
            }
        }

        /// <summary>
        /// Reads the static XML buffer for one slave and writes into that slave's mapping lists and
        /// init commands. An instance keeps per-slot results in its Slot properties. Pending
        /// entries sit in two dictionaries until the Build methods empty them.
        /// </summary>
        public class SlaveConfigReader
        {
            /// <summary>
            /// Raw attribute text for each slot, set only for the slot passed to ParseSlotEntries.
            /// RequiresSync copies it back into the parameter entries.
            /// </summary>
            public string Slot1Name { get; set; }

            public string Slot2Name { get; set; }

            public string Slot3Name { get; set; }

            public string Slot4Name { get; set; }

            public string Slot1SubIndex { get; set; }

            public string Slot2SubIndex { get; set; }

            public string Slot3SubIndex { get; set; }

            public string Slot4SubIndex { get; set; }

            public string Slot1Index { get; set; }

            public string Slot2Index { get; set; }

            public string Slot3Index { get; set; }

            public string Slot4Index { get; set; }

            /// <summary>
            /// Slave whose init commands and Markers and Shapes lists are edited.
            /// </summary>
            readonly EcEniEngine.EcEniSlave infoSlave;

            /// <summary>
            /// Set by CollectGroupNames to the attribute of the latest matching element. It is used
            /// only inside that scan.
            /// </summary>
            private string groupName;

            /// <summary>
            /// Pending entries for the current group, keyed by the byte read from each entry's aHh
            /// attribute. BuildTxPdo and BuildRxPdo treat the key as a bit position, sort by it and
            /// then clear the dictionary. Adding a second entry with the same key throws
            /// ArgumentException.
            /// </summary>
            private readonly Dictionary<byte, VariableElement> txEntries = new Dictionary<byte, VariableElement>();

            private readonly Dictionary<byte, VariableElement> rxEntries = new Dictionary<byte, VariableElement>();

            /// <summary>
            /// Names gathered by CollectGroupNames. The list is never cleared, so a second call on
            /// the same instance appends again.
            /// </summary>
            private readonly List<string> groupNames = new List<string>();

            public SlaveConfigReader(EcEniEngine.EcEniSlave slave)
            {
                infoSlave = slave;
            }

            /// <summary>
            /// Walks the whole buffer once through mainStream. In locals it collects the slot
            /// address, a packed version byte, a timeout, a packed timing byte and the two group
            /// counts. Entry groups are turned into mappings as they are read, but the packed
            /// record is written only after the last node. Each value keeps whatever the last
            /// matching element set, and elements that never appear leave their defaults.
            /// </summary>
            public void ParseSlotEntries(byte slot)
            {
                var reader = XmlReader.Create(mainStream);
                reader.MoveToContent();
                uint index = 0;
                uint subIndex = 0;
                byte version = 0;
                byte timing = 0;
                byte txCount = 0;
                byte rxCount = 0;
                // The default timeout is 3. It becomes 35 when the element handled below has a
                // true flag attribute.
                ushort timeout = 3;
                byte timeRange = 0;
                byte modeBit = 0;
                // Type, name and bit length carry over between entries, so an entry without its
                // own type or name element reuses the previous entry's values.
                string txType = string.Empty;
                string txName = string.Empty;
                uint txBits = 0;
                string rxType = string.Empty;
                string rxName = string.Empty;
                uint rxBits = 0;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName.Equals(Localization.Messages.aHD()))
                        {
                            var parts = reader.ReadString().Split('.');
                            var major = Convert.ToByte(parts[0]);
                            var minor = Convert.ToByte(parts[1]);
                            // Version text such as "1.2" becomes (1 << 4) | 2 = 18. Text without a
                            // dot throws on parts[1], and a minor part above 15 overlaps the major
                            // bits.
                            version = (byte)((major << 4) | minor);
                        }
                        if (reader.LocalName.Equals(Localization.Messages.aHd()))
                        {
                            var name = reader.GetAttribute(Localization.Messages.aHE());
                            // Only the branch for the requested slot stores its attributes. A
                            // missing attribute gives null text, which Convert.ToUInt32 turns into
                            // 0.
                            switch (slot)
                            {
                                case 1:
                                    Slot1SubIndex = reader.GetAttribute(Localization.Messages.aHe());
                                    subIndex = Convert.ToUInt32(Slot1SubIndex);
                                    Slot1Index = reader.GetAttribute(Localization.Messages.aHF());
                                    index = Convert.ToUInt32(Slot1Index);
                                    Slot1Name = name;
                                    break;
                                case 2:
                                    Slot2SubIndex = reader.GetAttribute(Localization.Messages.aHe());
                                    subIndex = Convert.ToUInt32(Slot2SubIndex);
                                    Slot2Index = reader.GetAttribute(Localization.Messages.aHF());
                                    index = Convert.ToUInt32(Slot2Index);
                                    Slot2Name = name;
                                    break;
                                case 3:
                                    Slot3SubIndex = reader.GetAttribute(Localization.Messages.aHe());
                                    subIndex = Convert.ToUInt32(Slot3SubIndex);
                                    Slot3Index = reader.GetAttribute(Localization.Messages.aHF());
                                    index = Convert.ToUInt32(Slot3Index);
                                    Slot3Name = name;
                                    break;
                                case 4:
                                    Slot4SubIndex = reader.GetAttribute(Localization.Messages.aHe());
                                    subIndex = Convert.ToUInt32(Slot4SubIndex);
                                    Slot4Index = reader.GetAttribute(Localization.Messages.aHF());
                                    index = Convert.ToUInt32(Slot4Index);
                                    Slot4Name = name;
                                    break;
                            }

                        }
                        // ParseBool decides the flag. A false result keeps the previous timeout.
                        if (reader.LocalName.Equals(Localization.Messages.Gv()))
                        {
                            if (Topology.EniFileWriter.ParseBool(reader.GetAttribute(Localization.Messages.aHf())))
                            {
                                timeout = 35;
                            }
                        }
                        // First group. Its count attribute is kept in txCount, then each child
                        // element named by aDS is read as a list of entries.
                        if (reader.LocalName.Equals(Localization.Messages.aHG()))
                        {
                            txCount = Convert.ToByte(reader.GetAttribute(Localization.Messages.aHg()));
                            var subtree = reader.ReadSubtree();
                            while (subtree.Read())
                            {
                                if (subtree.LocalName.Equals(Localization.Messages.aDS()))
                                {
                                    var sub = subtree.ReadSubtree();
                                    while (sub.Read())
                                    {
                                        if (sub.NodeType == XmlNodeType.Element)
                                        {
                                            // Each element named by aHH is one entry, and its aHh
                                            // attribute becomes the dictionary key.
                                            if (sub.LocalName.Equals(Localization.Messages.aHH()))
                                            {
                                                var max = Convert.ToByte(sub.GetAttribute(Localization.Messages.aHh()));
                                                var code = sub.ReadSubtree();
                                                while (code.Read())
                                                {
                                                    if (code.NodeType == XmlNodeType.Element)
                                                    {
                                                        // Type names are rewritten by three checks in order.
                                                        // The third check also forces the bit length to 1,
                                                        // overriding the number just read.
                                                        if (code.LocalName.Equals(Localization.Messages.aHI()))
                                                        {
                                                            txType = code.GetAttribute(Localization.Messages.aHi());
                                                            txBits = Convert.ToUInt32(sub.GetAttribute(Localization.Messages.aHg()));
                                                            if (txType == Localization.Messages.aHJ())
                                                            {
                                                                txType = Localization.Messages.eV();
                                                            }
                                                            if ( txType == Localization.Messages.aHj())
                                                            {
                                                                txType = Localization.Messages.et();
                                                            }
                                                            if (txType == Localization.Messages.aHK())
                                                            {
                                                                txType = Localization.Messages.eQ();
                                                                txBits = 1;
                                                            }
                                                        }
                                                        // Reference form: the entry's type and bit length
                                                        // come from a separate definition found by key
                                                        // elsewhere in the buffer. The whole buffer is
                                                        // rescanned from the start on a new stream. If
                                                        // several definitions match, the last one wins.
                                                        if (code.LocalName.Equals(Localization.Messages.aHk()))
                                                        {
                                                            var text = code.GetAttribute(Localization.Messages.aHL());

                                                            pdoLookupStream = new MemoryStream(eniData);
                                                            var reader2 = XmlReader.Create(pdoLookupStream);
                                                            reader2.MoveToContent();
                                                            while (reader2.Read())
                                                            {
                                                                if (reader2.NodeType == XmlNodeType.Element &&
                                                                    reader2.LocalName.Equals(Localization.Messages.aHl()))
                                                                {
                                                                    var subtree2 = reader2.ReadSubtree();
                                                                    while (subtree2.Read())
                                                                    {
                                                                        if (subtree2.LocalName.Equals(Localization.Messages.aDS()) &&
                                                                            subtree2.GetAttribute(Localization.Messages.aAp()) == text)
                                                                        {
                                                                            txType = subtree2.GetAttribute(Localization.Messages.aHi());
                                                                            txBits = Convert.ToUInt32(subtree2.GetAttribute(Localization.Messages.aHg()));
                                                                            if (txType == Localization.Messages.aHJ())
                                                                            {
                                                                                txType = Localization.Messages.eV();
                                                                            }
                                                                            if ( txType == Localization.Messages.aHj())
                                                                            {
                                                                                txType = Localization.Messages.et();
                                                                            }
                                                                            if (txType == Localization.Messages.aHK())
                                                                            {
                                                                                txType = Localization.Messages.eQ();
                                                                                txBits = 1;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The name is resolved through LookupName, which
                                                        // falls back to a fixed text when no element
                                                        // matches.
                                                        if (code.LocalName.Equals(Localization.Messages.Cb()))
                                                        {
                                                            txName = LookupName(code.GetAttribute(Localization.Messages.aHM()));
                                                        }
                                                    }

                                                }
                                                // Adds the entry only if the slave has the matching
                                                // Markers item. Otherwise the entry is dropped
                                                // without an error.
                                                AddTxEntry(slot, txName, txType, txBits, max);
                                            }
                                        }
                                    }
                                    // Lays out the entries gathered under this element, using
                                    // txCount as the total bit size, and empties txEntries for the
                                    // next element.
                                    BuildTxPdo(slot, txCount);
                                }
                                // Reference form at group level: the key names a definition
                                // elsewhere in the buffer. Each aHH child of that definition is
                                // parsed like an inline entry, then all are built into the
                                // mapping. The rescan starts at the first byte of a new stream.
                                if (reader.LocalName.Equals(Localization.Messages.aHk()))
                                {
                                    var text = reader.GetAttribute(Localization.Messages.aHL());

                                    pdoLookupStream = new MemoryStream(eniData);
                                    var reader2 = XmlReader.Create(pdoLookupStream);
                                    reader2.MoveToContent();
                                    while (reader2.Read())
                                    {
                                        if (reader2.NodeType == XmlNodeType.Element &&
                                            reader2.LocalName.Equals(Localization.Messages.aHl()))
                                        {
                                            var subtree2 = reader2.ReadSubtree();
                                            while (subtree2.Read())
                                            {
                                                if (subtree2.LocalName.Equals(Localization.Messages.aDS()) &&
                                                    subtree2.GetAttribute(Localization.Messages.aAp()) == text)
                                                {
                                                    var pdoReader = subtree2.ReadSubtree();
                                                    while (pdoReader.Read())
                                                    {
                                                        if (pdoReader.NodeType == XmlNodeType.Element &&
                                                            pdoReader.LocalName.Equals(Localization.Messages.aHH()))
                                                        {
                                                            var max = Convert.ToByte(pdoReader.GetAttribute(Localization.Messages.aHh()));
                                                            var code = pdoReader.ReadSubtree();
                                                            while (code.Read())
                                                            {
                                                                if (code.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (code.LocalName.Equals(Localization.Messages.aHI()))
                                                                    {
                                                                        txType = code.GetAttribute(Localization.Messages.aHi());
                                                                        txBits = Convert.ToUInt32(code.GetAttribute(Localization.Messages.aHg()));
                                                                        if (txType == Localization.Messages.aHJ())
                                                                        {
                                                                            txType = Localization.Messages.eV();
                                                                        }
                                                                        if (txType == Localization.Messages.aHj())
                                                                        {
                                                                            txType = Localization.Messages.et();
                                                                        }
                                                                        if (txType == Localization.Messages.aHK())
                                                                        {
                                                                            txType = Localization.Messages.eQ();
                                                                            txBits = 1;
                                                                        }
                                                                    }
                                                                    if (code.LocalName.Equals(Localization.Messages.Cb()))
                                                                    {
                                                                        txName = LookupName(code.GetAttribute(Localization.Messages.aHM()));
                                                                    }
                                                                }
                                                            }
                                                            AddTxEntry(slot, txName, txType, txBits, max);
                                                        }
                                                    }
                                                    BuildTxPdo(slot, txCount);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Second group, handled like the first but feeding rxEntries, the Shapes
                        // list and rxCount.
                        if (reader.LocalName.Equals(Localization.Messages.aHm()))
                        {
                            rxCount = Convert.ToByte(reader.GetAttribute(Localization.Messages.aHg()));
                            var subtree = reader.ReadSubtree();
                            while (subtree.Read())
                            {
                                if (subtree.LocalName.Equals(Localization.Messages.aDS()))
                                {
                                    var sub = subtree.ReadSubtree();
                                    while (sub.Read())
                                    {
                                        if (sub.NodeType == XmlNodeType.Element)
                                        {
                                            if (sub.LocalName.Equals(Localization.Messages.aHH()))
                                            {
                                                var max = Convert.ToByte(sub.GetAttribute(Localization.Messages.aHh()));
                                                var code = sub.ReadSubtree();
                                                while (code.Read())
                                                {
                                                    if (code.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (code.LocalName.Equals(Localization.Messages.aHI()))
                                                        {
                                                            rxType = code.GetAttribute(Localization.Messages.aHi());
                                                            rxBits = Convert.ToUInt32(code.GetAttribute(Localization.Messages.aHg()));
                                                            if (rxType == Localization.Messages.aHJ())
                                                            {
                                                                rxType = Localization.Messages.eV();
                                                            }
                                                            if (rxType == Localization.Messages.aHj())
                                                            {
                                                                rxType = Localization.Messages.et();
                                                            }
                                                            if (rxType == Localization.Messages.aHK())
                                                            {
                                                                rxType = Localization.Messages.eQ();
                                                                rxBits = 1;
                                                            }
                                                        }
                                                        if (code.LocalName.Equals(Localization.Messages.aHk()))
                                                        {
                                                            var text = code.GetAttribute(Localization.Messages.aHL());

                                                            pdoLookupStream = new MemoryStream(eniData);
                                                            var reader2 = XmlReader.Create(pdoLookupStream);
                                                            reader2.MoveToContent();
                                                            while (reader2.Read())
                                                            {
                                                                if (reader2.NodeType == XmlNodeType.Element &&
                                                                    reader2.LocalName.Equals(Localization.Messages.aHl()))
                                                                {
                                                                    var subtree2 = reader2.ReadSubtree();
                                                                    while (subtree2.Read())
                                                                    {
                                                                        if (subtree2.LocalName.Equals(Localization.Messages.aDS()) &&
                                                                            subtree2.GetAttribute(Localization.Messages.aAp()) == text)
                                                                        {
                                                                            rxType = subtree2.GetAttribute(Localization.Messages.aHi());
                                                                            rxBits = Convert.ToUInt32(subtree2.GetAttribute(Localization.Messages.aHg()));
                                                                            if (rxType == Localization.Messages.aHJ())
                                                                            {
                                                                                rxType = Localization.Messages.eV();
                                                                            }
                                                                            if (rxType == Localization.Messages.aHj())
                                                                            {
                                                                                rxType = Localization.Messages.et();
                                                                            }
                                                                            if (rxType == Localization.Messages.aHK())
                                                                            {
                                                                                rxType = Localization.Messages.eQ();
                                                                                rxBits = 1;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (code.LocalName.Equals(Localization.Messages.Cb()))
                                                        {
                                                            rxName = LookupName(code.GetAttribute(Localization.Messages.aHM()));
                                                        }
                                                    }
                                                }

                                                AddRxEntry(slot, rxName, rxType, rxBits, max);

                                            }
                                            
                                        }
                                    }
                                    // Lays out the second group's gathered entries against rxCount
                                    // and empties rxEntries.
                                    BuildRxPdo(slot, rxCount);
                                }
                                // Reference form for the second group, following the same steps as
                                // the matching branch of the first group.
                                if (reader.LocalName.Equals(Localization.Messages.aHk()))
                                {
                                    var text = reader.GetAttribute(Localization.Messages.aHL());

                                    pdoLookupStream = new MemoryStream(eniData);
                                    var reader2 = XmlReader.Create(pdoLookupStream);
                                    reader2.MoveToContent();
                                    while (reader2.Read())
                                    {
                                        if (reader2.NodeType == XmlNodeType.Element &&
                                            reader2.LocalName.Equals(Localization.Messages.aHl()))
                                        {
                                            var subtree2 = reader2.ReadSubtree();
                                            while (subtree2.Read())
                                            {
                                                if (subtree2.LocalName.Equals(Localization.Messages.aDS()) &&
                                                    subtree2.GetAttribute(Localization.Messages.aAp()) == text)
                                                {
                                                    var pdoReader = subtree2.ReadSubtree();
                                                    while (pdoReader.Read())
                                                    {
                                                        if (pdoReader.NodeType == XmlNodeType.Element && pdoReader.LocalName.Equals(Localization.Messages.aHH()))
                                                        {
                                                            var max = Convert.ToByte(pdoReader.GetAttribute(Localization.Messages.aHh()));
                                                            var code = pdoReader.ReadSubtree();
                                                            while (code.Read())
                                                            {
                                                                if (code.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (code.LocalName.Equals(Localization.Messages.aHI()))
                                                                    {
                                                                        rxType = code.GetAttribute(Localization.Messages.aHi());
                                                                        rxBits = Convert.ToUInt32(code.GetAttribute(Localization.Messages.aHg()));
                                                                        if (rxType == Localization.Messages.aHJ())
                                                                        {
                                                                            rxType = Localization.Messages.eV();
                                                                        }
                                                                        if (rxType == Localization.Messages.aHj())
                                                                        {
                                                                            rxType = Localization.Messages.et();
                                                                        }
                                                                        if (rxType == Localization.Messages.aHK())
                                                                        {
                                                                            rxType = Localization.Messages.eQ();
                                                                            rxBits = 1;
                                                                        }
                                                                    }
                                                                    if (code.LocalName.Equals(Localization.Messages.Cb()))
                                                                    {
                                                                        rxName = LookupName(code.GetAttribute(Localization.Messages.aHM()));
                                                                    }
                                                                }
                                                            }
                                                            AddRxEntry(slot, rxName, rxType, rxBits, max);
                                                        }
                                                    }
                                                    BuildRxPdo(slot, rxCount);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }    
                        // Converts the time attribute into a 6-bit step count plus a 2-bit range.
                        // The value is divided by 1000, then mapped onto one of four ranges whose
                        // steps are 0.1, 0.4, 1.6 and 6.4. The top of each range gives step 63, so
                        // the count always fits in 6 bits.
                        if (reader.LocalName.Equals(Localization.Messages.aHN()))
                        {
                            var dou = Convert.ToDouble(reader.GetAttribute(Localization.Messages.aHn()));
                            dou /= 1000;
                            // Range 0 example: 2500 becomes 2.5, which is 25 steps, so the byte is
                            // 25. A value of exactly 6.3 takes this branch first.
                            if (dou >= 0 && dou <= 6.3)
                            {
                                dou /= 0.1;
                                timing = Convert.ToByte(dou);
                                timeRange = 0;
                            }
                            else if(dou >= 6.3 && dou <= 31.6)
                            {
                                // Range 1 example: 10000 becomes 10, and (10 - 6.4) / 0.4 = 9
                                // steps, which is packed later as (1 << 6) | 9 = 73.
                                dou = dou - 6.4;
                                dou = dou/0.4;
                                timing = Convert.ToByte(dou);
                                timeRange = 1;
                            }
                            else if(dou >= 32 && dou <= 132.8)
                            {
                                // Range 2 example: 50000 becomes 50, and (50 - 32) / 1.6 = 11.25.
                                // Convert.ToByte rounds that to 11, which is packed as 128 | 11 =
                                // 139.
                                dou -= 32;
                                dou /= 1.6;
                                timing = Convert.ToByte(dou);
                                timeRange = 2;
                            }
                            else if(dou >= 134.4 && dou <= 537.6)
                            {
                                // Range 3 example: 200000 becomes 200, and (200 - 134.4) / 6.4 =
                                // 10.25. That rounds to 10, which is packed as 192 | 10 = 202.
                                dou -= 134.4;
                                dou /= 6.4;
                                timing = Convert.ToByte(dou);
                                timeRange = 3;
                            }
                            // A value that falls in no range, such as 31800 or 600000 (31.8 or 600
                            // after division), leaves timing and timeRange unchanged, so their
                            // previous values are packed again. Both start at 0.
                            timing = (byte)((timeRange << 6) | timing);
                            // modeBit is set to 1 when the attribute matches. It is never reset to
                            // 0, and it feeds both group counts.
                            if (reader.GetAttribute(Localization.Messages.aHO()) == Localization.Messages.kG())
                            {
                                modeBit = 1;
                            }
                        }
                        
                    }
                }
                // Counts are encoded after the whole pass, so a modeBit set by any timing element
                // applies to both groups.
                txCount = EncodeCount(txCount, modeBit);
                rxCount = EncodeCount(rxCount, modeBit);
                // The argument order maps version to Flags, 1 to ResultCode, the packed timing to
                // DataSize, and the two encoded counts to Reserved and Mode.
                WriteInitCommand(index, subIndex, version, 1, timeout, timing, txCount, rxCount, slot);
            }

            /// <summary>
            /// Scans the whole buffer from the start for the first element named by sf whose aAp
            /// attribute equals key, and returns its je attribute. With no match it returns the
            /// fixed Messages.aHo() text. A null key matches an element that lacks the aAp
            /// attribute.
            /// </summary>
            private string LookupName(string key)
            {
                nameLookupStream = new MemoryStream(eniData);

                var reader = XmlReader.Create(nameLookupStream);
                reader.MoveToContent();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName.Equals(Localization.Messages.sf()) && reader.GetAttribute(Localization.Messages.aAp()) == key)
                    {
                        return reader.GetAttribute(Localization.Messages.je());
                    }   
                }
                return Localization.Messages.aHo();
            }

            /// <summary>
            /// Packs the values into a 20-byte record and stores it in the slave's init command
            /// with index 32768 + (slot - 1) * 16 and subindex 1, so slot 2 gives 32784. The edited
            /// command is then passed to EditInitCmd. With no matching command nothing is written
            /// and no error is raised.
            /// </summary>
            public void WriteInitCommand(uint index, uint subIndex, byte flags, byte resultCode, ushort timeout, byte dataSize, byte reserved, byte mode, int slot)
            {
                var serializer = new InitCmdSerializer();
                // Offset, Length and Priority are always 0 here.
                var entry = new InitCmdSerializer.InitCmdData() { Index = index, SubIndex = subIndex, Offset = 0, Length = 0, Priority = 0, Flags = flags, ResultCode = resultCode, Timeout = timeout, DataSize = dataSize, Reserved = reserved, Mode = mode };
                var item = infoSlave.CoeData.InitCmds.FirstOrDefault(x => x.Index == 32768 + (slot - 1) * 16 && x.SubIndex == 1);
                if (item != null)
                {
                    item.Data = serializer.Serialize(entry);
                    infoSlave.CoeData.EditInitCmd(item);
                }
            }

            /// <summary>
            /// Builds one pending entry for the first group. It is kept only when the slave's
            /// Markers list has the item with sequence 6656 + (slot - 1), the same item BuildTxPdo
            /// writes into. Slot 3 looks for 6658.
            /// </summary>
            void AddTxEntry(int slot, string name, string type, uint bits, byte max)
            {
                var mapping = infoSlave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(x => x.Sequence == 6656 + (slot - 1));
                if (mapping != null)
                {
                    var element = new VariableElement();
                    element.Name = name;
                    element.DataType = type;
                    element.BitLength = bits;
                    // The index is 24576 + (slot - 1) * 16, so slot 2 gives 24592. AddByteEntries
                    // uses the same formula for the first group.
                    element.Index = (uint)(24576 + (slot - 1) * 16);

                    txEntries.Add(max, element); //添加到字典
                }
            }

            /// <summary>
            /// Works like AddTxEntry for the second group. The Shapes item has sequence 5632 +
            /// (slot - 1) and the index is 28672 + (slot - 1) * 16, so slot 2 gives 5633 and 28688.
            /// </summary>
            void AddRxEntry(int slot, string name, string type, uint bits, byte max)
            {
                var mapping = infoSlave.GetSlaveContext().EsiInfo.Shapes.FirstOrDefault(x => x.Sequence == 5632 + (slot - 1));
                if (mapping != null)
                {
                    var element = new VariableElement();
                    element.Name = name;
                    element.DataType = type;
                    element.BitLength = bits;
                    element.Index = (uint) (28672 + (slot - 1) * 16);
                    rxEntries.Add(max, element); //添加到字典
                }
            }

            /// <summary>
            /// Turns pending entries into the slot's Markers item, giving them subindexes 1, 2 and
            /// onward in key order. If any entry is neither 1 bit nor a whole number of bytes, the
            /// parsed entries are dropped and nPdo / 8 generic byte entries replace them. Otherwise
            /// each entry is placed at its key, treated as a bit position, with gap entries filling
            /// holes and the tail up to nPdo. txEntries is emptied on every path, even when the
            /// Markers item is missing.
            /// </summary>
            void BuildTxPdo(int slot, uint nPdo)
            {
                uint needCutPdo = 0;
                uint index = 1;

                bool needpadding = false;

                var ogData = infoSlave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(x => x.Sequence == 6656 + (slot - 1));
                if (ogData != null)
                {
                    foreach (var item in txEntries.OrderBy(x => x.Key))
                    {
                        item.Value.SubIndex = (uint?)index;
                        index++;

                        // A 12-bit entry triggers the byte fallback, while 1-bit entries and 8-,
                        // 16- or 32-bit entries do not.
                        if (item.Value.BitLength != 1 && item.Value.BitLength%8 != 0)
                        {
                            needpadding = true;
                        }

                    }

                    if (needpadding)
                    {
                        AddByteEntries(ogData, nPdo, slot, true);
                        txEntries.Clear();
                        return;
                    }

                    // Worked case: keys 0 (16 bits) and 32 (8 bits) with nPdo 48. Key 0 is added
                    // directly, so the running total is 16. Key 32 first gets a 16-bit gap,
                    // bringing the total to 32, then is added, making 40. A tail gap of 8 bits
                    // brings the total to 48.
                    foreach (var item in txEntries.OrderBy(x => x.Key))
                    {
                        // A key below the running total, where entries overlap, gets no gap and is
                        // appended as is.
                        if (item.Key > needCutPdo)
                        {
                            uint needpadd = item.Key - needCutPdo ;
                            AddCantCloseEntry(ogData,needpadd );

                            needCutPdo += needpadd;
                        }

                        // RecomputeWeight follows every Add in this class, so keep the two calls
                        // together.
                        ogData.Items.Add(item.Value);
                        ogData.RecomputeWeight();
                        needCutPdo += item.Value.BitLength;

                    }

                    // If the entries already reach or pass nPdo, no tail gap is added.
                    if (needCutPdo < nPdo)
                    {
                        uint p = nPdo - needCutPdo;
                        AddCantCloseEntry(ogData, p);
                    }
                }
                txEntries.Clear();
            }

            /// <summary>
            /// Applies the same layout rules as BuildTxPdo to rxEntries and the Shapes item with
            /// sequence 5632 + (slot - 1).
            /// </summary>
            void BuildRxPdo(int slot, uint nPdo)
            {
                uint needCutPdo = 0;
                uint index = 1;
                bool needpadding = false;
         
                var ogData = infoSlave.GetSlaveContext().EsiInfo.Shapes.FirstOrDefault(x => x.Sequence == 5632 + (slot - 1));
                if (ogData != null)
                {
                    foreach (var item in rxEntries.OrderBy(x => x.Key))
                    {
                        item.Value.SubIndex = (uint?)index;
                        index++;

                        if(item.Value.BitLength != 1 && item.Value.BitLength % 8 !=0)
                        {
                            needpadding = true;  
                        }  
                    }

                    if(needpadding)
                    {
                        AddByteEntries(ogData, nPdo, slot, false);
                        rxEntries.Clear();
                        return;
                    }

                    foreach (var item in rxEntries.OrderBy(x => x.Key))
                    {
                        if (item.Key > needCutPdo)
                        {
                            uint needpadd = item.Key - needCutPdo;
                            AddCantCloseEntry(ogData, needpadd);
                            needCutPdo += needpadd;
                        }

                        ogData.Items.Add(item.Value);
                        ogData.RecomputeWeight();
                        needCutPdo += item.Value.BitLength;
                    }

                    if (needCutPdo < nPdo)
                    {
                        uint p = nPdo - needCutPdo;
                        AddCantCloseEntry(ogData, p);
                    }
                }
                rxEntries.Clear();
            }

            /// <summary>
            /// Adds an entry with no name and no type, of the given bit length, with index,
            /// subindex and bit offset all 0. It is used only to fill space between or after mapped
            /// entries.
            /// </summary>
            void AddCantCloseEntry(ProcessVariable otData,uint padding)
            {
                var item = new VariableElement();
                item.Index = 0u;
                item.SubIndex = (uint?)0;
                item.BitLength = padding;
                item.Name = (string)null;
                item.DataType = (string)null;
                item.BitOffset = 0u;
                otData.Items.Add(item);
                otData.RecomputeWeight();
            }

            /// <summary>
            /// Fills a group with nPdo / 8 byte entries, each 8 bits long, with subindexes from 1
            /// upward. Integer division drops leftover bits, so nPdo 20 gives two entries and nPdo
            /// below 8 gives none. A true flag selects the first group's index formula and false
            /// selects the second's.
            /// </summary>
            void AddByteEntries(ProcessVariable otData, uint nPdo, int slot, bool flag)
            {

                for (uint index = 0; index < nPdo / 8; index++)
                {
                    var item =
                        new VariableElement();
                    // The name is built as Messages.aHP() + index + Messages.Fw(). Here index
                    // counts from 0, while the subindex counts from 1.
                    item.Name = Localization.Messages.aHP() + index + Localization.Messages.Fw();
                    item.DataType = Localization.Messages.er();
                    item.BitLength = 8u;
                    item.SubIndex = (uint?)(index + 1);
                    if (flag)
                        item.Index = (uint)(24576 + (slot - 1) * 16);
                    else
                        item.Index = (uint)(28672 + (slot - 1) * 16);

                    otData.Items.Add(item);
                    otData.RecomputeWeight();
                }

            }

            /// <summary>
            /// Packs a group count with modeBit in bit 6. Counts 1..16 keep their value, so 8 with
            /// modeBit 1 gives 64 | 8 = 72. Above 16, bit 7 is set and the low bits hold n / 8 - 1,
            /// which is at most 30. For example, 32 gives 3, so the result is 0x83 = 131, or 0xC3 =
            /// 195 with modeBit 1. A count of 0 stays 0 and ignores modeBit.
            /// </summary>
            byte EncodeCount(byte n, byte modeBit)
            {
                if (n != 0 && n <= 16)
                {
                    n = (byte)((modeBit << 6) | n);   
                }
                else if (n != 0 && n > 16)
                {
                    // Integer division means 20 and 23 both give 1, so counts that are not
                    // multiples of 8 lose their remainder.
                    var count2 = (byte)(n / 8 - 1);
                    // Shift binds tighter than |, so this is 0x80 | (modeBit << 6).
                    n = (byte)(0x80 | modeBit << 6);
                    n += count2;
                }
                return n;
            }

            /// <summary>
            /// For each element named by Hq, takes its aHM attribute and rescans the whole buffer
            /// for aHp elements. Inside those, each sf descendant whose aAp attribute equals that
            /// value adds its je attribute to the list. A name can appear more than once. The
            /// method returns the instance's own list, not a copy.
            /// </summary>
            public List<string> CollectGroupNames()
            {
                groupStream = new MemoryStream(eniData);
                var reader = XmlReader.Create(groupStream);
                reader.MoveToContent();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName.Equals(Localization.Messages.Hq()))
                    {
                        groupName = reader.GetAttribute(Localization.Messages.aHM());
                        // A new stream for each outer match restarts the inner scan at the first
                        // byte, so the work grows with the number of outer matches times the
                        // buffer size.
                        groupEntryStream = new MemoryStream(eniData);
                        var r1 = XmlReader.Create(groupEntryStream);
                        r1.MoveToContent();
                        while (r1.Read())
                        {
                            if (r1.NodeType == XmlNodeType.Element && r1.LocalName.Equals(Localization.Messages.aHp()))
                            {
                                var r2 = r1.ReadSubtree();
                                while (r2.Read())
                                {
                                    if (r2.LocalName.Equals(Localization.Messages.sf()))
                                    {
                                        if (groupName == r2.GetAttribute(Localization.Messages.aAp()))
                                        {
                                            groupNames.Add(r2.GetAttribute(Localization.Messages.je()));
                                        }
                                    }

                                }
                            }
                        }

                    }
                }
                return groupNames;
            }
        }
    }
}
