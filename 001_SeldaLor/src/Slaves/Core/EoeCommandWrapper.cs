using App.Engine.Codec;
using App.Engine.Models;
using App.Outline;
using Topology;
namespace Slaves.Core {
    internal class EoeCommandWrapper : IProjectSource {
        EoeCommand _data;
        public EoeCommand Data {
            get { return _data; }
            set { _data = value; }
        }
        uint _revision;
        public uint Revision {
            get { return _revision; }
            set { _revision = value; }
        }
        public EoeCommandWrapper(EoeCommand data) {
            Data = data;
        }
        public IProjectData GetProject() {
            return Data;
        }
        public void WriteXml(System.Xml.XmlWriter writer) {
            writer.WriteStartElement(Localization.Messages.ItemTag());
            // The editable flag comes from Flagged; the generated network entry always sets it.
            EniFileWriter.Write(writer, Localization.Messages.EditableAttribute(), new bool?(Data.Flagged()));
            foreach (BlockKind item in Data.GetPages())
                writer.WriteElementString(Localization.Messages.TypeTag(), KindExtensions.ToLabel(item));
            // The name is left out when the title is null or empty; CDATA keeps its text
            // unescaped.
            if (!string.IsNullOrEmpty(Data.GetTitle())) {
                writer.WriteStartElement(Localization.Messages.NameTag());
                writer.WriteCData(Data.GetTitle());
                writer.WriteEndElement();
            }
            // Revision is always written, as 0 unless it was set.
            writer.WriteElementString(Localization.Messages.ValueTag(), Revision.ToString());
            // The label appears only when the command has an address.
            if (Data.Address() != null)
                writer.WriteElementString(Localization.Messages.LabelTag(), EniFileWriter.Format(Data.Address()));
            writer.WriteEndElement();
        }
    }
}
