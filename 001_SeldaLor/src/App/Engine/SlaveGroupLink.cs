/*
 * Holds one SlaveSlot per unit of every grid in the slave's filter sections and tracks which slots
 * carry a Setting, that is, a named Binding. Insert, clear and move keep the slave context's
 * placements in step with the slots and can report old-to-new slot indices in a map the caller
 * supplies. Positions passed in are 1-based and map to list entry pos - 1. CollectRecords saves
 * bound slots as Placement records, and ApplyRecords rebuilds settings from such records by
 * matching them against a SlaveCopyState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcResources.Logger;

using EcEniEngine;
using App.Diagnostics;
using App.Engine.Codec;

namespace App.Engine
{
    class SlaveGroupLink : List<SlaveSlot>
    {
        private readonly EcEniSlave slave_;

        #region Contruction and Initialization
        public SlaveGroupLink(EcEniSlave slave)
        {
            if (InternalError.AssertArgument(slave != null, Localization.Messages.SlaveMustNotBeNull()))
            {
                return;
            }

            slave_ = slave;

            initialize(slave_.GetSlaveContext().EsiInfo.Filters);
        }

        void AddSlot(SlaveSlot slot)
        {
            Add(slot);
        }

        void initialize(Section sections)
        {
            // initial check
            if (InternalError.AssertArgument(sections != null && sections.Count > 0, (string)null))
            {
                return;
            }

            // creates a slot item for each slot of each grid
            uint counter = 1;
            foreach (Grid grid in sections)
            {
                for (uint i = 0; i < grid.Quantity; i++)
                {
                    AddSlot(new SlaveSlot(slave_, counter++, grid));
                }
            }
        }
        #endregion

        // methods of the list for managing set/unset bindings

        public bool InsertBinding(uint pos, Binding binding, string name, bool shift = false, Dictionary<uint, uint> movedIndices = null)
        {
            if (shift)
            {
                // With shift, the loop walks from the last slot down to position pos and moves
                // each bound predecessor, along with its placement, one slot later, which leaves
                // pos free. Walking downward means each setting lands in a slot that has already
                // been emptied. For example, with pos 2 and Count 4, slot 3 moves to 4 and then
                // slot 2 moves to 3.
                for (int i = Count - 1; i > pos - 1; i--)
                {
                    if (this[i - 1].GetSetting() != null)
                    {
                        slave_.GetSlaveContext().Placements.MovePlacement(this[i - 1].GetIndex(), this[i].GetIndex());
                        if (movedIndices != null && this[i - 1].GetSetting() != null)
                        {
                            movedIndices[this[i - 1].GetIndex()] = this[i].GetIndex();
                        }
                        this[i].SetSetting(this[i - 1].GetSetting());
                        this[i - 1].SetSetting(null);
                    }
                }
                return AssignBinding(pos, binding, name);
            }
            return AssignBinding(pos, binding, name);
        }

        bool AssignBinding(uint pos, Binding binding, string name)
        {
            // A position outside 1..Count or a null binding assigns nothing and returns false.
            // Placements are not touched in this method.
            bool ret = (1 <= pos) && (pos <= Count) && binding != null;

            if (ret)
            {
                int i = 0;
                string sStatus;
                bool inUse;
                // Generates a default name from the caption numbered bound-count + i, raising i
                // until no existing setting name starts with that caption. With two slots bound it
                // tries 3 first, then 4 if some name begins with caption 3. The binding's label is
                // appended afterwards, and a non-null name argument replaces the whole result.
                do
                {
                    sStatus = String.Format(Localization.Messages.SettingCaptionFormat(), CountBoundSlots() + ++i);
                    inUse = false;
                    foreach (SlaveSlot item in this)
                    {
                        if (item.GetSetting() != null && item.GetSetting().GetName().StartsWith(sStatus))
                        {
                            // sStatus already in use
                            inUse = true;
                            break;
                        }
                    }
                }
                while (inUse);

                sStatus += String.Format(Localization.Messages.BindingSuffixFormat(), binding.GetLabel());

                // Any setting already at this position is replaced.
                SlaveSlot item2 = this[(int)pos - 1];
                Setting setting = new Setting();
                setting.SetName(name ?? sStatus);
                setting.SetBinding(binding);
                item2.SetSetting(setting);
            }

            return ret;
        }

        uint CountBoundSlots()
        {
            uint count = 0;
            foreach (SlaveSlot slot in this)
            {
                if (slot.HasSetting())
                {
                    count++;
                }
            }
            return count;
        }

        public bool ClearBinding(uint pos, bool shift = false, Dictionary<uint, uint> movedIndices = null)
        {
            bool ret = (1 <= pos) && (pos <= Count);

            if (ret)
            {
                this[(int)pos - 1].SetSetting(null);
                slave_.GetSlaveContext().Placements.RemovePlacement(pos);
                if (shift)
                {
                    // With shift, every later bound setting is pulled one slot earlier together
                    // with its placement. For example, pos 2 with Count 4 moves slot 3 to 2, then
                    // slot 4 to 3.
                    for (int i = (int)pos - 1; i < Count - 1; i++)
                    {
                        if (this[i + 1].GetSetting() != null)
                        {
                            slave_.GetSlaveContext().Placements.MovePlacement(this[i + 1].GetIndex(), this[i].GetIndex());
                            this[i].SetSetting(this[i + 1].GetSetting());
                            this[i + 1].SetSetting(null);
                            if (movedIndices != null)
                            {
                                movedIndices[this[i + 1].GetIndex()] = this[i].GetIndex();
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public bool MoveBinding(SlaveSlot source, SlaveSlot target, Dictionary<uint, uint> movedIndices)
        {
            if (InternalError.AssertArgument(source != null, Localization.Messages.SourceSlotMustNotBeNull()))
            {
                return false;
            }
            if (InternalError.AssertArgument(target != null, Localization.Messages.TargetSlotMustNotBeNull()))
            {
                return false;
            }
            if (InternalError.AssertArgument(movedIndices != null, Localization.Messages.IndexMapMustNotBeNull()))
            {
                return false;
            }

            // Dictionary.Add throws if the source index is already in the map. The name falls back
            // to the default label, and an empty label is passed on as null so that AssignBinding
            // generates a name.
            movedIndices.Add(source.GetIndex(), target.GetIndex());
            slave_.GetSlaveContext().Placements.MovePlacement(source.GetIndex(), target.GetIndex());

            string name = Localization.Messages.DefaultLabel();
            Placement placement = slave_.GetSlaveContext().Placements.FirstOrDefault(p => p.Id == source.GetIndex());
            if (placement != null)
            {
                name = placement.Label;
            }

            // The source must carry a setting. The insert does not shift. If it fails, false is
            // returned after the placement move and the map entry have already been made, and the
            // source keeps its setting.
            if (!InsertBinding(target.GetIndex(), source.GetSetting().GetBinding(), String.IsNullOrEmpty(name) ? null : name, false, null))
            {
                return false;
            }

            source.SetSetting(null);
            return true;
        }

        /// <summary>
        /// Returns the 0-based list position of the last bound slot, or -1 when no slot is bound.
        /// </summary>
        public int FindLastBoundIndex()
        {
            int last = -1;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].HasSetting())
                {
                    last = i;
                    break;
                }
            }
            return last;
        }

        public void CollectRecords(List<Placement> records)
        {
            if (InternalError.AssertArgument(records != null, (string)null))
            {
                return;
            }

            // Appends one record per bound slot, in slot order, holding its index, grid, item and
            // setting name. Entries already in the list are kept.
            IEnumerable<Placement> boundRecords = from SlaveSlot slot in this
                                                  where slot.HasSetting()
                                                  select new Placement(slot.GetIndex(), slot.GetGroup(), slot.GetSetting().GetBinding().GetItem(), slot.GetSetting().GetName());
            records.AddRange(boundRecords);
        }

        public void ApplyRecords(List<Placement> records, SlaveCopyState state)
        {
            // A null or empty record list leaves the current settings untouched. Otherwise every
            // setting is cleared before the records are applied.
            if (records == null || records.Count <= 0)
            {
                return;
            }

            foreach (SlaveSlot slot in this)
            {
                slot.SetSetting(null);
            }

            foreach (Placement record in records)
            {
                if (record != null && record.Id <= Count)
                {
                    // Each record binds the first candidate whose item has the same id and is the
                    // same object, and it uses the record's label as the name. A record with Id 0
                    // fails AssignBinding's range check and binds nothing.
                    foreach (Binding binding in from list in state
                                                from candidate in list
                                                where candidate.GetItem().GetId() == record.Slot.GetId()
                                                      && ReferenceEquals(record.Slot, candidate.GetItem())
                                                select candidate)
                    {
                        AssignBinding(record.Id, binding, record.Label);
                        break;
                    }
                }
            }
        }
    }
}
