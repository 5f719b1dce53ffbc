using System.Xml;
using App.Engine.Codec;
namespace App.Outline {
    /// <summary>
    /// Only holds its options; Reset and WriteXml do nothing, so this section adds no XML.
    /// </summary>
    internal class StubSection {
        PlaceholderSection _options;
        public PlaceholderSection Options {
            get { return _options; }
            set { _options = value; }
        }
        public StubSection(PlaceholderSection options) {
            Options = options;
        }
        public void Reset() {

        }
        public void WriteXml(XmlWriter writer) {
        }
    }
}
