/*
 * Represents one entry command inside an adapter config: a state flag, a list of page kinds, a
 * source value, a byte address and an optional title. ReadEntry builds one from an entry element,
 * and WriteXml writes the same shape back. Through IProjectData the address serves as the payload.
 * GetPath returns the config tag, which is the element AdapterConfig writes around these entries.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using App.Engine.Codec;
using Topology;

namespace App.Engine.Models
{
    internal class EoeCommand : IProjectData
    {
        #region Fields

        private bool m_flagged;
        private List<BlockKind> m_pages;
        /// <summary>
        /// Keeps the enum's default unless ReadEntry finds one of the four accepted values.
        /// </summary>
        private PageFlags m_source;
        private byte[] m_address;
        private string m_title;

        #endregion

        #region Properties

        public bool Flagged()
        {
            return m_flagged;
        }
        public void SetFlagged(bool value)
        {
            m_flagged = value;
        }

        public List<BlockKind> GetPages()
        {
            return m_pages;
        }
        public void SetPages(List<BlockKind> value)
        {
            m_pages = value;
        }

        public PageFlags Source()
        {
            return m_source;
        }
        public void SetSource(PageFlags value)
        {
            m_source = value;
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

        public string GetLabel()
        {
            return Localization.Messages.NamespaceUri();
        }

        public string GetPath()
        {
            return Localization.Messages.ConfigTag();
        }

        #endregion

        #region Constructors / Destructor

        public EoeCommand()
        {
            SetPages(new List<BlockKind>());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends every entry in iterator order without filtering. InitCmdRecord.LoadAll differs
        /// here, because it drops hidden records.
        /// </summary>
        internal static void LoadAll(EsiContext settings, List<EoeCommand> components, XPathNodeIterator iterator)
        {
            // get
            while (iterator.MoveNext())
            {
                // add
                components.Add(ReadEntry(settings, iterator.Current));
            }
        }
        internal static EoeCommand ReadEntry(EsiContext settings, XPathNavigator iterator)
        {
            // create
            EoeCommand component = new EoeCommand();

            // read state
            string value = iterator.GetAttribute(Localization.Messages.StateTag(), Localization.Messages.NamespaceUri());

            // A missing state attribute reads as an empty string and leaves Flagged false.
            if (value != string.Empty)
            {
                component.SetFlagged(EniFileWriter.ParseBool(value));
            }

            XPathNodeIterator informationIterator = iterator.Select(Localization.Messages.PageTag());

            while (informationIterator.MoveNext())
            {
                // Each page element adds one list item in document order. Block0 is passed to
                // ParseLabel together with the element text.
                BlockKind information = BlockKind.Block0;

                information = KindExtensions.ParseLabel(information, informationIterator.Current.Value);

                component.GetPages().Add(information);
            }

            // read source
            XPathNavigator typeNavigator = iterator.SelectSingleNode(Localization.Messages.SourceTag());
            uint type = EniFileWriter.ReadUInt(settings, typeNavigator);

            // uint.MaxValue is treated as no value. A number outside the four listed PageFlags
            // values is also ignored, so Source keeps its default rather than holding an unlisted
            // value.
            if (type != uint.MaxValue)
            {
                if (type == (uint)PageFlags.Zero || type == (uint)PageFlags.Two || type == (uint)PageFlags.Four || type == (uint)PageFlags.One)
                {
                    component.SetSource((PageFlags)type);
                }
            }

            // address
            XPathNavigator pointNavigator = iterator.SelectSingleNode(Localization.Messages.AddressTag());

            component.SetPayload(EniFileWriter.DecodeBytes(pointNavigator.Value));
            
            // title
            XPathNavigator requestNavigator = iterator.SelectSingleNode(Localization.Messages.TitleTag());

            // The title is optional; without it, GetTitle returns null.
            if (requestNavigator != null)
            {
                component.SetLabel(requestNavigator.Value);
            }

            // done
            return component;
        }
        /// <summary>
        /// Mirrors ReadEntry: state as a True/False attribute, one page element per list item, the
        /// source as its decimal number, the encoded address, then the title.
        /// </summary>
        internal void WriteXml(XmlWriter xmlWriter)
        {
            // write
            xmlWriter.WriteStartElement(Localization.Messages.EntryTag());

            xmlWriter.WriteAttributeString(Localization.Messages.StateTag(), Flagged().ToString());

            foreach (BlockKind information in GetPages())
            {
                xmlWriter.WriteElementString(Localization.Messages.PageTag(), KindExtensions.ToLabel(information));
            }

            xmlWriter.WriteElementString(Localization.Messages.SourceTag(), ((uint)Source()).ToString());
            xmlWriter.WriteElementString(Localization.Messages.AddressTag(), EniFileWriter.EncodeBytes(Address()));

            // title, optional
            if (!string.IsNullOrEmpty(GetTitle()))
            {
                // Titles are written as CDATA and only when non-empty, so an empty title comes
                // back as null after a reload.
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
