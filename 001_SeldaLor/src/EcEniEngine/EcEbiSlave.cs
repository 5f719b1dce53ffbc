using System.Collections.Generic;

namespace EcEniEngine.Xml.Ebi
{
    /// <summary>
    /// Slave part of an Ebi (EtherCAT builder input) configuration file: which slave to create,
    /// where it sits in the topology and the changes to apply to its configuration. Every list
    /// entry is one element of the file given as its attributes and simple child elements
    /// (name -> text), exactly as the importer reads them.
    /// </summary>
    public class EcEbiSlave : EcEbiNode
    {
        /// <summary>
        /// The port of the previous slave the slave is plugged into.
        /// </summary>
        public class EcEbiPreviousPort
        {
            /// <summary>Station address of the previous slave.</summary>
            public uint PhysAddr { get; set; }

            /// <summary>Short name of the port of the previous slave ("B", "C", "D").</summary>
            public string Port { get; set; }
        }

        /// <summary>
        /// The distributed-clocks operation mode of the slave.
        /// </summary>
        public class EcEbiDcInfo
        {
            /// <summary>Name of the operation mode of the slave's description.</summary>
            public string OperationMode { get; set; }

            /// <summary>The sync times below replace those of the operation mode.</summary>
            public bool OverwriteMode { get; set; }

            /// <summary>ns</summary>
            public uint CycleTimeSync0 { get; set; }

            /// <summary>ns</summary>
            public int ShiftTimeSync0 { get; set; }

            /// <summary>ns</summary>
            public uint CycleTimeSync1 { get; set; }

            /// <summary>ns</summary>
            public int ShiftTimeSync1 { get; set; }
        }

        /// <summary>
        /// Changes of one kind (PDOs, PDO entries, init commands ...): entries to add, to remove
        /// and to edit, and the settings of the kind.
        /// </summary>
        public class EcEbiData
        {
            public EcEbiData()
            {
                DataToAdd = new List<Dictionary<string, string>>();
                DataToRemove = new List<Dictionary<string, string>>();
                DataToEdit = new List<Dictionary<string, string>>();
                Settings = new Dictionary<string, string>();
            }

            public List<Dictionary<string, string>> DataToAdd { get; private set; }

            public List<Dictionary<string, string>> DataToRemove { get; private set; }

            public List<Dictionary<string, string>> DataToEdit { get; private set; }

            public Dictionary<string, string> Settings { get; private set; }
        }

        /// <summary>
        /// Gateway specific part: gateway settings and the inputs and outputs of slot modules.
        /// </summary>
        public class EcEbiTypeSpecific
        {
            public EcEbiTypeSpecific()
            {
                Settings = new List<Dictionary<string, string>>();
                Inputs = new List<Dictionary<string, string>>();
                Outputs = new List<Dictionary<string, string>>();
            }

            public List<Dictionary<string, string>> Settings { get; private set; }

            public List<Dictionary<string, string>> Inputs { get; private set; }

            public List<Dictionary<string, string>> Outputs { get; private set; }
        }

        public EcEbiSlave()
        {
            Pdos = new EcEbiData();
            PdoEntries = new EcEbiData();
            Variables = new EcEbiData();
            AliasVariables = new EcEbiData();
            ExcludePdos = new EcEbiData();
            InitCmds = new EcEbiData();
            SoeInitCmds = new EcEbiData();
            CopyLinks = new EcEbiData();
            Mdp = new EcEbiData();
            Eoe = new Dictionary<string, string>();
            Settings = new Dictionary<string, string>();
            TypeSpecific = new EcEbiTypeSpecific();
        }

        public uint VendorId { get; set; }

        public uint ProductCode { get; set; }

        public uint RevisionNo { get; set; }

        public uint StationAddress { get; set; }

        /// <summary>Null for a slave at the master or at the head of a hot connect group.</summary>
        public EcEbiPreviousPort PreviousPort { get; set; }

        /// <summary>Null when the file gives no DC settings for the slave.</summary>
        public EcEbiDcInfo DcInfo { get; set; }

        public EcEbiData Pdos { get; private set; }

        public EcEbiData PdoEntries { get; private set; }

        public EcEbiData Variables { get; private set; }

        public EcEbiData AliasVariables { get; private set; }

        public EcEbiData ExcludePdos { get; private set; }

        public EcEbiData InitCmds { get; private set; }

        public EcEbiData SoeInitCmds { get; private set; }

        public EcEbiData CopyLinks { get; private set; }

        public EcEbiData Mdp { get; private set; }

        /// <summary>EoE values (element name -> text).</summary>
        public Dictionary<string, string> Eoe { get; private set; }

        /// <summary>General slave settings (element name -> text).</summary>
        public Dictionary<string, string> Settings { get; private set; }

        public EcEbiTypeSpecific TypeSpecific { get; private set; }
    }
}
