/*
 * Holds a diagnostics context that the constructor sets through the setter overload, so it can be
 * read or replaced later through the overloaded Context methods.
 */
using System.Xml;

namespace App.Outline
{
    // Provides an editor for the MS element
    internal class Header
    {
        private App.Diagnostics.Context context;

        public App.Diagnostics.Context Context()
        {
            return context;
        }

        public void Context(App.Diagnostics.Context value)
        {
            context = value;
        }

        public Header(App.Diagnostics.Context value)
        {
            Context(value);
        }

        public void Reset()
        {
        }

        public void WriteXml(XmlWriter writer)
        {
        }
    }
}
