/*
 * Models a group element that holds a flags value and a list of InitCmdRecord entries. ReadGroup
 * parses the flags attribute and every entry through InitCmdRecord.Parse, keeping only records
 * that are not hidden. WriteXml writes the flags attribute and then each kept record inside a
 * group element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using App.Diagnostics;
using App.Engine.Models;
using Topology;

namespace App.Engine.Codec
{
    internal class ValueConverter
    {
        #region Fields

        private Context m_node;
        /// <summary>
        /// Becomes 1 when the file has no flags attribute, and is always written on save.
        /// </summary>
        private uint m_flags;
        private List<InitCmdRecord> m_items;

        #endregion

        #region Properties

        public Context Node()
        {
            return m_node;
        }
        public void SetNode(Context value)
        {
            m_node = value;
        }

        public uint Flags()
        {
            return m_flags;
        }
        public void SetFlags(uint value)
        {
            m_flags = value;
        }

        public List<InitCmdRecord> Items()
        {
            return m_items;
        }
        public void SetItems(List<InitCmdRecord> value)
        {
            m_items = value;
        }

        #endregion

        #region Constructors / Destructor

        public ValueConverter(Context time)
        {
            SetNode(time);
            SetItems(new List<InitCmdRecord>());
        }

        #endregion

        #region Methods

        public static ValueConverter ReadGroup(EsiContext settings, XPathNavigator navigator)
        {
            // create
            ValueConverter response = new ValueConverter(settings.GetContext());

            // read flags
            string dcav = navigator.GetAttribute(Localization.Messages.FlagsTag(), Localization.Messages.NamespaceUri());

            // An empty attribute value means the attribute is absent, so flags becomes 1. For
            // example, a group without the attribute is written back with flags 1.
            response.SetFlags(dcav == string.Empty ? 1u : EniFileWriter.ParseUInt(dcav, settings, navigator));

            // read contained records
            XPathNodeIterator iterator = navigator.Select(Localization.Messages.EntryTag());

            while (iterator.MoveNext())
            {
                // read record
                InitCmdRecord src = InitCmdRecord.Parse(settings, iterator.Current);

                // add only visible records
                if (!src.Hidden())
                {
                    // Hidden records are dropped here, so saving a loaded group never writes them
                    // back.
                    response.Items().Add(src);
                }
            }

            // done
            return response;
        }
        public void WriteXml(XmlWriter xmlWriter)
        {
            // write
            xmlWriter.WriteStartElement(Localization.Messages.GroupTag());
            // Written unconditionally, which turns an implicit default into an explicit attribute.
            EniFileWriter.WriteAttribute(xmlWriter, Localization.Messages.FlagsTag(), new uint?(Flags()));

            // write contained records
            foreach (InitCmdRecord src in Items())
            {
                src.WriteXml(xmlWriter);
            }

            // done
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
