/*
 * Represents one record of a group: active and hidden flags, a position, page kinds, a priority, a
 * byte address and an optional title. Parse reads it from an entry element and reports a missing
 * priority or address through EniFileWriter.ReportError instead of stopping. WriteXml writes the
 * record back. LoadAll and ValueConverter.ReadGroup both keep only records that are not hidden.
 * GetLabel turns the priority bits and position into display text, and Clone3 returns a copy whose
 * list and address array are separate from the original's.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using App.Engine.Codec;
using Topology;

namespace App.Engine.Models
{
    internal class InitCmdRecord : IProjectData
    {
        #region Fields

        private bool m_active;
        private uint m_position;
        private bool m_hidden;
        private List<BlockKind> m_pages;
        /// <summary>
        /// GetLabel reads bit 15 as basic or extended, bits 12 to 14 as a domain and bits 0 to 11
        /// as a group. Parse reports an error when it reads uint.MaxValue here.
        /// </summary>
        private uint m_priority;
        private byte[] m_address;
        private string m_title;

        #endregion

        #region Properties

        public bool Active()
        {
            return m_active;
        }
        public void SetActive(bool value)
        {
            m_active = value;
        }

        public uint Position()
        {
            return m_position;
        }
        public void SetPosition(uint value)
        {
            m_position = value;
        }

        public bool Hidden()
        {
            return m_hidden;
        }
        public void SetHidden(bool value)
        {
            m_hidden = value;
        }

        public List<BlockKind> GetPages()
        {
            return m_pages;
        }
        public void SetPages(List<BlockKind> value)
        {
            m_pages = value;
        }

        public UInt32 Priority()
        {
            return m_priority;
        }
        public void SetPriority(UInt32 value)
        {
            m_priority = value;
        }

        public byte[] Address()
        {
            return m_address;
        }
        public void SetPayload(byte[] value)
        {
            m_address = value;
        }

        byte[] IProjectData.GetPayload()
        {
            return Address();
        }

        public string GetTitle()
        {
            return m_title;
        }
        public void SetLabel(string value)
        {
            m_title = value;
        }

        public string GetPath()
        {
            return Localization.Messages.GroupTag();
        }

        public string GetLabel()
        {
            // For example, priority 0x9123 with position 2 gives dpr 0x8000 (extended label),
            // domain (0x9123 >> 12) & 7 = 1, group 0x123 = 291 and letter 'C', because position 0
            // maps to 'A'.
            UInt32 dpr = Priority() & 0x8000;
            UInt32 domain = (Priority() >> 12) & 0x07;
            UInt32 group = Priority() & 0x0FFF;

            return string.Format(Localization.Messages.LabelFormat(), dpr == 0 ? Localization.Messages.BasicLabel() : Localization.Messages.ExtendedLabel(),
                domain, group, (char)('A' + Position()));
        }

        #endregion

        #region Constructors / Destructor

        public InitCmdRecord()
        {
            SetPages(new List<BlockKind>());
        }
        /// <summary>
        /// Returns the same list instance as GetPages, not a copy, so changes made through either
        /// are shared.
        /// </summary>
        public List<BlockKind> GetOptions()
        {
            return GetPages();
        }

        #endregion

        #region Methods

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the page list and address array would
        /// otherwise be shared with the original. Both are replaced with copies here. The title
        /// string is shared and needs no copy, since strings are immutable.
        /// </summary>
        internal InitCmdRecord Clone3()
        {
            // create new
            InitCmdRecord clone = (InitCmdRecord)MemberwiseClone();

            // clone lists
            clone.SetPages(new List<BlockKind>(GetPages()));

            // clone individual types
            clone.SetPayload((byte[])Address().Clone());

            // done
            return clone;
        }
        /// <summary>
        /// Appends parsed records in document order and skips hidden ones, the same filter
        /// ValueConverter.ReadGroup applies.
        /// </summary>
        internal static void LoadAll(EsiContext settings, List<InitCmdRecord> services, XPathNodeIterator iterator)
        {
            // get
            while (iterator.MoveNext())
            {
                // read
                InitCmdRecord service = Parse(settings, iterator.Current);

                // only visible records
                if (!service.Hidden())
                {
                    services.Add(service);
                }
            }
        }
        internal static InitCmdRecord Parse(EsiContext settings, XPathNavigator iterator)
        {
            // create
            InitCmdRecord service = new InitCmdRecord();

            // read active
            string value = iterator.GetAttribute(Localization.Messages.StateTag(), Localization.Messages.NamespaceUri());

            if (value != string.Empty)
            {
                service.SetActive(EniFileWriter.ParseBool(value));
            }

            // read position
            string dcav = iterator.GetAttribute(Localization.Messages.PositionTag(), Localization.Messages.NamespaceUri());

            // An absent position attribute leaves Position at 0. A position element read later
            // overrides whatever is set here.
            if (dcav != string.Empty)
            {
                service.SetPosition(EniFileWriter.ParseUInt(dcav, settings, iterator));
            }

            // get
            XPathNodeIterator informationIterator = iterator.Select(Localization.Messages.PageTag());

            // get
            while (informationIterator.MoveNext())
            {
                BlockKind information = BlockKind.Block0;

                information = KindExtensions.ParseLabel(information, informationIterator.Current.Value);

                service.GetPages().Add(information);
            }

            // priority
            XPathNavigator priorityNavigator = iterator.SelectSingleNode(Localization.Messages.PriorityTag());
            service.SetPriority(EniFileWriter.ReadUInt(settings, priorityNavigator));

            // The record is still returned after a missing priority is reported, with
            // uint.MaxValue as its priority.
            if (service.Priority() == uint.MaxValue)
            {
                EniFileWriter.ReportError(settings, priorityNavigator, Localization.Messages.PriorityMissingMessage());
            }

            // address
            XPathNavigator idNavigator = iterator.SelectSingleNode(Localization.Messages.AddressTag());

            // read
            if (idNavigator != null)
            {
                service.SetPayload(EniFileWriter.DecodeBytes(idNavigator.Value));
            }
            else
            {
                // A missing address becomes an empty array rather than null. The error is reported
                // against the entry element itself, because no address node exists to point at.
                service.SetPayload(new byte[0]);
                EniFileWriter.ReportError(settings, iterator, Localization.Messages.AddressMissingMessage());
            }

            // title
            XPathNavigator requestNavigator = iterator.SelectSingleNode(Localization.Messages.TitleTag());

            if (requestNavigator != null)
            {
                service.SetLabel(requestNavigator.Value);
            }

            // position element
            XPathNavigator positionNavigator = iterator.SelectSingleNode(Localization.Messages.AltPositionTag());

            // Read after the attribute, so when both the position attribute and this element are
            // present, the element wins.
            if (positionNavigator != null)
            {
                service.SetPosition(EniFileWriter.ParseUInt(positionNavigator.Value, null, null));
            }

            // hidden
            XPathNavigator hiddenNavigator = iterator.SelectSingleNode(Localization.Messages.HiddenTag());

            if (hiddenNavigator != null)
            {
                service.SetHidden(EniFileWriter.ParseBool(hiddenNavigator.Value));
            }
            else
            {
                // Hidden is set to false explicitly when the element is absent.
                service.SetHidden(false);
            }

            // done
            return service;
        }
        /// <summary>
        /// Position is always written as an attribute, so a position that came from the element
        /// form is saved in attribute form. No hidden element is written, so a reloaded record has
        /// Hidden false.
        /// </summary>
        internal void WriteXml(XmlWriter xmlWriter)
        {
            // write
            xmlWriter.WriteStartElement(Localization.Messages.EntryTag());
            xmlWriter.WriteAttributeString(Localization.Messages.StateTag(), Active().ToString());
            EniFileWriter.WriteAttribute(xmlWriter, Localization.Messages.PositionTag(), new uint?(Position()));

            foreach (BlockKind information in GetPages())
            {
                // write
                xmlWriter.WriteElementString(Localization.Messages.PageTag(), KindExtensions.ToLabel(information));
            }

            // Priority is written in decimal; for example, 0x9123 is written as 37155.
            xmlWriter.WriteElementString(Localization.Messages.PriorityTag(), Priority().ToString());
            xmlWriter.WriteElementString(Localization.Messages.AddressTag(), EniFileWriter.EncodeBytes(Address()));

            // title, optional
            if (!string.IsNullOrEmpty(GetTitle()))
            {
                // Titles are written as CDATA and only when non-empty, so an empty title reads
                // back as null.
                xmlWriter.WriteStartElement(Localization.Messages.TitleTag());
                xmlWriter.WriteCData(GetTitle());
                xmlWriter.WriteEndElement();
            }

            // done
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
