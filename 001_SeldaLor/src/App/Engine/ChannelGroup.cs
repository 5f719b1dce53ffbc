/*
 * Holds a group of SyncTimingEntry channels for one EsiSlaveInfo, together with boolean and
 * tri-state settings, and moves the group to and from XML. FromXml reads the group's attributes
 * and builds each child entry through SyncTimingEntry.FromXml, with this group as owner. It then
 * picks the selected entry, and WriteXml emits everything back along with the selected entry's
 * position. Changing Selected, or most setters on an owned entry, runs NotifyChanged, which
 * invalidates the Esc of the source's builder, so Source must be set before either happens.
 */
namespace App.Engine
{
    using System.Collections.Generic;
    using App.Diagnostics;
    using App.Engine.Codec;
    using App.Outline;
    using Localization;
    using Topology;

    internal class ChannelGroup
    {
        #region Fields

        private SyncTimingEntry selected;
        private EsiSlaveInfo source;
        private bool isEnabled;
        private bool isVisible;
        private bool isLocked;
        /// <summary>
        /// Nullable, so an attribute absent from the XML stays null rather than false; FromXml
        /// assigns it only when the attribute text is non-empty.
        /// </summary>
        private bool? mode;
        /// <summary>
        /// Nullable like mode; unlike mode it is written with WriteAttribute in both branches of
        /// WriteXml.
        /// </summary>
        private bool? fallback;
        private bool isModified;
        /// <summary>
        /// Filled in document order by FromXml; WriteXml writes the entries in this order and
        /// stores Selected as a position in it.
        /// </summary>
        private List<SyncTimingEntry> channels;

        #endregion

        #region Methods

        public EsiSlaveInfo Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
            }
        }

        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }
            set
            {
                this.isLocked = value;
            }
        }

        public bool? Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        public bool? Fallback
        {
            get
            {
                return this.fallback;
            }
            set
            {
                this.fallback = value;
            }
        }

        public bool IsModified
        {
            get
            {
                return this.isModified;
            }
            set
            {
                this.isModified = value;
            }
        }

        public List<SyncTimingEntry> Channels
        {
            get
            {
                return this.channels;
            }
            set
            {
                this.channels = value;
            }
        }

        public SyncTimingEntry Selected
        {
            get
            {
                return this.selected;
            }
            // Setting runs NotifyChanged, so Source must already be non-null; FromXml's own
            // assignments of Selected also trigger it.
            set
            {
                this.selected = value;
                this.NotifyChanged();
            }
        }

        /// <summary>
        /// Source is set first because every later change notification walks through it.
        /// </summary>
        public ChannelGroup(EsiSlaveInfo aa)
        {
            this.Source = aa;
        }

        /// <summary>
        /// False when nothing is selected; otherwise it reflects bit 0 of the selected entry's
        /// ModeFlags.
        /// </summary>
        public bool HasPrimaryChannel()
        {
            return ((this.Selected != null) && this.Selected.IsPrimary);
        }

        /// <summary>
        /// Walks Source.Source.Builder; when the builder or its Esc is null nothing happens, so a
        /// group whose source has no builder can still be edited.
        /// </summary>
        public void NotifyChanged()
        {
            SlaveEniBuilder fnlm = this.Source.Source.Builder;
            if (fnlm != null)
            {
                if (fnlm.Esc != null)
                {
                    fnlm.Esc.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns null for a null navigator. Each boolean attribute is parsed only when its text
        /// is non-empty, so absent ones keep their defaults: false, or null for Mode and Fallback.
        /// </summary>
        public static ChannelGroup FromXml(EsiContext aa, System.Xml.XPath.XPathNavigator ab, EsiSlaveInfo ac)
        {
            if (ab == null)
            {
                return null;
            }
            ChannelGroup at = new ChannelGroup(ac);
            string baseType = ab.GetAttribute(Messages.Rj(), Messages.N());
            if (baseType != string.Empty)
            {
                at.IsEnabled = EniFileWriter.ParseBool(aa, baseType);
            }
            string calculateMaxElementSize = ab.GetAttribute(Messages.RK(), Messages.N());
            if (calculateMaxElementSize != string.Empty)
            {
                at.IsVisible = EniFileWriter.ParseBool(aa, calculateMaxElementSize);
            }
            string iToUTwoVAR = ab.GetAttribute(Messages.Rk(), Messages.N());
            if (iToUTwoVAR != string.Empty)
            {
                at.IsLocked = EniFileWriter.ParseBool(aa, iToUTwoVAR);
            }
            string usedAllocTruncation = ab.GetAttribute(Messages.RL(), Messages.N());
            if (usedAllocTruncation != string.Empty)
            {
                at.Mode = EniFileWriter.ParseBool(aa, usedAllocTruncation);
            }
            string fixedAllocCorrection = ab.GetAttribute(Messages.lh(), Messages.N());
            if (fixedAllocCorrection != string.Empty)
            {
                at.Fallback = EniFileWriter.ParseBool(aa, fixedAllocCorrection);
            }

            at.Channels = new List<SyncTimingEntry>();
            // Each entry gets this group as owner before its setters run, because those setters
            // notify the owner during parsing.
            System.Xml.XPath.XPathNodeIterator iter_type_definitions = ab.Select(Messages.Rg());
            while (iter_type_definitions.MoveNext())
            {
                SyncTimingEntry c_type_definition = SyncTimingEntry.FromXml(aa, iter_type_definitions.Current, at);
                at.Channels.Add(c_type_definition);
            }
            // Selection defaults to the first entry, or stays null when the group has none.
            at.Selected = (SyncTimingEntry)null;
            if (at.Channels.Count > 0)
            {
                at.Selected = at.Channels[0];
            }

            // Only in Format24 read mode can an explicit zero-based index element override that
            // default; for example, index 2 over three entries selects the third.
            if (aa.ReadMode == EsiContext.XmlReadMode.Format24)
            {
                System.Xml.XPath.XPathNavigator currentTypeDefinition = ab.SelectSingleNode(Messages.Rl());
                if (currentTypeDefinition != null)
                {
                    uint current = uint.Parse(currentTypeDefinition.Value);
                    at.Selected = at.Channels[(int)(current)];
                }
            }
            return at;
        }

        public void WriteXml(System.Xml.XmlWriter aa)
        {
            // When the source has no script entries, only the Fallback attribute is written, and
            // the other settings, channels and selection are left out.
            if (!this.Source.HasScriptEntries)
            {
                aa.WriteStartElement(Messages.XPathScript());
                EniFileWriter.WriteAttribute(aa, Messages.lh(), this.Fallback);
                aa.WriteEndElement();
            }
            else
            {
                aa.WriteStartElement(Messages.XPathScript());
                EniFileWriter.WriteAttribute(aa, Messages.Rj(), this.IsEnabled);
                EniFileWriter.WriteAttribute(aa, Messages.RK(), this.IsVisible);
                EniFileWriter.WriteAttribute(aa, Messages.Rk(), this.IsLocked);
                EniFileWriter.WriteAttribute(aa, Messages.lh(), this.Fallback);
                EniFileWriter.WriteOptionalBoolean(aa, Messages.RL(), this.Mode);
                // typeIndex records the zero-based position of Selected while entries are written;
                // for [A, B, C] with B selected it ends at 1.
                uint typeIndex = 0, aPos = 0;
                foreach (SyncTimingEntry type_entry in this.Channels)
                {
                    if (type_entry == this.Selected)
                    {
                        typeIndex = aPos;
                    }
                    type_entry.WriteXml(aa);
                    aPos++;
                }
                // The index element follows all entries and is skipped when nothing is selected;
                // FromXml then falls back to the first entry.
                if (this.Selected != null)
                {
                    aa.WriteElementString(Messages.Rl(), typeIndex.ToString());
                }

                aa.WriteEndElement();
            }
        }

        #endregion
    }
}
