/*
 * Wraps one init command record together with the values a command list needs (enabled, index,
 * kind, category, level and hidden) and serializes it as one XML record element. Only the command
 * is set by the constructor; every other field keeps its default until its setter is called.
 * GetProject exposes the wrapped command through the IProjectSource interface. WriteXml reads both
 * its own fields and the command's pages, title, position, priority and address bytes, so the
 * command must be non-null before writing.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Runtime.InteropServices;

namespace Slaves.Core
{
    // A class representing an EtherCAT Configurator command and the associated data to be
    // transmitted.
    internal class Record : App.Outline.IProjectSource
    {
        /// <summary>
        /// The wrapped command, which supplies the pages, title, data index, command value and
        /// payload at write time.
        /// </summary>
        private App.Engine.Models.InitCmdRecord data;
        private bool enabled;
        private UInt32 index;
        private App.Outline.RecordKind kind;
        private App.Outline.RecordCategory category;
        private UInt32 level;
        private bool hidden;

        public App.Engine.Models.InitCmdRecord Data()
        {
            return data;
        }

        public void Data(App.Engine.Models.InitCmdRecord value)
        {
            data = value;
        }

        // True if the fragment should be considered complete to pass on to the EcMaster.
        public bool Enabled()
        {
            return enabled;
        }

        public void Enabled(bool value)
        {
            enabled = value;
        }

        // Startup only - Set with comment from the Ec.Open command
        public UInt32 Index()
        {
            return index;
        }

        public void Index(UInt32 value)
        {
            index = value;
        }

        public App.Outline.RecordKind Kind()
        {
            return kind;
        }

        public void Kind(App.Outline.RecordKind value)
        {
            kind = value;
        }

        public App.Outline.RecordCategory Category()
        {
            return category;
        }

        public void Category(App.Outline.RecordCategory value)
        {
            category = value;
        }

        public UInt32 Level()
        {
            return level;
        }

        public void Level(UInt32 value)
        {
            level = value;
        }

        // True if the fragment is appended to another fragment in the same IM to be
        // sent to the EcUtility (In other words, more than 2048 bytes of data are
        // being sent).
        public bool Hidden()
        {
            return hidden;
        }

        public void Hidden(bool value)
        {
            hidden = value;
        }

        /// <summary>
        /// After construction, enabled and hidden are false, index and level are 0, and kind and
        /// category hold their enum zero values.
        /// </summary>
        public Record(App.Engine.Models.InitCmdRecord value)
        {
            Data(value);
        }

        /// <summary>
        /// Satisfies IProjectSource by returning the wrapped command as the project data.
        /// </summary>
        public App.Engine.Codec.IProjectData GetProject()
        {
            return Data();
        }

        /// <summary>
        /// The child order is fixed: enabled, one page per entry, an optional title, then index,
        /// kind, data index, command, category, level, an optional payload and an optional hidden
        /// flag.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Localization.Messages.RecordElement());

            Topology.EniFileWriter.WriteElement(writer, Localization.Messages.EnabledElement(), Enabled()); 

            // Writes one page element per entry, so an empty page list writes no page elements.
            foreach (Topology.BlockKind page in Data().GetPages())
            {
                writer.WriteElementString(Localization.Messages.PageElement(), Topology.KindExtensions.ToLabel(page));
            }

            // The title goes in a CDATA section so any markup characters in it stay as text, and a
            // null or empty title writes no element.
            if (String.IsNullOrEmpty(Data().GetTitle()) == false)
            {
                writer.WriteStartElement(Localization.Messages.TitleElement());
                writer.WriteCData(Data().GetTitle());
                writer.WriteEndElement();
            }

            writer.WriteElementString(Localization.Messages.IndexElement(), Index().ToString());
            // Kind and category are written as their numeric byte values, not their names; for
            // example, a member with value 3 writes "3".
            writer.WriteElementString(Localization.Messages.KindElement(), ((byte)Kind()).ToString());
            writer.WriteElementString(Localization.Messages.DataIndexElement(), Data().Position().ToString());
            writer.WriteElementString(Localization.Messages.CommandElement(), Data().Priority().ToString());
            writer.WriteElementString(Localization.Messages.CategoryElement(), ((byte)Category()).ToString());
            writer.WriteElementString(Localization.Messages.LevelElement(), Level().ToString());
            
            // The payload element appears only when the command's address bytes are non-null, and
            // it is written as a hex string produced by the writer helper.
            if (Data().Address() != null)
            {
                writer.WriteElementString(Localization.Messages.PayloadElement(), Topology.EniFileWriter.ToHexString(Data().Address()));
            }

            // Hidden is written only when true, so a false value produces no element instead of a
            // false text.
            if (Hidden())
            {
                writer.WriteElementString(Localization.Messages.HiddenElement(), Localization.Messages.TrueText());
            }

            writer.WriteEndElement();
        }
    }
}
