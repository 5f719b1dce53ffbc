/*
 * Represents one numbered slot of a grid on a slave, holding its payload, its display name and the
 * Setting bound to it, if any. The constructor derives the payload and name from the grid and from
 * the tag entry that shares the grid's key. The slot's data and description come from its
 * setting's binding.
 */
using System;
using System.Linq;

using EcResources.Logger;
using EcEniEngine;
using App.Engine.Codec;

namespace App.Engine
{
    class SlaveSlot
    {
        private Grid group_;
        private EcEniSlave slave_;
        private string name_;
        private uint index_;
        private Setting setting_;
        private byte[] payload_;

        internal Grid GetGroup() { return group_; }
        internal void SetGroup(Grid value) { group_ = value; }

        public EcEniSlave GetSlave() { return slave_; }
        private void SetSlave(EcEniSlave value) { slave_ = value; }

        public string GetName() { return name_; }
        public void SetName(string value) { name_ = value; }

        public uint GetIndex() { return index_; }
        internal void SetIndex(uint value) { index_ = value; }

        public bool HasSetting() { return GetSetting() != null; }

        // the setting bound to this slot
        public Setting GetSetting() { return setting_; }
        internal void SetSetting(Setting value) { setting_ = value; }

        public string GetDescription()
        {
            // Combines the setting name with its binding's comment. An unbound slot gives an empty
            // string.
            if (HasSetting())
            {
                return String.Format(Localization.Messages.SettingDescriptionFormat(), GetSetting().GetName(), GetSetting().GetBinding().GetComment());
            }
            return String.Empty;
        }

        public byte[] GetBindingData()
        {
            if (HasSetting())
            {
                // Data comes from the binding's ResolveData, so the item's default data takes
                // precedence over section data. An unbound slot gives null.
                return GetSetting().GetBinding().ResolveData();
            }
            return null;
        }

        public byte[] GetPayload() { return payload_; }
        public void SetPayload(byte[] value) { payload_ = value; }

        // construction
        public SlaveSlot(EcEniSlave slave, uint index, Grid group)
        {
            // check param
            if (InternalError.AssertArgument(slave != null, (string)null))
            {
                return;
            }
            if (InternalError.AssertArgument(group != null, (string)null))
            {
                return;
            }

            // If an assertion stops construction, slave, group and payload stay null, and
            // MatchesItem then meets its own group check.
            SetSlave(slave);
            SetGroup(group);
            SetIndex(index);
            // The payload starts as the grid's default and is overridden by the tag entry's
            // payload when that payload is non-null. The name works the same way: the grid name is
            // used, or the unnamed caption if it is empty, and the entry's name replaces it when
            // that name is non-empty.
            SetPayload(group.GetDefaultPayload());

            string groupName = !String.IsNullOrEmpty(group.GetName()) ? group.GetName() : Localization.Messages.UnnamedGroup();
            GridEntry entry = group.GetSection().Tags.FirstOrDefault(e => e.GetKey() == group.GetKey());
            if (entry != null)
            {
                if (!String.IsNullOrEmpty(entry.GetName()))
                {
                    groupName = entry.GetName();
                }
                if (entry.GetPayload() != null)
                {
                    SetPayload(entry.GetPayload());
                }
            }

            SetName(String.Format(Localization.Messages.SlotNameFormat(), index, groupName));
        }

        public bool MatchesItem(SlotDefinition item)
        {
            if (InternalError.Assert(GetGroup() != null, (string)null))
            {
                return false;
            }
            return GetGroup().Matches(item);
        }
    }
}
