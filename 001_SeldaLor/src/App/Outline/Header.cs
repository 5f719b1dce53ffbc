using System.Xml;

namespace App.Outline
{
    // Provides an editor for the MS element
    internal class Header
    {
        private App.Engine.Codec.EngineContext context;

        public App.Engine.Codec.EngineContext Context()
        {
            return context;
        }

        public void Context(App.Engine.Codec.EngineContext value)
        {
            context = value;
        }

        /// <summary>
        /// The context is stored as given, with no check for null.
        /// </summary>
        public Header(App.Engine.Codec.EngineContext value)
        {
            Context(value);
        }

        /// <summary>
        /// Both methods have empty bodies, so a header currently writes no XML.
        /// </summary>
        public void Reset()
        {
        }

        public void WriteXml(XmlWriter writer)
        {
        }
    }
}
