/*
 * Mirrors the project's trace monitor subscriptions as a list of VariableRecord entries. Refresh
 * rebuilds Entries from the subscriptions, copying each name, bit size, data type and bit offset.
 * The add, rename, move, remove and clear methods edit the subscription list itself and mark the
 * project changed. They leave Entries alone, so Entries matches the subscriptions again only after
 * the next Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Outline;

namespace App.Engine
{
    internal class ProcessDataList
    {
        public ConfigHandle Project { get; protected set; }

        public List<VariableRecord> Entries { get; protected set; }
        private ProcessDataList(ConfigHandle config)
        {
            this.Project = config;
            this.Entries = new List<VariableRecord>();
        }

        public static ProcessDataList Create(ConfigHandle config)
        {
            // Create returns null instead of a list when this check returns true, so callers must
            // test the result.
            if (EcResources.Logger.InternalError.AssertArgument( config != null, Localization.Messages.oA())) 
            {
                return null;
            }
            return new ProcessDataList(config);
        }

        public bool Refresh()
        {
            // Entries is emptied first so that repeated refreshes do not pile up old rows.
            Entries.Clear();
            foreach (Tracing.VariableRecord device in Project.GetTrace().GetMonitorSubscriptions())
            {
                List<VariableRecord> entries = Entries;
                VariableRecord record = new VariableRecord();
                record.Name = device.Name;
                record.Size = device.BitSize;
                record.Description = device.DataType;
                record.Offset = device.BitOffset;
                entries.Add(record);
            }
            return true;
        }

        public bool AddItem(VariableRecord record)
        {
            // Offset is not copied, so the new subscription keeps the bit offset a fresh
            // Tracing.VariableRecord starts with, and Description becomes its DataType.
            List<Tracing.VariableRecord> items = Project.GetTrace().GetMonitorSubscriptions();
            Tracing.VariableRecord item = new Tracing.VariableRecord();
            item.Name = record.Name;
            item.BitSize = record.Size;
            item.DataType = record.Description;
            items.Add(item);
            Project.SetChanged();
            return true;
        }

        public bool RenameItem(int index, string name)
        {
            // An index outside the list makes the list indexer throw ArgumentOutOfRangeException.
            Project.GetTrace().GetMonitorSubscriptions()[index].Name = name;
            Project.SetChanged();
            return true;
        }

        /// <summary>
        /// index2 is an offset, not a second index: the item at index1 is swapped with the one at
        /// index1 + index2, so index1 3 and index2 -1 swaps items 3 and 2. With check_only set
        /// nothing moves and only that target position is tested, so 4 + 1 in a list of 5 gives
        /// false.
        /// </summary>
        public bool MoveItem(int index1, int index2, bool check_only = false)
        {
            if (check_only)
            {
                if ((index1 + index2 < 0) || (index1 + index2 >= Project.GetTrace().GetMonitorSubscriptions().Count))
                    return false;
                return true;
            }

            Tracing.VariableRecord x = Project.GetTrace().GetMonitorSubscriptions()[index1];
            Project.GetTrace().GetMonitorSubscriptions()[index1] = Project.GetTrace().GetMonitorSubscriptions()[index1 + index2];
            Project.GetTrace().GetMonitorSubscriptions()[index1 + index2] = x;
            Project.SetChanged();
            return true;
        }

        public bool RemoveItem(int index)
        {
            Project.GetTrace().GetMonitorSubscriptions().Remove(Project.GetTrace().GetMonitorSubscriptions()[index]);
            Project.SetChanged();
            return true;
        }

        public bool ClearItems()
        {
            // Project.SetChanged() runs only when something was removed, so clearing an empty list leaves
            // the project untouched.
            if (Project.GetTrace().GetMonitorSubscriptions().Count > 0)
            {
                Project.GetTrace().GetMonitorSubscriptions().Clear();
                Project.SetChanged();
            }
            return true;
        }

        public class VariableRecord
        {
            public string Name { get; set; }
            public uint Offset { get; set; }
            public uint Size { get; set; }
            public string Description { get; set; }
        }
    }
}
