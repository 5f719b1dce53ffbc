using System;
using App.Diagnostics;
using App.Engine;
using EcEniEngine;

namespace Topology
{
    /// <summary>
    /// What is being read and how: the read mode, the file and language, the slave context the
    /// values go to and the project they belong to. Errors found while reading are reported
    /// against it.
    /// </summary>
    internal class EsiContext : EcSerializationInfo
    {
        public enum XmlReadMode
        {
            Default,
            Full,
            Reference,
            Slave,
            Parsing,
            Format24,
            A,
            a
        }

        public XmlReadMode ReadMode { get; set; }

        /// <summary>
        /// The file being read; it is also the source named in error reports.
        /// </summary>
        public string FilePath
        {
            get { return CurrentXmlSource; }
            set { CurrentXmlSource = value; }
        }

        public string Source
        {
            get { return CurrentXmlSource; }
            set { CurrentXmlSource = value; }
        }

        public string Language
        {
            get { return LanguageTag; }
            set { LanguageTag = value; }
        }

        public string Stamp { get; set; }

        public System.Version Version { get; set; }

        public Context Context { get; set; }

        public Project Master { get; set; }

        public Session Scope { get; set; }

        /// <summary>
        /// Which of the description's process variables a slave read with this context is
        /// configured with (passed to Context.ApplySelection).
        /// </summary>
        public PdoSelection SelectionMode { get; set; }

        /// <summary>
        /// Engine codes whose severity is replaced while reading.
        /// </summary>
        internal System.Collections.Generic.Dictionary<EcEniEngineCode, EcEniEngineCode> SeverityOverrides { get; set; }

        public XmlReadMode GetReadMode()
        {
            return ReadMode;
        }

        public Context GetContext()
        {
            return Context;
        }
    }
}
