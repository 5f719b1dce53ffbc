using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System;

namespace App.Outline
{
    // Provides an editor for the SERIES element
    internal class RecordSet
    {
        public const UInt16 TypeMask = 0x7000; // Bit mask for the group bits of a variable address.

        private App.Engine.Codec.ValueConverter source; // The parent node
        private List<Slaves.Core.Record> records; // A list of commands to set the SERIES element data

        public App.Engine.Codec.ValueConverter Source()
        {
            return source;
        }

        public void Source(App.Engine.Codec.ValueConverter value)
        {
            source = value;
        }

        public List<Slaves.Core.Record> Records()
        {
            return records;
        }

        public void Records(List<Slaves.Core.Record> value)
        {
            records = value;
        }

        public RecordSet(App.Engine.Codec.ValueConverter value)
        {
            Source(value);
            Records(new List<Slaves.Core.Record>());
        }

        // Creates a list of commands to set the SERIES element data
        public void Build()
        {
            // The records are rebuilt from scratch on every call. Reset records come first, then
            // primary variables, then secondary variables, then the queued init commands.
            App.Diagnostics.CommandQueue queue = Source().Node().Configuration;

            Records().Clear();

            AddResetRecords();
            AddVariableRecords(Records(), queue.TxPdos);
            AddVariableRecords(Records(), queue.RxPdos);
            //      Commands to set series items
            if (queue.InitCommands != null)
            {
                foreach (App.Engine.Models.InitCmdRecord command in queue.InitCommands)
                {
                    Slaves.Core.Record record = new Slaves.Core.Record(command);

                    record.Kind(RecordKind.Fragment); //Fragment Type
                    record.Category(RecordCategory.Response);//Command reference returned with response

                    // Commands 1 and 2 get their payload replaced by the low 16 bits of the
                    // configured address, stored little-endian. The higher address bits are
                    // dropped.
                    if (command.Priority() == 1 || command.Priority() == 2)
                    {
                        UInt32 address = Source().Node().Project.Master.BaseCycleTime;
                        // The payload is set on the shared command object, so the record created
                        // above also sees it.
                        command.SetPayload(new byte[] { (byte)(address), (byte)(address >> 8) });
                    }

                    Records().Add(record);
                }
            }
        }

        // Adds a reset command for every entry.
        private void AddResetRecords()
        {
            // One reset record is added for each entry, with indices counting up from 0. If
            // EntryCount is 0, nothing is added.
            for (UInt32 index = 0; index < Source().Flags(); index++)
            {
                Slaves.Core.Record record;

                App.Engine.Models.InitCmdRecord command = new App.Engine.Models.InitCmdRecord();

                command.SetPosition(index); // SLIST index
                command.SetPages(new List<Topology.BlockKind>() { Topology.BlockKind.Block2 }); // Point to be set
                command.SetPriority(15); // PARAMETER_ID
                // The same two-byte payload is used for every entry.
                command.SetPayload(new byte[] { 0x07, 0x00 }); // Value to be set
                command.SetLabel(Localization.Messages.ResetLabel()); // Opcode to set the SPREAD_ID
                command.SetActive(true);

                Slaves.Core.Record newRecord = new Slaves.Core.Record(command);

                newRecord.Enabled(true);
                newRecord.Index(Source().Node().Configuration.CurrentIndex());
                newRecord.Kind(RecordKind.Fragment); //Fragment Type
                newRecord.Category(RecordCategory.Response);//Command reference returned with response

                record = newRecord;

                Records().Add(record);
            }
        }

        private void AddVariableRecord(List<Slaves.Core.Record> list, App.Engine.Codec.ProcessVariable variable)
        {
            ExcludeFilter filter = new ExcludeFilter();

            // The mask clears bits 12 to 14, the same bits as TypeMask, and keeps the rest as the
            // parameter. For example, address 0x3123 gives parameter 0x0123.
            UInt16 parameter = (UInt16)(variable.Sequence & 0xffffffffffff8fff);
            // The group is bits 12 to 14 shifted down, so it ranges from 0 to 7. For example,
            // address 0x3123 gives group 3.
            byte group = (byte)((variable.Sequence & 0x7000) >> 12);

            // Elements whose TypeId equals this value are left out of the payload. Write variables
            // skip type 135 and read variables skip type 134.
            filter.ExcludedType = (variable.Kind == App.Engine.Codec.Region.Second) ? (UInt16)135 : (UInt16)134;

            UInt32 activeCount = (UInt32)variable.Items.Count(filter.IsNotExcluded); // Number of active modules

            // The first four bytes hold the size twice, and each active element adds two bytes.
            // For example, three active elements give 4 + 6 = 10 bytes.
            UInt32 length = 4 + (activeCount * 0x2); // DATA Length

            App.Engine.Models.InitCmdRecord command = new App.Engine.Models.InitCmdRecord();

            command.SetPosition(group); // Group ID
            command.SetPages(new List<Topology.BlockKind>() { Topology.BlockKind.Block2 }); // Point ID
            command.SetPriority(parameter); // PARAMETER_ID
            // The array is allocated at its final length here and filled in below, after the
            // record is created.
            command.SetPayload(new byte[length]); // UINT32 to be set or read

            command.SetLabel((variable.Kind == App.Engine.Codec.Region.Second) ? Localization.Messages.WriteLabel() : Localization.Messages.ReadLabel()); // SDO_WRITE / SDO_READ
            command.SetActive(true);

            Slaves.Core.Record record = new Slaves.Core.Record(command);

            record.Enabled(true);
            record.Index(Source().Node().Configuration.CurrentIndex());
            record.Kind(RecordKind.Fragment); //Fragment Type
            record.Category(RecordCategory.Response);//Command reference returned with response

            // The record holds the same command object, so the payload written below still reaches
            // the record added to the list.
            list.Add(record);

            // The size counts only the element bytes, not the four header bytes. It is cut to 16
            // bits.
            UInt16 size = (UInt16)(activeCount * 0x2);

            command.Address()[0] = (byte)size; // UINT32 to be set or read
            command.Address()[1] = (byte)(size >> 8); // UINT32 to be set or read
            // Bytes 2 and 3 repeat bytes 0 and 1, so the same little-endian size appears twice.
            command.Address()[2] = command.Address()[0]; // UINT32 to be set or read
            command.Address()[3] = command.Address()[1]; // UINT32 to be set or read

            UInt32 position = 0;

            foreach (App.Engine.Codec.VariableElement element in variable.Items)
            {
                // This uses the same test as ExcludeFilter.IsNotExcluded, so position never passes
                // activeCount and every write stays inside the payload.
                if (element.Index != filter.ExcludedType) // If this point is active
                {
                    // Each active TypeId is stored as two little-endian bytes, starting after the
                    // four-byte header.
                    command.Address()[((int)position * 0x2) + 4] = (byte)element.Index;
                    command.Address()[((int)position * 0x2) + 5] = (byte)(element.Index >> 8);
                    position++;
                }
            }
        }

        private void AddVariableRecords(List<Slaves.Core.Record> list, IEnumerable<App.Engine.Codec.ProcessVariable> variables)
        {
            foreach (App.Engine.Codec.ProcessVariable variable in variables)
            {
                // Excluded variables produce no record at all.
                if (variable.IsEnabled)
                {
                    AddVariableRecord(list, variable);
                }
            }
        }

        // Writes the commands to an XML file.
        public void WriteXml(XmlWriter writer)
        {
            // With no records, nothing is written, not even the enclosing element.
            if (Records() == null || Records().Count == 0)
            {
                return;
            }

            // In offline mode the whole section is left out of the file.
            if (Source().Node().Project.Master.IsOffline)  // If offline mode
            {
                return;
            }

            writer.WriteStartElement(Localization.Messages.RecordsElement());

            if (Records() != null)
            {
                if (Records().Count != 0)
                {
                    // The list element is opened and closed under the same count test, so the
                    // start and end calls stay paired.
                    writer.WriteStartElement(Localization.Messages.RecordListElement());
                }

                foreach (Slaves.Core.Record record in Records())
                {
                    record.WriteXml(writer);
                }

                if (Records().Count != 0)
                {
                    writer.WriteEndElement(); 
                }
            }

            writer.WriteEndElement();
        }

        // A class to pass a variable to a delegate
        private sealed class ExcludeFilter
        {
            public UInt16 ExcludedType; // Inactive point

            internal bool IsNotExcluded(App.Engine.Codec.VariableElement element)
            {
                return element.Index != ExcludedType;
            }
        }
    }
}
