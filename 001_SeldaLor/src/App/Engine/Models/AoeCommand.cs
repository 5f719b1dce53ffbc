using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using App.Engine.Codec;
using Topology;

namespace App.Engine.Models
{
    /// <summary>
    /// One AoE init command of a slave's mailbox: whether it is fixed, the transitions it is sent
    /// in, its data and an optional comment. Read and written like an EoE command entry.
    /// </summary>
    internal class AoeCommand : IProjectData
    {
        #region Fields

        private bool m_fixed;
        private List<BlockKind> m_transitions;
        private byte[] m_data;
        private string m_comment;

        #endregion

        #region Properties

        public bool IsFixed()
        {
            return m_fixed;
        }
        public void SetFixed(bool value)
        {
            m_fixed = value;
        }

        public List<BlockKind> GetTransitions()
        {
            return m_transitions;
        }

        /// <summary>
        /// GetPages returns the same list object as GetTransitions, so a transition added through
        /// one is seen through the other.
        /// </summary>
        public List<BlockKind> GetPages()
        {
            return m_transitions;
        }
        /// <summary>
        /// The list must not be null: ReadEntry adds to it and WriteXml enumerates it, neither with
        /// a check.
        /// </summary>
        public void SetPages(List<BlockKind> value)
        {
            m_transitions = value;
        }

        public byte[] GetData()
        {
            return m_data;
        }
        public void SetData(byte[] value)
        {
            m_data = value;
        }

        byte[] IProjectData.GetPayload()
        {
            return GetData();
        }

        void IProjectData.SetPayload(byte[] value)
        {
            SetData(value);
        }

        string IProjectData.GetTitle()
        {
            return GetComment();
        }

        void IProjectData.SetLabel(string value)
        {
            SetComment(value);
        }

        public string GetComment()
        {
            return m_comment;
        }
        public void SetComment(string value)
        {
            m_comment = value;
        }

        public string GetLabel()
        {
            return Localization.Messages.NamespaceUri();
        }

        /// <summary>
        /// The tag of the enclosing element, as for the other mailbox commands.
        /// </summary>
        public string GetPath()
        {
            return Localization.Messages.ConfigTag();
        }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Data and comment stay null until set. Only the transition list is created here, which
        /// lets ReadEntry add to it at once.
        /// </summary>
        public AoeCommand()
        {
            SetPages(new List<BlockKind>());
        }

        #endregion

        #region Methods


        /// <summary>
        /// Appends to commands without clearing it, one command per node, in the iterator's order.
        /// </summary>
        internal static void LoadAll(EsiContext settings, List<AoeCommand> commands, XPathNodeIterator iterator)
        {
            while (iterator.MoveNext())
            {
                commands.Add(ReadEntry(settings, iterator.Current));
            }
        }

        /// <summary>
        /// The state attribute, the transitions, the data and the comment are all optional.
        /// </summary>
        internal static AoeCommand ReadEntry(EsiContext settings, XPathNavigator iterator)
        {
            AoeCommand command = new AoeCommand();

            string value = iterator.GetAttribute(Localization.Messages.StateTag(), Localization.Messages.NamespaceUri());
            // XPathNavigator.GetAttribute returns an empty string for a missing attribute, so a
            // missing and an empty attribute both leave the command not fixed.
            if (value != string.Empty)
            {
                command.SetFixed(EniFileWriter.ParseBool(value));
            }

            XPathNodeIterator transitionIterator = iterator.Select(Localization.Messages.PageTag());
            while (transitionIterator.MoveNext())
            {
                BlockKind transition = BlockKind.Block0;
                transition = KindExtensions.ParseLabel(transition, transitionIterator.Current.Value);
                command.GetTransitions().Add(transition);
            }

            XPathNavigator dataNavigator = iterator.SelectSingleNode(Localization.Messages.AddressTag());
            // With no data element the data stays null, and WriteXml then writes none, so a
            // missing element stays missing after a save.
            if (dataNavigator != null)
            {
                command.SetData(EniFileWriter.DecodeBytes(dataNavigator.Value));
            }

            XPathNavigator commentNavigator = iterator.SelectSingleNode(Localization.Messages.TitleTag());
            if (commentNavigator != null)
            {
                command.SetComment(commentNavigator.Value);
            }

            return command;
        }

        internal void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(Localization.Messages.EntryTag());
            // The state attribute is always written, as "True" or "False" from bool.ToString, even
            // when the command is not fixed.
            xmlWriter.WriteAttributeString(Localization.Messages.StateTag(), IsFixed().ToString());

            foreach (BlockKind transition in GetTransitions())
            {
                xmlWriter.WriteElementString(Localization.Messages.PageTag(), KindExtensions.ToLabel(transition));
            }

            if (GetData() != null)
            {
                xmlWriter.WriteElementString(Localization.Messages.AddressTag(), EniFileWriter.EncodeBytes(GetData()));
            }

            // A null or empty comment writes no element, so an empty comment that was read in is
            // null after a save and reload.
            if (!string.IsNullOrEmpty(GetComment()))
            {
                xmlWriter.WriteStartElement(Localization.Messages.TitleTag());
                xmlWriter.WriteCData(GetComment());
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
