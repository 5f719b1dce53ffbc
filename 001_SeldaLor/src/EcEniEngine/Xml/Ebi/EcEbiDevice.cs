using System.Collections.Generic;

namespace EcEniEngine.Xml.Ebi
{
    /// <summary>
    /// Common base of the parts of an Ebi (EtherCAT builder input) configuration file: the device
    /// part and the slave parts. It remembers where in the file the part came from, so messages
    /// about a part can name it.
    /// </summary>
    public class EcEbiNode
    {
        /// <summary>Name given to the part in the file (device name or slave name); may be empty.</summary>
        public string Name { get; set; }

        /// <summary>Name of the XML element the part was read from.</summary>
        public string ElementName { get; set; }

        /// <summary>Line of the element in the file (1-based; 0 when unknown).</summary>
        public int LineNumber { get; set; }

        /// <summary>Column of the element in the file (1-based; 0 when unknown).</summary>
        public int LinePosition { get; set; }

        /// <summary>Text used in messages to name the part: its name, else its element name.</summary>
        public virtual string DisplayName
        {
            get { return string.IsNullOrEmpty(Name) ? (ElementName ?? string.Empty) : Name; }
        }

        public override string ToString()
        {
            return LineNumber > 0 ? string.Format("{0} (line {1})", DisplayName, LineNumber) : DisplayName;
        }
    }

    /// <summary>
    /// Device part of an Ebi configuration file: the master-wide settings. Every list entry is one
    /// element of the file given as its attributes (attribute name -> attribute text), exactly as
    /// the importer reads them.
    /// </summary>
    public class EcEbiDevice : EcEbiNode
    {
        /// <summary>
        /// Distributed-clocks settings of the device part.
        /// </summary>
        public class EcEbiDcInfo
        {
            /// <summary>DC mode text as written in the file (parsed by the importer).</summary>
            public string DcMode { get; set; }

            /// <summary>Whether the sync window is monitored.</summary>
            public bool SyncWindowMonitoring { get; set; }

            /// <summary>Whether the 64 bit system time is used.</summary>
            public bool SystemTime64Bit { get; set; }
        }

        public EcEbiDevice()
        {
            CyclicTasks = new List<Dictionary<string, string>>();
            MasterSyncUnits = new List<Dictionary<string, string>>();
            TraceVariables = new List<Dictionary<string, string>>();
            Groups = new List<Dictionary<string, string>>();
            SyncUnitPairs = new List<Dictionary<string, string>>();
            CopyLinks = new List<Dictionary<string, string>>();
        }

        /// <summary>Cycle time in microseconds; 0 when the file gives none.</summary>
        public uint CycleTimeUs { get; set; }

        /// <summary>DC settings; null when the file has no DC element.</summary>
        public EcEbiDcInfo DcInfo { get; set; }

        /// <summary>Cyclic task elements.</summary>
        public List<Dictionary<string, string>> CyclicTasks { get; private set; }

        /// <summary>Master sync unit elements.</summary>
        public List<Dictionary<string, string>> MasterSyncUnits { get; private set; }

        /// <summary>Trace variable elements.</summary>
        public List<Dictionary<string, string>> TraceVariables { get; private set; }

        /// <summary>Hot connect group elements.</summary>
        public List<Dictionary<string, string>> Groups { get; private set; }

        /// <summary>Sync unit pair elements (slave sync unit assigned to a master sync unit).</summary>
        public List<Dictionary<string, string>> SyncUnitPairs { get; private set; }

        /// <summary>Device-wide copy link elements.</summary>
        public List<Dictionary<string, string>> CopyLinks { get; private set; }
    }
}
