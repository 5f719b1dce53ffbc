/*
 * Describes one timing channel of a ChannelGroup: a label and notes, two flag bytes, four groups
 * of limit and value settings, and a list of TimingItem slots that each hold tagged levels.
 * FromXml reads these from XML, reporting any value that a parser returns as its MaxValue sentinel
 * through EniFileWriter.ReportError and then carrying on. WriteXml writes the same elements back
 * in the same order. Every property setter except those of Owner, Label and Notes calls
 * Owner.NotifyChanged, so Owner must be non-null before any of them runs. FindValue and
 * HasMatchingLevel search a level list for a ProcessVariable's Sequence.
 */
namespace App.Engine
{
    using System;
    using System.Collections.Generic;
    using App.Engine.Codec;
    using EcResources;
    using Logger = EcResources.Logger;
    using Localization;
    using Topology;

    internal class SyncTimingEntry
    {
        #region Fields

        /// <summary>
        /// Low byte of the combined flag value; bit 4 (16) backs IsReadOnly and bit 5 (32) backs
        /// IsSystem.
        /// </summary>
        private byte optionFlags;
        /// <summary>
        /// High byte of the combined flag value; bits 0, 1 and 2 back IsPrimary, IsLocked and
        /// IsHidden.
        /// </summary>
        private byte modeFlags;
        /// <summary>
        /// The nullable limits are read from an optional attribute and stay null when it is absent;
        /// WriteXml passes them to EniFileWriter.WriteAttribute as they are.
        /// </summary>
        private int? lowLimit;
        /// <summary>
        /// Weight and Lifetime come from element text parsed as unsigned values, so uint.MaxValue
        /// marks a parse failure on read.
        /// </summary>
        private uint weight;
        private int? highLimit;
        private bool enabled;
        private int priority;
        private int? cutoff;
        private uint lifetime;
        private int? ceiling;
        private bool active;
        private int rank;
        private List<TimingItem> slots;
        private ChannelGroup owner;
        private string label;
        private string notes;

        #endregion

        #region Methods

        public ChannelGroup Owner
        {
            get
            {
                return this.owner;
            }
            set
            {
                this.owner = value;
            }
        }

        public string Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }

        public string Notes
        {
            get
            {
                return this.notes;
            }
            set
            {
                this.notes = value;
            }
        }

        public byte OptionFlags
        {
            get
            {
                return this.optionFlags;
            }
            set
            {
                this.optionFlags = value;
                this.Owner.NotifyChanged();
            }
        }

        public byte ModeFlags
        {
            get
            {
                return this.modeFlags;
            }
            set
            {
                this.modeFlags = value;
                this.Owner.NotifyChanged();
            }
        }

        public int? LowLimit
        {
            get
            {
                return this.lowLimit;
            }
            set
            {
                this.lowLimit = value;
                this.Owner.NotifyChanged();
            }
        }

        public uint Weight
        {
            get
            {
                return this.weight;
            }
            set
            {
                this.weight = value;
                this.Owner.NotifyChanged();
            }
        }

        public int? HighLimit
        {
            get
            {
                return this.highLimit;
            }
            set
            {
                this.highLimit = value;
                this.Owner.NotifyChanged();
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
                this.Owner.NotifyChanged();
            }
        }

        public int Priority
        {
            get
            {
                return this.priority;
            }
            set
            {
                this.priority = value;
                this.Owner.NotifyChanged();
            }
        }

        public int? Cutoff
        {
            get
            {
                return this.cutoff;
            }
            set
            {
                this.cutoff = value;
                this.Owner.NotifyChanged();
            }
        }

        public uint Lifetime
        {
            get
            {
                return this.lifetime;
            }
            set
            {
                this.lifetime = value;
                this.Owner.NotifyChanged();
            }
        }

        public int? Ceiling
        {
            get
            {
                return this.ceiling;
            }
            set
            {
                this.ceiling = value;
                this.Owner.NotifyChanged();
            }
        }

        public bool Active
        {
            get
            {
                return this.active;
            }
            set
            {
                this.active = value;
                this.Owner.NotifyChanged();
            }
        }

        public int Rank
        {
            get
            {
                return this.rank;
            }
            set
            {
                this.rank = value;
                this.Owner.NotifyChanged();
            }
        }

        public List<TimingItem> Slots
        {
            get
            {
                return this.slots;
            }
            set
            {
                this.slots = value;
                this.Owner.NotifyChanged();
            }
        }

        /// <summary>
        /// Bit 0 of ModeFlags. The setter goes through ModeFlags, so it notifies the owner; for
        /// example, clearing it when ModeFlags is 5 leaves 4.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                return ((this.ModeFlags & 1) != 0);
            }
            set
            {
                if (value)
                {
                    this.ModeFlags = (byte)(this.ModeFlags | 1);
                }
                else
                {
                    this.ModeFlags = (byte)(this.ModeFlags & (~1));
                }
            }
        }

        /// <summary>
        /// Bit 1 of ModeFlags, set and cleared the same way as IsPrimary.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return ((this.ModeFlags & 2) != 0);
            }
            set
            {
                if (value)
                {
                    this.ModeFlags = (byte)(this.ModeFlags | 2);
                }
                else
                {
                    this.ModeFlags = (byte)(this.ModeFlags & (~2));
                }
            }
        }

        /// <summary>
        /// Bit 2 of ModeFlags; with ModeFlags 3, setting it gives 7.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return ((this.ModeFlags & 4) != 0);
            }
            set
            {
                if (value)
                {
                    this.ModeFlags = (byte)(this.ModeFlags | 4);
                }
                else
                {
                    this.ModeFlags = (byte)(this.ModeFlags & (~4));
                }
            }
        }

        /// <summary>
        /// Bit 4 (16) of OptionFlags; clearing it when OptionFlags is 0x30 leaves 0x20.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return ((this.OptionFlags & 16) != 0);
            }
            set
            {
                if (value)
                {
                    this.OptionFlags = (byte)(this.OptionFlags | 16);
                }
                else
                {
                    this.OptionFlags = (byte)(this.OptionFlags & (~16));
                }
            }
        }

        /// <summary>
        /// Bit 5 (32) of OptionFlags, set and cleared the same way as IsReadOnly.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                return ((this.OptionFlags & 32) != 0);
            }
            set
            {
                if (value)
                {
                    this.OptionFlags = (byte)(this.OptionFlags | 32);
                }
                else
                {
                    this.OptionFlags = (byte)(this.OptionFlags & (~32));
                }
            }
        }

        public string DisplayLabel
        {
            get
            {
                // Label must be non-null here, since Equals is called on it. A label equal to
                // Messages.Cn() is shown alone; any other label is joined to Notes with the
                // Messages.Mv() text between them.
                if (this.Label.Equals(Messages.Cn()))
                {
                    return this.Label;
                }
                else
                {
                    return (this.Label + Messages.Mv()) + this.Notes;
                }
            }
        }

        /// <summary>
        /// Owner is assigned first because the notifying setters need it. slots is written to the
        /// field directly, so construction raises no change notification.
        /// </summary>
        public SyncTimingEntry(ChannelGroup aa)
        {
            this.Owner = aa;
            this.slots = new List<TimingItem>();
        }

        /// <summary>
        /// Returns the first non-null Value among levels whose Tag equals the variable's Sequence.
        /// A matching level with no value is skipped and the search continues, and null comes back
        /// when nothing fits or when AssertArgument returns true for either argument check.
        /// </summary>
        public static int? FindValue(List<TimingItem.Level> aa, ProcessVariable ab)
        {
            if (Logger.InternalError.AssertArgument(aa != null, Messages.qx()))
            {
                return null;
            }
            if (Logger.InternalError.AssertArgument(ab != null, Messages.qY()))
            {
                return null;
            }
            foreach (TimingItem.Level level in aa)
            {
                if (level.Tag == ab.Sequence)
                {
                    if (level.Value.HasValue)
                    {
                        return level.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike FindValue, this counts a level whose Tag matches as found even when its Value is
        /// null.
        /// </summary>
        public static bool HasMatchingLevel(List<TimingItem.Level> aa, ProcessVariable ab)
        {
            if (Logger.InternalError.AssertArgument(aa != null, Messages.qx()))
            {
                return false;
            }
            if (Logger.InternalError.AssertArgument(ab != null, Messages.qY()))
            {
                return false;
            }
            foreach (TimingItem.Level level in aa)
            {
                if (level.Tag == ab.Sequence)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The label element is read unconditionally, while the notes and the four setting elements
        /// are each optional. Because every property is set through its notifying setter, the
        /// owner's NotifyChanged runs many times while one entry is parsed.
        /// </summary>
        public static SyncTimingEntry FromXml(EsiContext aa, System.Xml.XPath.XPathNavigator ab, ChannelGroup ac)
        {
            SyncTimingEntry at = new SyncTimingEntry(ac);
            System.Xml.XPath.XPathNavigator to_refresh = ab.SelectSingleNode(Messages.Cb());
            at.Label = to_refresh.Value;
            System.Xml.XPath.XPathNavigator spawn = ab.SelectSingleNode(Messages.qy());
            if (spawn != null)
            {
                at.Notes = spawn.Value;
            }
            System.Xml.XPath.XPathNavigator cultureInfo = ab.SelectSingleNode(Messages.qZ());
            // The flag element holds both flag bytes in one unsigned number; a uint.MaxValue
            // result is reported, but the split below still runs.
            uint cultureInfoMask = EniFileWriter.ReadUInt(aa, cultureInfo);
            if (cultureInfoMask == uint.MaxValue)
            {
                EniFileWriter.ReportError(aa, cultureInfo, Messages.qz());
            }
            // The low byte goes to OptionFlags and the next byte to ModeFlags, and higher bits are
            // dropped by the casts; for example, 272 (0x0110) gives OptionFlags 0x10 (IsReadOnly)
            // and ModeFlags 0x01 (IsPrimary).
            at.OptionFlags = (byte)cultureInfoMask;
            at.ModeFlags = (byte)(cultureInfoMask >> 8);
            System.Xml.XPath.XPathNavigator size = ab.SelectSingleNode(Messages.RA());
            if (size != null)
            {
                // An empty or missing attribute leaves LowLimit null; a parsed int.MaxValue is
                // kept but reported.
                string aaString = size.GetAttribute(Messages.Ra(), Messages.N());
                if (aaString != string.Empty)
                {
                    at.LowLimit = EniFileWriter.ParseInt(aaString, aa, size);
                    if (at.LowLimit == int.MaxValue)
                    {
                        EniFileWriter.ReportError(aa, size, Messages.RB());
                    }
                }
                // The element text itself carries Weight, parsed with no context, so a failure is
                // detected only by the uint.MaxValue check below.
                at.Weight = EcEniEngine.EcXmlUtility.ParseUint(size.Value, null, null);
                if (at.Weight == uint.MaxValue)
                {
                    EniFileWriter.ReportError(aa, size, Messages.Rb());
                }
            }
            System.Xml.XPath.XPathNavigator offset = ab.SelectSingleNode(Messages.RC());
            if (offset != null)
            {
                string aaString = offset.GetAttribute(Messages.Ra(), Messages.N());
                if (aaString != string.Empty)
                {
                    at.HighLimit = EniFileWriter.ParseInt(aaString, aa, offset);
                    if (at.HighLimit == int.MaxValue)
                    {
                        EniFileWriter.ReportError(aa, offset, Messages.Rc());
                    }
                }
                // The flag attribute is optional; when it is absent Enabled keeps false, which
                // matches WriteXml writing it only when true.
                string flexiblePadding = offset.GetAttribute(Messages.ce(), Messages.N());
                if (flexiblePadding != string.Empty)
                {
                    at.Enabled = EniFileWriter.ParseBool(aa, flexiblePadding);
                }
                // Priority is the element's text, signed this time, with int.MaxValue treated as
                // the failure value.
                at.Priority = EniFileWriter.ParseInt(offset.Value, aa, offset);
                if (at.Priority == int.MaxValue)
                {
                    EniFileWriter.ReportError(aa, offset, Messages.RD());
                }
            }
            System.Xml.XPath.XPathNavigator booleanSignature = ab.SelectSingleNode(Messages.Rd());
            if (booleanSignature != null)
            {
                string aaString = booleanSignature.GetAttribute(Messages.Ra(), Messages.N());
                if (aaString != string.Empty)
                {
                    at.Cutoff = EniFileWriter.ParseInt(aaString, aa, booleanSignature);
                    if (at.Cutoff == int.MaxValue)
                    {
                        EniFileWriter.ReportError(aa, booleanSignature, Messages.RE());
                    }
                }
                // Parsed the same way as Weight, from the element text with no context.
                at.Lifetime = EcEniEngine.EcXmlUtility.ParseUint(booleanSignature.Value, null, null);
                if (at.Lifetime == uint.MaxValue)
                {
                    EniFileWriter.ReportError(aa, booleanSignature, Messages.Re());
                }
            }
            System.Xml.XPath.XPathNavigator booleanOffset = ab.SelectSingleNode(Messages.RF());
            if (booleanOffset != null)
            {
                string aaString = booleanOffset.GetAttribute(Messages.Ra(), Messages.N());
                if (aaString != string.Empty)
                {
                    at.Ceiling = EniFileWriter.ParseInt(aaString, aa, booleanOffset);
                    if (at.Ceiling == int.MaxValue)
                    {
                        EniFileWriter.ReportError(aa, booleanOffset, Messages.Rf());
                    }
                }
                // Same pattern as Enabled: absent means false.
                string flexibleBoolPadding = booleanOffset.GetAttribute(Messages.ce(), Messages.N());
                if (flexibleBoolPadding != string.Empty)
                {
                    at.Active = EniFileWriter.ParseBool(aa, flexibleBoolPadding);
                }
                // Rank is read from the element's text, like Priority.
                at.Rank = EniFileWriter.ParseInt(booleanOffset.Value, aa, booleanOffset);
                if (at.Rank == int.MaxValue)
                {
                    EniFileWriter.ReportError(aa, booleanOffset, Messages.RG());
                }
            }

            // Each slot element becomes a TimingItem, appended in document order.
            System.Xml.XPath.XPathNodeIterator xpathAlias = ab.Select(Messages.mu());
            while (xpathAlias.MoveNext())
            {
                TimingItem aliasElement = SyncTimingEntry.ReadTimingItem(aa, xpathAlias.Current);
                at.Slots.Add(aliasElement);
            }

            return at;
        }

        public void WriteXml(System.Xml.XmlWriter aa)
        {
            aa.WriteStartElement(Messages.Rg());
            aa.WriteElementString(Messages.Cb(), this.Label);
            aa.WriteStartElement(Messages.qy());
            // Notes is written as a CDATA section, so its text is not entity-escaped.
            aa.WriteCData(this.Notes);
            aa.WriteEndElement();
            // Reverses the split done in FromXml: ModeFlags 0x01 and OptionFlags 0x10 give 272.
            ushort fullFormat = (ushort)((this.ModeFlags << 8)
                                      | (this.OptionFlags));
            aa.WriteElementString(Messages.qZ(), fullFormat.ToString());
            aa.WriteStartElement(Messages.RA());
            EniFileWriter.WriteAttribute(aa, Messages.Ra(), this.LowLimit);
            aa.WriteValue(this.Weight);
            aa.WriteEndElement();
            aa.WriteStartElement(Messages.RC());
            EniFileWriter.WriteAttribute(aa, Messages.Ra(), this.HighLimit);
            // Enabled is written only when true, so a false value round-trips as an absent
            // attribute.
            if (this.Enabled)
            {
                aa.WriteAttributeString(Messages.ce(), System.Xml.XmlConvert.ToString(this.Enabled));
            }
            aa.WriteValue(this.Priority);
            aa.WriteEndElement();
            aa.WriteStartElement(Messages.Rd());
            EniFileWriter.WriteAttribute(aa, Messages.Ra(), this.Cutoff);
            aa.WriteValue(this.Lifetime);
            aa.WriteEndElement();
            aa.WriteStartElement(Messages.RF());
            EniFileWriter.WriteAttribute(aa, Messages.Ra(), this.Ceiling);
            // Active follows the same rule as Enabled.
            if (this.Active)
            {
                aa.WriteAttributeString(Messages.ce(), System.Xml.XmlConvert.ToString(this.Active));
            }
            aa.WriteValue(this.Rank);
            aa.WriteEndElement();

            // Slots are written after the four setting elements and inside the entry element,
            // matching where FromXml looks for them.
            foreach (TimingItem current_item in this.Slots)
            {
                this.WriteTimingItem(aa, current_item);
            }

            aa.WriteEndElement();
        }

        /// <summary>
        /// Reads the Id attribute, then one Level per child element: Tag comes from the element
        /// text and Value from an optional attribute.
        /// </summary>
        private static TimingItem ReadTimingItem(EsiContext aa, System.Xml.XPath.XPathNavigator ab)
        {
            TimingItem ac = new TimingItem();
            string kx = ab.GetAttribute(Messages.RH(), Messages.N());
            ac.Id = EniFileWriter.ParseInt(kx, aa, ab);
            if (ac.Id == int.MaxValue)
            {
                EniFileWriter.ReportError(aa, ab, Messages.Rh());
            }
            System.Xml.XPath.XPathNodeIterator name_list = ab.Select(Messages.CU());
            while (name_list.MoveNext())
            {
                if (name_list.Current != null)
                {
                    System.Xml.XPath.XPathNavigator nameEntry = name_list.Current;
                    TimingItem.Level name_entry = new TimingItem.Level();
                    // A Tag that fails to parse comes back as uint.MaxValue; it is reported, and
                    // the level is still kept with that tag.
                    name_entry.Tag = EniFileWriter.ReadUInt(nameEntry.Value, aa, nameEntry);
                    if (name_entry.Tag == uint.MaxValue)
                    {
                        EniFileWriter.ReportError(aa, name_list.Current, Messages.RI());
                    }
                    string kmString = nameEntry.GetAttribute(Messages.Ri(), Messages.N());
                    // Value stays null when the attribute is missing or empty, which is why
                    // FindValue must skip such levels.
                    if (!string.IsNullOrEmpty(kmString))
                    {
                        name_entry.Value = EniFileWriter.ParseInt(kmString, aa, name_list.Current);
                        if (name_entry.Value == int.MaxValue)
                        {
                            EniFileWriter.ReportError(aa, name_list.Current, Messages.RJ());
                        }
                    }
                    // Levels are added even after an error report, so the list length always
                    // matches the number of child elements read.
                    ac.Levels.Add(name_entry);
                }
            }
            return ac;
        }

        /// <summary>
        /// Mirrors ReadTimingItem: Id as an attribute, then for each level its optional Value
        /// attribute followed by the Tag as element text.
        /// </summary>
        private void WriteTimingItem(System.Xml.XmlWriter aa, TimingItem ab)
        {
            aa.WriteStartElement(Messages.mu());
            aa.WriteAttributeString(Messages.RH(), ab.Id.ToString());
            foreach (SyncTimingEntry.TimingItem.Level name_entry in ab.Levels)
            {
                aa.WriteStartElement(Messages.CU());
                EniFileWriter.WriteAttribute(aa, Messages.Ri(), name_entry.Value);
                aa.WriteValue(name_entry.Tag.ToString());
                aa.WriteEndElement();
            }
            aa.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// One slot: an integer Id plus an ordered list of tagged levels.
        /// </summary>
        public class TimingItem
        {
            public TimingItem()
            {
                this.Levels = new List<SyncTimingEntry.TimingItem.Level>();
            }
            private int id;
            public int Id
            {
                get
                {
                    return this.id;
                }
                set
                {
                    this.id = value;
                }
            }
            /// <summary>
            /// Created empty in the constructor; the protected setter lets only this class and
            /// subclasses replace the list.
            /// </summary>
            private List<SyncTimingEntry.TimingItem.Level> levels;
            public List<SyncTimingEntry.TimingItem.Level> Levels
            {
                get
                {
                    return this.levels;
                }
                protected set
                {
                    this.levels = value;
                }
            }

            /// <summary>
            /// A tag and an optional integer value; FindValue and HasMatchingLevel compare the tag
            /// with a ProcessVariable's Sequence.
            /// </summary>
            public class Level
            {
                private uint tag;
                public uint Tag
                {
                    get
                    {
                        return this.tag;
                    }
                    set
                    {
                        this.tag = value;
                    }
                }
                private int? value;
                public int? Value
                {
                    get
                    {
                        return this.value;
                    }
                    set
                    {
                        this.value = value;
                    }
                }
            }
        }
    }
}
