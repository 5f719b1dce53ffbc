using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    //--------------------------------------------------------------------------
    /// <summary>
    /// Zusätzliche Konfigurationsmöglichkeiten der PDOs eines Slaves.
    /// </summary>
    public class EcSlaveCfgPdo
    {
        //----------------------------------------------------------------------${

        #region Type Definitions

        //------------------------------------------------------------------${

        /// <summary>
        /// Synchronisations-Manager Typen.
        /// </summary>
        public enum ESyncManagerType
        {
            /// <summary>
            /// Undefiniert.
            /// </summary>
            EUndefined = 0,

            /// <summary>
            /// Mailbox Out.
            /// </summary>
            EMboxOut,

            /// <summary>
            /// Mailbox In.
            /// </summary>
            EMboxIn,

            /// <summary>
            /// PDO Outputs.
            /// </summary>
            EOutputs,

            /// <summary>
            /// PDO Inputs.
            /// </summary>
            EInputs,
        };

        /// <summary>
        /// Fmmu Typen.
        /// </summary>
        public enum EFmmuType
        {
            /// <summary>
            /// Undefiniert.
            /// </summary>
            EUndefined = 0,

            /// <summary>
            /// Prozess Daten Outputs.
            /// </summary>
            EOutputs,

            /// <summary>
            /// Prozess Daten Inputs.
            /// </summary>
            EInputs,

            /// <summary>
            /// Mailbox State.
            /// </summary>
            EMboxstate,
        };

        /// <summary>
        /// Datentyp des Swap Verfahrens.
        /// </summary>
        public enum ESwapDataType
        {
            /// <summary>
            /// No Swap.
            /// </summary>
            ENoSwap = 0,

            /// <summary>
            /// Swap High Byte / Low Byte.
            /// </summary>
            ESwapHbLb,

            /// <summary>
            /// Swap High Word / Low Word.
            /// </summary>
            ESwapHwLw,

            /// <summary>
            /// Swap Both.
            /// </summary>
            ESwapBoth,
        };

        /// <summary>
        /// Slave Prozessdatenobjekt.
        /// </summary>
        public class Pdo : EcListHelper.IItem
        {
            //--------------------------------------------------------------${
            #region Element Definitions

            private List<PdoEntry> _PdoEntries;
            private List<uint> _ExcludedSm;
            private bool _Fixed;
            private bool? _Mandatory;
            private bool? _Virtual;
            private uint? _Sm;
            private uint? _Su;
            private uint _Index;
            private string _Name;
            private List<uint> _Excluded;
            private uint _BitLen;
            private bool _IsOutput;
            private bool _MdpGenerated;

            #endregion

            /// <summary>
            /// Ctor.
            /// </summary>
            public Pdo()
            {
                PdoEntries = new List<PdoEntry>();
                Excluded = new List<uint>();
                ExcludedSm = new List<uint>();
            }

            /// <summary>
            /// Das PDO Element wird als PdoEntries der PDO-Liste gesetzt.
            /// </summary>
            public List<PdoEntry> PdoEntries
            {
                get { return this._PdoEntries; }
                set { this._PdoEntries = value; }
            }

            /// <summary>
            /// Das PDO Element wird der SyncManager-Liste als Excluded geführt.
            /// </summary>
            public List<uint> ExcludedSm
            {
                get { return this._ExcludedSm; }
                set { this._ExcludedSm = value; }
            }

            /// <summary>
            /// Das PDOs Fixed Flag wird als Attirbut des PDO-Elements gesetzt.
            /// </summary>
            public bool Fixed
            {
                get { return this._Fixed; }
                set { this._Fixed = value; }
            }

            /// <summary>
            /// Das PDOs Mandatory Flag wird als Attirbut des PDO-Elements gesetzt.
            /// </summary>
            public bool? Mandatory
            {
                get { return this._Mandatory; }
                set { this._Mandatory = value; }
            }

            /// <summary>
            /// Gibt an, ob das PDO überhaupt deklariert ist für den Slave. Wenn nicht ist das Virtual-Flag gesetzt
            /// und der Prozess Datenbereich kann für dieses PDO aufgeteilt werden. Wenn das PDO einem Sync Manager
            /// zugewiesen ist, ist der Wert nicht wichtig.
            /// </summary>
            public bool? Virtual
            {
                get { return this._Virtual; }
                set { this._Virtual = value; }
            }

            /// <summary>
            /// Das PDO wird einem Sync Manager zugewiesen.
            /// </summary>
            public uint? Sm
            {
                get { return this._Sm; }
                set { this._Sm = value; }
            }

            /// <summary>
            /// Zu welchem SyncMan (DC Mode) gehört das PDO.
            /// </summary>
            public uint? Su
            {
                get { return this._Su; }
                set { this._Su = value; }
            }

            /// <summary>
            /// Der Index des PDOs.
            /// </summary>
            public uint Index
            {
                get { return this._Index; }
                set { this._Index = value; }
            }

            /// <summary>
            /// Der Name des PDOs.
            /// </summary>
            public string Name
            {
                get { return this._Name; }
                set { this._Name = value; }
            }

            /// <summary>
            /// Das PDO wird der PDO-Liste als Excluded geführt.
            /// </summary>
            public List<uint> Excluded
            {
                get { return this._Excluded; }
                set { this._Excluded = value; }
            }

            /// <summary>
            /// Gibt die Länge des PDOs in Bit an.
            /// </summary>
            public uint BitLen
            {
                get { return this._BitLen; }
                set { this._BitLen = value; }
            }

            /// <summary>
            /// Gibt an, ob es sich um ein Output-PDO handelt.
            /// </summary>
            public bool IsOutput
            {
                get { return this._IsOutput; }
                set { this._IsOutput = value; }
            }

            /// <summary>
            /// Gibt an, ob das PDO aus der Mailbox generiert wird.
            /// </summary>
            public bool MdpGenerated
            {
                get { return this._MdpGenerated; }
                set { this._MdpGenerated = value; }
            }

            //------------------------------------------------------------${

            /// <summary>
            /// Erstellt ein Klon.
            /// </summary>
            /// <returns>Der Klon</returns>
            public Pdo Clone()
            {
                Pdo clone = (Pdo)this.MemberwiseClone();

                // Deep copy
                clone.PdoEntries = this.PdoEntries.Select(p => p.Clone()).ToList();
                clone.Excluded = this.Excluded.ToList();

                return clone;
            }

            /// <summary>
            /// Repräsentiert das Item in der Liste.
            /// </summary>
            /// <returns>Item der Liste.</returns>
            public string ToListItem()
            {
                return string.Format("{0}, {1}", Index, IsOutput ? "Output" : "Input");
            }

            /// <summary>
            /// Hash Funktion.
            /// </summary>
            /// <returns>Hash</returns>
            public int ToHashItem()
            {
                string hash = "" +
                    "" + PdoEntries.Aggregate("", (s, p) => s + p.ToHashItem()) +
                    "" + (this.ExcludedSm == null ? "" : this.ExcludedSm.Aggregate("", (s, idx) => s + idx)) +
                    "" + Fixed.ToString() +
                    "" + (!Mandatory.HasValue ? "" : Mandatory.ToString()) +
                    "" + (!Virtual.HasValue ? "" : Virtual.ToString()) +
                    "" + (!Sm.HasValue ? "" : Sm.ToString()) +
                    "" + (!Su.HasValue ? "" : Su.ToString()) +
                    "" + Index +
                    "" + (string.IsNullOrEmpty(Name) ? "" : Name) +
                    "" + (this.Excluded == null ? "" : this.Excluded.Aggregate("", (s, idx) => s + idx)) +
                    "" + BitLen +
                    "" + IsOutput.ToString() +
                    "" + MdpGenerated.ToString();

                return hash.GetHashCode();
            }

            /// <summary>
            /// ToString
            /// </summary>
            /// <returns>Repräsentation</returns>
            public override string ToString()
            {
                return string.Format("PDO[0x{0:X4}]: {1}", Index, Name ?? "");
            }

            //------------------------------------------------------------${
        }

        /// <summary>
        /// PDOEntry Element eines PDOs.
        /// </summary>
        public class PdoEntry : EcListHelper.IItem
        {
            //--------------------------------------------------------------${
            #region Element Definitions

            private bool? _Fixed;
            private string _Name;
            private string _CustomProcessVariableName;
            private uint _Index;
            private uint? _Subindex;
            private uint _BitLen;
            private string _Comment; 
            private bool? _EnabledForExport;
            private string _Datatype;
            private ESwapDataType _SwapData;
            private string _RootVarName;
            private bool _IsInWatchlist;

            #endregion

            /// <summary>
            /// Das PdoEntry Element wird als Attirbut des PDO-Elements gesetzt.
            /// </summary>
            public bool? Fixed
            {
                get { return this._Fixed; }
                set { this._Fixed = value; }
            }

            /// <summary>
            /// Der Name des PdoEntry.
            /// </summary>
            public string Name
            {
                get { return this._Name; }
                set { this._Name = value; }
            }

            /// <summary>
            /// Der Name der Prozessvariable.
            /// </summary>
            public string CustomProcessVariableName
            {
                get { return this._CustomProcessVariableName; }
                set { this._CustomProcessVariableName = value; }
            }

            /// <summary>
            /// Der Index des PdoEntry.
            /// </summary>
            public uint Index
            {
                get { return this._Index; }
                set { this._Index = value; }
            }

            /// <summary>
            /// Der Subindex des PdoEntry.
            /// </summary>
            public uint? Subindex
            {
                get { return this._Subindex; }
                set { this._Subindex = value; }
            }

            /// <summary>
            /// Die Länge des PdoEntry in Bit.
            /// </summary>
            public uint BitLen
            {
                get { return this._BitLen; }
                set { this._BitLen = value; }
            }

            /// <summary>
            /// Der Kommentar des PdoEntry.
            /// </summary>
            public string Comment
            {
                get { return this._Comment; }
                set { this._Comment = value; }
            }

            /// <summary>
            /// Der Den Export des PdoEntry.
            /// </summary>
            public bool? EnabledForExport
            {
                get { return this._EnabledForExport; }
                set { this._EnabledForExport = value; }
            }

            /// <summary>
            /// Der Datentyp des PdoEntry.
            /// </summary>
            public string Datatype
            {
                get { return this._Datatype; }
                set { this._Datatype = value; }
            }

            /// <summary>
            /// Die Byte-Reihenfolge des Datentyps.
            /// </summary>
            public ESwapDataType SwapData
            {
                get { return this._SwapData; }
                set { this._SwapData = value; }
            }

            /// <summary>
            /// Der Name der Variablen.
            /// </summary>
            public string RootVarName
            {
                get { return this._RootVarName; }
                set { this._RootVarName = value; }
            }

            /// <summary>
            /// Gibt an, ob das PdoEntry in der Watchlist ist.
            /// </summary>
            public bool IsInWatchlist
            {
                get { return this._IsInWatchlist; }
                set { this._IsInWatchlist = value; }
            }

            //------------------------------------------------------------${

            /// <summary>
            /// Erstellt ein Klon.
            /// </summary>
            /// <returns>Der Klon</returns>
            public PdoEntry Clone()
            {
                return (PdoEntry)this.MemberwiseClone();
            }

            /// <summary>
            /// Repräsentiert das Item in der Liste.
            /// </summary>
            /// <returns>Item der Liste.</returns>
            public string ToListItem()
            {
                return string.Format("[0x{0:X4}, 0x{1:X2}]", Index, Subindex ?? 0);
            }

            /// <summary>
            /// Hash Funktion.
            /// </summary>
            /// <returns>Hash</returns>
            public int ToHashItem()
            {
                string hash =
                    "" + (!Fixed.HasValue ? "" : Fixed.ToString()) +
                    "" + (string.IsNullOrEmpty(Name) ? "" : Name) +
                    "" + (string.IsNullOrEmpty(CustomProcessVariableName) ? "" : CustomProcessVariableName) +
                    "" + Index +
                    "" + (Subindex ?? uint.MaxValue) +
                    "" + BitLen +
                    "" + (string.IsNullOrEmpty(Comment) ? "" : Comment) +
                    "" + EnabledForExport +
                    "" + Datatype +
                    "" + SwapData +
                    "" + (string.IsNullOrEmpty(RootVarName) ? "" : RootVarName) +
                    "" + IsInWatchlist.ToString();

                return hash.GetHashCode();
            }

            /// <summary>
            /// ToString
            /// </summary>
            /// <returns>Repräsentation</returns>
            public override string ToString()
            {
                return string.Format("PdoEntry[0x{0:X4}, 0x{1:X2}]: {2}", Index, Subindex ?? 0, Name ?? "");
            }

            //------------------------------------------------------------${
        }

        /// <summary>
        /// Syncmanager Element eines Slaves.
        /// </summary>
        public class SyncManager
        {
            //--------------------------------------------------------------${
            #region Element Definitions

            private ESyncManagerType _Type;
            private uint? _DefaultSize;
            private uint? _MinSize;
            private uint? _MaxSize;
            private bool? _Virtual;

            #endregion

            /// <summary>
            /// Der Syncman-Typ.
            /// </summary>
            public ESyncManagerType Type
            {
                get { return this._Type; }
                set { this._Type = value; }
            }

            /// <summary>
            /// Die Standard-Größe in Byte.
            /// </summary>
            public uint? DefaultSize
            {
                get { return this._DefaultSize; }
                set { this._DefaultSize = value; }
            }

            /// <summary>
            /// Die Minimale-Größe in Byte.
            /// </summary>
            public uint? MinSize
            {
                get { return this._MinSize; }
                set { this._MinSize = value; }
            }

            /// <summary>
            /// Die Maximal-Größe in Byte.
            /// </summary>
            public uint? MaxSize
            {
                get { return this._MaxSize; }
                set { this._MaxSize = value; }
            }

            /// <summary>
            /// Statisch vorgegeben Sync-Manager oder ein 
            /// virtueller Sync-Manager.
            /// </summary>
            public bool? Virtual
            {
                get { return this._Virtual; }
                set { this._Virtual = value; }
            }

            //------------------------------------------------------------${
        }

        /// <summary>
        /// Sync-Units eines Slaves.
        /// </summary>
        public class SyncUnit
        {
            //--------------------------------------------------------------${
            #region Element Definitions

            private int _Idx;
            private string _Content;

            #endregion

            /// <summary>
            /// Der Index der Sync-Unit.
            /// </summary>
            public int Idx
            {
                get { return this._Idx; }
                set { this._Idx = value; }
            }

            /// <summary>
            /// Die Content der Sync-Unit.
            /// </summary>
            public string Content
            {
                get { return this._Content; }
                set { this._Content = value; }
            }

            //------------------------------------------------------------${
        }

        /// <summary>
        /// Fmmu Element eines Slaves.
        /// </summary>
        public class Fmmu
        {
            //--------------------------------------------------------------${
            #region Element Definitions

            private EFmmuType _Type;
            private uint? _Sm;
            private uint? _Su;

            #endregion

            /// <summary>
            /// Der FMMU-Typ.
            /// </summary>
            public EFmmuType Type
            {
                get { return this._Type; }
                set { this._Type = value; }
            }

            /// <summary>
            /// Der Sync Manager zu dem diese Fmmu gehört.
            /// </summary>
            public uint? Sm
            {
                get { return this._Sm; }
                set { this._Sm = value; }
            }

            /// <summary>
            /// Der Sync Unit zu dem diese Fmmu gehört.
            /// </summary>
            public uint? Su
            {
                get { return this._Su; }
                set { this._Su = value; }
            }

            //------------------------------------------------------------${
        }

        #endregion
        //----------------------------------------------------------------------${
        #region Member Variables

        private readonly EcSlave Slave;
        private readonly Modifier PdosModifier;
        private List<Pdo> _Pdos;
        private ReadOnlyCollection<SyncManager> _SyncManagers;
        private ReadOnlyCollection<SyncUnit> _SyncUnits;
        private ReadOnlyCollection<Fmmu> _Fmmus;
        #endregion

        /// <summary>
        /// Alle PDOs eines Slaves.
        /// </summary>
        public List<Pdo> Pdos
        {
            get { return this._Pdos; }
            set { this._Pdos = value; }
        }

        /// <summary>
        /// Alle Eingangs-PDOs eines Slaves.
        /// </summary>
        public ReadOnlyCollection<Pdo> InputPdos
        {
            get { return this.Pdos.Where(p => !p.IsOutput).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Alle Ausgangs-PDOs eines Slaves.
        /// </summary>
        public ReadOnlyCollection<Pdo> OutputPdos
        {
            get { return this.Pdos.Where(p => p.IsOutput).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Alle SyncManager eines Slaves.
        /// </summary>
        public ReadOnlyCollection<SyncManager> SyncManagers
        {
            get { return this._SyncManagers; }
            set { this._SyncManagers = value; }
        }

        /// <summary>
        /// Alle SyncUnits eines Slaves.
        /// </summary>
        public ReadOnlyCollection<SyncUnit> SyncUnits
        {
            get { return this._SyncUnits; }
            set { this._SyncUnits = value; }
        }

        /// <summary>
        /// Alle Fmmus eines Slaves.
        /// </summary>
        public ReadOnlyCollection<Fmmu> Fmmus
        {
            get { return this._Fmmus; }
            set { this._Fmmus = value; }
        }

        //--------------------------------------------------------------${

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="slave">Der Slave.</param>
        private EcSlaveCfgPdo(EcSlave slave)
        {
            Slave = slave;
            PdosModifier = new Modifier(Slave.EniSlave);

            Pdos = new List<Pdo>();
            this.SyncManagers = new List<SyncManager>().AsReadOnly();
            this.SyncUnits = new List<SyncUnit>().AsReadOnly();
            this.Fmmus = new List<Fmmu>().AsReadOnly();
        }

        /// <summary>
        /// Erstellt eine Instanz der EcSlaveCfgPdo Klasse.
        /// </summary>
        /// <returns>Instanz der EcSlaveCfgPdo Klasse</returns>
        public static EcSlaveCfgPdo Create(EcSlave slave)
        {
            // Create returns null when slave is null instead of throwing, so callers must check
            // the result. The assertion helper returns true when the condition fails.
            if (Logger.InternalError.AssertArgument(slave != null, "EcMaster::EcSlaveCfgPdo::Create - Invalid slave reference")) { return null; }

            EcSlaveCfgPdo instance = new EcSlaveCfgPdo(slave);

            // Without a network description entry, SyncManagers and Fmmus stay the empty read-only
            // lists set in the constructor. Read still runs afterwards and reads
            // Slave.EniSlave.PdosData directly.
            if (slave.EniSlave != null)
            {
                // Create SyncManagers...
                List<SyncManager> smlist = new List<SyncManager>();

                // List order is kept, because a PDO's Sm value is used as a position in
                // SyncManagers (see Write and ChangeAssignment). The enum casts depend on the
                // description-file enums having the same numeric values as ESyncManagerType and
                // EFmmuType.
                foreach (EcEniSlavePdo.SyncManager sm in slave.EniSlave.PdosData.SyncManagers)
                {
                    SyncManager smEntry = new SyncManager()
                    {
                        Type = (ESyncManagerType)sm.Type,
                        DefaultSize = sm.DefaultSize,
                        MinSize = sm.MinSize,
                        MaxSize = sm.MaxSize,
                        Virtual = sm.Virtual,
                    };

                    smlist.Add(smEntry);
                }

                instance.SyncManagers = smlist.AsReadOnly();

                // Create Fmmus...
                List<Fmmu> fmmuList = new List<Fmmu>();

                foreach (EcEniSlavePdo.Fmmu fmmu in slave.EniSlave.PdosData.Fmmus)
                {
                    Fmmu fmmuEntry = new Fmmu()
                    {
                        Type = (EFmmuType)fmmu.Type,
                        Sm = fmmu.Sm,
                        Su = fmmu.Su,
                    };

                    fmmuList.Add(fmmuEntry);
                }

                instance.Fmmus = fmmuList.AsReadOnly();
            }

            // Read PDO configuration from ENI file...
            instance.Read();

            return instance;
        }

        /// <summary>
        /// PDO Konfiguration aus der ENI-Datei auslesen.
        /// </summary>
        public void Read()
        {
            // Read Eni PDOs...
            List<Pdo> newPdoEntries = new List<Pdo>();

            // Inputs are read before outputs, so Pdos always starts as all input PDOs followed by
            // all output PDOs. InputPdos and OutputPdos filter by IsOutput, so they do not rely on
            // this order.
            List<Pdo> eniInputs = new List<Pdo>(); ;
            GetPdoData(false, eniInputs);
            newPdoEntries.AddRange(eniInputs);

            List<Pdo> eniOutputs = new List<Pdo>(); ;
            GetPdoData(true, eniOutputs);
            newPdoEntries.AddRange(eniOutputs);

            Pdos = newPdoEntries;

            // Read Eni SyncManager syncUnits if modified...
            if (SyncUnits.Count != Slave.EniSlave.PdosData.SyncUnits.Count)
            {
                List<SyncUnit> syncUnits = new List<SyncUnit>();

                foreach (EcEniSlavePdo.SyncUnit syncUnit in Slave.EniSlave.PdosData.SyncUnits)
                {
                    SyncUnit syncUnitEntry = new SyncUnit()
                    {
                        Idx = Slave.EniSlave.PdosData.SyncUnits.IndexOf(syncUnit),
                        Content = syncUnit.Content,
                    };

                    syncUnits.Add(syncUnitEntry);
                }

                SyncUnits = syncUnits.AsReadOnly();
            }

            // Update...
            EcListHelper.Update(PdosModifier, new EcEniSlavePdo.ItemListPdo(Slave.EniSlave.PdosData.Pdos), new ItemListPdo(Pdos));
        }

        /// <summary>
        /// Gibt die Liste der Sync Manager Indizies zurück, welchen sich diese PDO zuordnen
        /// lässt.
        /// </summary>
        /// <param name="pdo">Das Pdo von welchem die Sync Manager bestimmt werden sollen.</param>
        /// <returns>Sync Managers welchen das PDO zugeordnet werden kann.</returns>
        [Obsolete("Please use 'EcSlaveCfgPdo.GetSyncManagers' instead.")]
        public List<uint> GetSyncManagersOfPdo(Pdo pdo)
        {
            // Both SM-lookup methods ignore the PDO's own Excluded list. They only honour
            // ExcludedSm.
            return this.GetSyncManagers(pdo.IsOutput, pdo.ExcludedSm);
        }

        /// <summary>
        /// Gibt die Liste der Sync Manager Indizies zurück, welchen sich diese PDO zuordnen
        /// lässt.
        /// </summary>
        /// <param name="forOutput">Gibt an, ob alle SMs mit Output PDO'S zurückgeliefert werden sollen (true) oder nur die für Input Pdos (false).</param>
        /// <param name="excludedSmList">Die Liste der Sync Manager welche von der Zuweisung auszuschliessen sind.</param>
        /// <returns>Sync Managers welchen das PDO zugeordnet werden kann.</returns>
        public List<uint> GetSyncManagers(bool forOutput, List<uint> excludedSmList = null)
        {
            // index tracks the position in Slave.PdosData.SyncManagers. That position is used to
            // look up Slave.EniSlave.PdosData.SyncManagers, so the two lists must be in the same
            // order and that one must be at least as long.
            uint index = 0;
            List<uint> matchingSMs = new List<uint>(); 
            ESyncManagerType neededSmType = (forOutput ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs);

            foreach (SyncManager pdoSm in this.Slave.PdosData.SyncManagers)
            {
                if (pdoSm != null)
                {
                    // A sync manager counts as usable only if it has the right direction and a
                    // start address greater than 0. A matching type with start address 0 is
                    // skipped.
                    if ((pdoSm.Type == neededSmType) && Slave.EniSlave.PdosData.SyncManagers[(int)index].StartAddress > 0)
                    {
                        // A null exclusion list means no exclusions. An empty list has the same
                        // effect, because All returns true on an empty sequence.
                        if ((excludedSmList == null) || (excludedSmList.All(i => i != index)))
                        {
                            matchingSMs.Add(index);
                        }
                    }
                }

                index++;
            }

            return matchingSMs;
        }

        /// <summary>
        /// Holt die PDO Daten aus dem Slave.
        /// </summary>
        /// <param name="isOutput">Gibt an, ob es sich um ein Output PDO handelt.</param>
        /// <param name="resultList">Resultat bei einer Anforderung der EtherCAT-Slave ENI-Konfiguration.</param>
        private void GetPdoData(bool isOutput, List<Pdo> resultList)
        {
            // When the device has no description entry, resultList is left unchanged. Read then
            // produces an empty Pdos list.
            if (Slave.EniSlave == null) return;

            // Get all input or output pdos from EcEniSlavePdo
            ReadOnlyCollection<EcEniSlavePdo.Pdo> eniPdoContent = isOutput ? Slave.EniSlave.PdosData.OutputPdos : Slave.EniSlave.PdosData.InputPdos;

            // Result exists?
            if (eniPdoContent == null) return;

            // Go through all pdos...
            foreach (EcEniSlavePdo.Pdo eniPdo in eniPdoContent)
            {
                // Create Pdo Instance...
                Pdo pdo = new Pdo()
                {
                    ExcludedSm = eniPdo.ExcludedSm.ToList(),
                    Fixed = eniPdo.Fixed,
                    Mandatory = eniPdo.Mandatory,
                    Virtual = eniPdo.Virtual,
                    Sm = eniPdo.Sm,
                    Su = eniPdo.Su,
                    Index = eniPdo.Index,
                    Name = eniPdo.Name,
                    Excluded = eniPdo.Excluded.ToList(),
                    BitLen = eniPdo.BitLen,
                    IsOutput = eniPdo.IsOutput,
                    MdpGenerated = eniPdo.MdpGenerated,
                };

                List<PdoEntry> pdoEntries = new List<PdoEntry>();

                // Go true all PdoEntries...
                foreach (EcEniSlavePdo.PdoEntry eniPdoEntry in eniPdo.PdoEntries)
                {
                    PdoEntry entry = new PdoEntry()
                    {
                        Fixed = eniPdoEntry.Fixed,
                        Name = eniPdoEntry.Name,
                        CustomProcessVariableName = eniPdoEntry.CustomProcessVariableName,
                        Index = eniPdoEntry.Index,
                        Subindex = eniPdoEntry.Subindex,
                        BitLen = eniPdoEntry.BitLen,                        
                        Comment = eniPdoEntry.Comment,
                        EnabledForExport = eniPdoEntry.EnabledForExport,
                        Datatype = eniPdoEntry.Datatype,
                        SwapData = (ESwapDataType)eniPdoEntry.SwapData,
                        RootVarName = eniPdoEntry.RootVarName,
                        IsInWatchlist = eniPdoEntry.IsInWatchlist
                    };

                    pdoEntries.Add(entry);
                }

                pdo.PdoEntries = pdoEntries;

                resultList.Add(pdo);
            }
        }

        /// <summary>
        /// Hinzufügen.
        /// </summary>
        /// <param name="pdo">PDO</param>
        /// <param name="excluded">Excluded</param>
        /// <param name="pdoEntries">Pdo Entries</param>
        /// <param name="skipUpdateDependencies">Abhängigkeiten nicht updaten wenn gesetzt.</param>
        /// <returns>Erfolg</returns>
        public bool Add(Pdo pdo, List < uint >  excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
        {
            // A null excluded or pdoEntries argument keeps the value already on pdo. An empty list
            // replaces it.
            if (excluded != null) pdo.Excluded = excluded;
            if (pdoEntries != null) pdo.PdoEntries = pdoEntries;

            // Nothing stops a duplicate: the same object or the same Index can be added twice. The
            // new PDO goes at the end, after the output PDOs.
            Pdos.Add(pdo);

            return WritePdos(this.Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Löschen.
        /// </summary>
        /// <param name="pdo">PDO</param>
        /// <param name="skipUpdateDependencies">Abhängigkeiten nicht updaten wenn gesetzt.</param>
        /// <returns>Erfolg</returns>
        public bool Delete(Pdo pdo, bool skipUpdateDependencies = false)
        {
            // Contains uses reference equality here, because Pdo does not override Equals. A clone
            // of a listed PDO is therefore not found, and the method returns false without
            // writing.
            if (!Pdos.Contains(pdo)) return false;

            Pdos.Remove(pdo);

            return WritePdos(this.Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Entfernt alle PDOs.
        /// </summary>
        public void Clear(bool skipUpdateDependencies = false)
        {
            Pdos.Clear();
            // The result of WritePdos is discarded, so a failed write leaves Pdos empty without
            // any signal to the caller.
            WritePdos(this.Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Konvertiert ein Pdo welches aus der EniDll gelesen wurde in eine EcSlaveCfgPdo.Pdo. 
        /// </summary>
        /// <param name="pdo">Der Pdo.</param>
        /// <returns>Das konvertierte EcSlaveCfgPdo.Pdo.</returns>
        public static Pdo ConvertPdo(EcEniSlavePdo.Pdo pdo)
        {
            if (Logger.InternalError.AssertArgument(pdo != null, "EcMaster::EcSlaveCfgPdo::ConvertPdo - Argument shall not be null")) { return null; }

            return new Pdo()
            {
                PdoEntries = ConvertPdoEntries(pdo.PdoEntries.ToList()),
                ExcludedSm = pdo.ExcludedSm.ToList(),
                Mandatory = pdo.Mandatory,
                Virtual = pdo.Virtual,
                Fixed = pdo.Fixed,
                Sm = pdo.Sm,
                Su = pdo.Su,
                Index = pdo.Index,
                Name = pdo.Name,
                Excluded = pdo.Excluded.ToList(),
                BitLen = pdo.BitLen,
                IsOutput = pdo.IsOutput,
                MdpGenerated = pdo.MdpGenerated,
            };
        }

        /// <summary>
        /// Konvertierung von PDO-Entry Liste.
        /// </summary>
        /// <param name="pdoEntries">Zu konvertierende Liste</param>
        /// <returns>Konvertierte Liste</returns>
        public static List<PdoEntry> ConvertPdoEntries(List<EcEniSlavePdo.PdoEntry> pdoEntries)
        {
            if (Logger.InternalError.AssertArgument(pdoEntries != null, "EcMaster::EcSlaveCfgPdo::ConvertPdoEntries - Entry list shall not be null")) { return null; }

            List<PdoEntry> list = new List<PdoEntry>();

            foreach (EcEniSlavePdo.PdoEntry pdoEntry in pdoEntries)
            {
                if (pdoEntry != null)
                {
                    list.Add(new PdoEntry()
                    {
                        Fixed = pdoEntry.Fixed,
                        Name = pdoEntry.Name,
                        CustomProcessVariableName = pdoEntry.CustomProcessVariableName,
                        Index = pdoEntry.Index,
                        Subindex = pdoEntry.Subindex,
                        BitLen = pdoEntry.BitLen,
                        Comment = pdoEntry.Comment,
                        EnabledForExport = pdoEntry.EnabledForExport,
                        Datatype = pdoEntry.Datatype,
                        SwapData = (ESwapDataType)pdoEntry.SwapData,
                        RootVarName = pdoEntry.RootVarName,
                        IsInWatchlist = pdoEntry.IsInWatchlist,
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Konvertiert ein EcSlaveCfgPdo.Pdo in ein Pdo der EniDll. 
        /// </summary>
        /// <param name="pdo">Der Pdo.</param>
        /// <returns>Das konvertierte Pdo.</returns>
        public static EcEniSlavePdo.Pdo ConvertPdo(Pdo pdo, bool withEntries = false)
        {
            if (Logger.InternalError.AssertArgument(pdo != null, "EcMaster::EcSlaveCfgPdo::ConvertPdo - Argument shall not be null")) { return null; }

            EcEniSlavePdo.Pdo convertedPdo = new EcEniSlavePdo.Pdo()
            {
                Mandatory = pdo.Mandatory,
                Virtual = pdo.Virtual,
                Fixed = pdo.Fixed,
                Sm = pdo.Sm,
                Su = pdo.Su,
                Index = pdo.Index,
                Name = pdo.Name,
                BitLen = pdo.BitLen,
                IsOutput = pdo.IsOutput,
                MdpGenerated = pdo.MdpGenerated,

                Excluded = (pdo.Excluded != null) ? pdo.Excluded.ToList() : null,
                ExcludedSm = (pdo.ExcludedSm != null) ? pdo.ExcludedSm.ToList() : null,
            };

            // By default the converted PDO carries no entries. Pass withEntries = true to copy
            // them.
            if (withEntries)
            {
                convertedPdo.PdoEntries = ConvertPdoEntries(pdo.PdoEntries);
            }

            return convertedPdo;
        }

        /// <summary>
        /// Konvertierung von PDO-Entry Liste.
        /// </summary>
        /// <param name="pdoEntries">Zu konvertierende Liste</param>
        /// <returns>Konvertierte Liste</returns>
        public static List<EcEniSlavePdo.PdoEntry> ConvertPdoEntries(List<PdoEntry> pdoEntries)
        {
            if (Logger.InternalError.AssertArgument(pdoEntries != null, "EcMaster::EcSlaveCfgPdo::ConvertPdoEntries - Entry list shall not be null")) { return null; }

            List<EcEniSlavePdo.PdoEntry> list = new List<EcEniSlavePdo.PdoEntry>();

            foreach (PdoEntry pdoEntry in pdoEntries)
            {
                if (pdoEntry != null)
                {
                    list.Add(new EcEniSlavePdo.PdoEntry()
                    {
                        Fixed = pdoEntry.Fixed == true,
                        Name = pdoEntry.Name,
                        CustomProcessVariableName = pdoEntry.CustomProcessVariableName,
                        Index = pdoEntry.Index,
                        Subindex = pdoEntry.Subindex,
                        BitLen = pdoEntry.BitLen,
                        Comment = pdoEntry.Comment,
                        EnabledForExport = pdoEntry.EnabledForExport,
                        Datatype = pdoEntry.Datatype,
                        SwapData = (EcEniSlavePdo.ESwapDataType)pdoEntry.SwapData,
                        RootVarName = pdoEntry.RootVarName,
                        IsInWatchlist = pdoEntry.IsInWatchlist,
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Schreibt die PDOs in die ENI-Datei.
        /// </summary>
        /// <param name="pdos">Die PDOs.</param>
        /// <param name="skipUpdateDependencies">Abhängigkeiten nicht updaten wenn gesetzt.</param>
        public bool WritePdos(List<Pdo> pdos, bool skipUpdateDependencies = false)
        {
            // The passed list becomes Pdos before the write is attempted. If the update below
            // fails, the local state is already replaced and false is returned.
            this.Pdos = pdos;

            // Write changes to Gateway objects...
            foreach (EcGateway gateway in this.Slave.Gateways.Gateways)
            {
                // Write data to gateway object...
                gateway.RaiseObjectChanged(EcGateway.EObjectType.EWritePdos, new object[] { pdos });
            }

            // Update eni...
            bool isModified;
            // The copy runs from the local Pdos into the description file. isModified reports
            // whether anything there actually changed. The follow-up steps run only when something
            // did.
            if (!EcListHelper.Update(this.PdosModifier, new ItemListPdo(this.Pdos), new EcEniSlavePdo.ItemListPdo(this.Slave.EniSlave.PdosData.Pdos), out isModified)) return false;

            // Update slave dependencies...
            if (isModified && !skipUpdateDependencies)
            {
                // Update plc device...
                Slave.EniSlave.Device.VerifyUpdateDependencies(false);

                // Remember eni to list
                EcListHelper.Update(this.PdosModifier, new EcEniSlavePdo.ItemListPdo(this.Slave.EniSlave.PdosData.Pdos), new ItemListPdo(this.Pdos));
            }

            if (isModified)
            {
                Slave.Device.Notifier.Add(NotificationCode.EOnEditPdo, Slave);
            }

            // Update...
            if (isModified)
            {
                // Runs on every change. The skip flag is passed through and not used to suppress
                // the call.
                Slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        /// <summary>
        /// Aktualisiert Pdos in der ENI-Datei.
        /// </summary>
        /// <param name="pdo">Pdo.</param>
        /// <param name="excluded">Excluded</param>
        /// <param name="pdoEntries">PdoEntries.</param>
        /// <param name="skipUpdateDependencies">Abhängigkeiten nicht updaten wenn gesetzt.</param>
        /// <returns>Erfolg</returns>
        public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
        {
            if(!Pdos.Contains(pdo)) return false;

            if (excluded != null) pdo.Excluded = excluded;

            if (pdoEntries != null)
            {
                pdo.PdoEntries = pdoEntries;

                // Virtual is recomputed only if it was already set and the PDO is assigned. The
                // PDO becomes virtual when it has no entries, unless its sync manager is marked
                // virtual. Example: with a non-virtual SM and 0 entries, Virtual becomes true;
                // with 3 entries it becomes false.
                if (pdo.Virtual != null)
                {
                    if (pdo.Sm != null)
                    {
                        // pdo.Sm is used as a position in SyncManagers. A value of
                        // SyncManagers.Count or more throws ArgumentOutOfRangeException.
                        SyncManager sm = this.SyncManagers[(int) pdo.Sm];

                        if (sm.Virtual != null)
                        {
                            if (!sm.Virtual.Value)
                            {
                                pdo.Virtual = pdo.PdoEntries.Count == 0;
                            }
                        }
                        else
                        {
                            pdo.Virtual = pdo.PdoEntries.Count == 0;
                        }
                    }
                }
            }

            // This notification is also raised by WritePdos when something changes, so an edit
            // that changes something produces two notifications.
            Slave.Device.Notifier.Add(NotificationCode.EOnEditPdo, Slave);

            return WritePdos(this.Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Ein Pdo bei einem Slave einem SyncManager zuweisen.
        /// </summary>
        /// <param name="pdo">Das Pdo was zugewiesen oder abgewählt werden soll.</param>
        /// <param name="isAssigned">Zuweisen oder abwählen.</param>
        /// <param name="skipUpdateDependencies">Gibt an, ob die Abhängigkeiten nach der Aktion aktualisiert werden sollen.</param>
        /// <returns>Wahr wenn der Vorgang erfolgreich war.</returns>
        public bool ChangeAssignment(Pdo pdo, bool isAssigned, bool skipUpdateDependencies = false)
        {
            // The command is recorded before any check, so a call that later returns false is
            // still recorded.
            EcTestScriptManager.Rec(EcTestScriptManager.EcCmd.EChangePdoAssignment, () => new object[] { this.Slave.Address, pdo.Index, isAssigned ? 1 : 0 });

            if (isAssigned)
            {
                // Assigning fails if the PDO already has an SM, and unassigning fails if it has
                // none. In both cases nothing is written.
                if (pdo.Sm != null) return false;

                // Picks the first sync manager of the right direction by list position. It does
                // not check the start address, and it does not check ExcludedSm as GetSyncManagers
                // does.
                SyncManager pdosm = SyncManagers.FirstOrDefault(sm => sm.Type == (pdo.IsOutput ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs));

                if (pdosm == null) return false;

                pdo.Sm = (uint)SyncManagers.IndexOf(pdosm);
            }
            else
            {
                if (pdo.Sm == null) return false;

                pdo.Sm = null;
            }

            return WritePdos(this.Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Ein Pdo bei einem Slave einem SyncManager zuweisen.
        /// </summary>
        /// <param name="pdo">Das Pdo was zugewiesen oder abgewählt werden soll.</param>
        /// <param name="syncManager">SyncManager oder Null.</param>
        /// <returns>Wahr wenn der Vorgang erfolgreich war.</returns>
        public bool ChangeAssignment(Pdo pdo, uint? syncManager)
        {
            if (syncManager != null)
            {
                // Assigning to the SM the PDO already has does nothing and returns true. Any other
                // SM, including a change from one to another, goes on to assign.
                if (pdo.Sm != null && pdo.Sm == syncManager)
                {
                    return true;
                }

                pdo.Sm = syncManager.Value;

                // PDOs named in Excluded are unassigned from the same direction, each with
                // dependency updates skipped. One full WritePdos runs afterwards. Each inner call
                // still writes once, so n excluded PDOs cause n + 1 writes.
                foreach (uint excludedPdoIndex in pdo.Excluded)
                {
                    Pdo excludedPdo =
                        (pdo.IsOutput ? OutputPdos : InputPdos).FirstOrDefault(p => p.Index == excludedPdoIndex);

                    // Excluded indices with no matching PDO are skipped without error.
                    if (excludedPdo == null) continue;

                    this.ChangeAssignment(excludedPdo, false, true);
                }

                // This overload always returns true, even if WritePdos fails.
                this.WritePdos(this.Pdos, false);

                return true;
            }

            if (pdo.Sm == null)
            {
                return true;
            }

            pdo.Sm = null;

            this.WritePdos(this.Pdos, false);

            return true;
        }

        /// <summary>
        /// Verschieben des PDO's in der Reihenfolge um einen step nach links (-1) oder rechts (+1) wenn möglich.
        /// </summary>
        /// <param name="pdo">Das Pdo was verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        /// <returns>Gibt an ob das Verschieben möglich ist.</returns>
        public bool CanMovePdo(Pdo pdo, int step)
        {
            return MovePdo(pdo, step, true);
        }

        /// <summary>
        /// Verschieben des PDO's in der Reihenfolge um einen step nach links (-1) oder rechts (+1).
        /// </summary>
        /// <param name="pdo">Das Pdo was verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        public void MovePdo(Pdo pdo, int step)
        {
            if (!MovePdo(pdo, step, false))
            {
                Logger.InternalError.Assert(false, string.Format("EcMaster::EcSlaveCfgPdo::MovePdo - Can't move pdo [idx 0x{0:X4}] step {1}", pdo.Index, step));
            }
        }

        /// <summary>
        /// Verschieben des PDO's in der Reihenfolge um einen step nach links (-1) oder rechts (+1).
        /// </summary>
        /// <param name="pdo">Das Pdo was verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        /// <param name="tryOnly">Nur testen, nicht ausführen.</param>
        /// <returns>Gibt an, ob das Verschieben möglich ist.</returns>
        private bool MovePdo(Pdo pdo, int step, bool tryOnly = false)
        {
            // Copy all pdos to list...
            List<Pdo> eniPdoCopyList = pdo.IsOutput ? OutputPdos.ToList() : InputPdos.ToList();

            // Test or Move mon the PDO
            if (tryOnly)
            {
                // The check only requires that a neighbour exists. A move is refused if either the
                // PDO or its neighbour is MdpGenerated.
                List<Pdo> changedPdos = new List<Pdo>();
                if (!TestMovePdo(eniPdoCopyList, pdo, step, changedPdos)) return false;

                // The actual move does not repeat this MdpGenerated check, so MovePdo can move a
                // PDO that CanMovePdo rejects.
                return !changedPdos.Any(p => p.MdpGenerated);
            }
            
            // Move...
            if (!EcListHelper.MoveItem(eniPdoCopyList, pdo, step)) return false;

            // Re-add other dir. 
            if (pdo.IsOutput)
                eniPdoCopyList.AddRange(InputPdos);
            else
                eniPdoCopyList.AddRange(OutputPdos);

            // The reordered direction comes first and the other direction is appended. For
            // example, moving an input puts all inputs before all outputs. This holds regardless
            // of the order Pdos had before.
            return WritePdos(eniPdoCopyList, false);
        }

        /// <summary>
        /// Test Verschieben des PDOs.
        /// </summary>
        /// <param name="pdos">Liste von Pdos</param>
        /// <param name="pdo">PDO</param>
        /// <param name="step">Schritt</param>
        /// <param name="changedPdos">Veränderte Pdos.</param>
        /// <returns>Erfolg</returns>
        private static bool TestMovePdo(List<Pdo> pdos, Pdo pdo, int step, List<Pdo> changedPdos = null)
        {
            // Check pdos...
            if (pdos == null || pdo == null) return false;
            // Only single steps are allowed. Any other step value, including 0, fails.
            if (step != -1 && step != 1) return false;

            // Find Pdo index...
            int pdoIdx = pdos.FindIndex(p => p.Index == pdo.Index);

            // Found ?
            if (pdoIdx == -1 || pdoIdx + step < 0 || pdos.Count <= pdoIdx + step) return false;
            // Always true here, because the preceding check already returned for every
            // out-of-range case.
            if (pdoIdx + step >= 0 && pdoIdx + step < pdos.Count)
            {
                // Collect changed pdos...
                if (changedPdos != null)
                {
                    changedPdos.Add(pdos[pdoIdx]);
                    changedPdos.Add(pdos[pdoIdx + step]);
                }

                // Test ok.
                return true;
            }

            // Test failed.
            return false;
        }

        /// <summary>
        /// Verschieben des PDOEntrys in der Reihenfolge um einen step nach links (-1) oder rechts (+1) wenn möglich.
        /// </summary>
        /// <param name="pdo">Das Pdo dessen PdoEntries verschoben werden sollen.</param>
        /// <param name="pdoEntry">Der PdoEntry der verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        /// <returns>Gibt an ob das Verschieben möglich ist.</returns>
        public bool CanMovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step)
        {
            return MovePdoEntry(pdo, pdoEntry, step, true);
        }

        /// <summary>
        /// Verschieben des PDOEntrys in der Reihenfolge um einen step nach links (-1) oder rechts (+1).
        /// </summary>
        /// <param name="pdo">Das Pdo dessen PdoEntries verschoben werden sollen.</param>
        /// <param name="pdoEntry">Der PdoEntry der verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        public void MovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step)
        {
            if (!MovePdoEntry(pdo, pdoEntry, step, false))
            {
                Logger.InternalError.Assert(false, string.Format("EcMaster::EcSlaveCfgPdo::MovePdoEntry - Can't move pdo entry [pdo idx 0x{0:X4}, idx/subidx 0x{1:X4}/0x{2:X2}] step {3}", pdo.Index, pdoEntry.Index, pdoEntry.Subindex, step));
            }
        }

        /// <summary>
        /// Verschieben des PDOEntrys in der Reihenfolge um einen step nach links (-1) oder rechts (+1).
        /// </summary>
        /// <param name="pdo">Das Pdo dessen PdoEntries verschoben werden sollen.</param>
        /// <param name="pdoEntry">Der PdoEntry der verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        /// <returns>Gibt an, ob das Verschieben möglich ist.</returns>
        private bool MovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            // The move runs on a copy, so if Write or the move fails, pdo.PdoEntries is left
            // unchanged.
            List<PdoEntry> temp = pdo.PdoEntries.ToList();

            // On success Write replaces PdoEntries with the moved copy, which can also recompute
            // Virtual.
            return MovePdoEntry(temp, pdoEntry, step, tryOnly) && (tryOnly || Write(pdo, null, temp, false));
        }

        /// <summary>
        /// Verschieben des PDOEntrys in der Reihenfolge um einen step nach links (-1) oder rechts (+1).
        /// </summary>
        /// <param name="pdoEntries">Die PdoEntries die verschoben werden sollen.</param>
        /// <param name="pdoEntry">Der PdoEntry der verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        /// <returns>Gibt an, ob das Verschieben möglich ist.</returns>
        public bool MovePdoEntry(List<PdoEntry> pdoEntries, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            return MovePdoEntry((IList)pdoEntries, pdoEntry, step, tryOnly);
        }
        
        /// <summary>
        /// Verschieben eines Elements in der Liste um einen step nach links (-1) oder rechts (+1).
        /// </summary>
        /// <param name="itemList">Die Liste die verschoben werden sollen.</param>
        /// <param name="item">Das Element das verschoben werden soll.</param>
        /// <param name="step">Der Vorgang</param>
        private bool MovePdoEntry(IList itemList, object item, int step, bool tryOnly = false)
        {
            if (tryOnly)
                return EcListHelper.CanMoveItem(itemList, item, step);

            return EcListHelper.MoveItem(itemList, item, step);
        }

        /// <summary>
        /// Das Pdo.ItemList Implemementation.
        /// </summary>
        public class ItemListPdo : EcListHelper.IItemList
        {
            private readonly List<Pdo> PdoList;

            /// <summary>
            /// Initializes a new instance of the <see cref="ItemListPdo"/> class.
            /// </summary>
            /// <param name="list">liste.</param>
            public ItemListPdo(List<Pdo> list)
            {
                // The assertion helper returns true when the list is invalid, and then an
                // exception is thrown. The wrapper keeps the caller's list, so edits made through
                // it change that list directly.
                if (Logger.InternalError.AssertListArgument(list, "SeldaLor::EcSlaveCfgPdo.ItemListPdo::ctor(list)"))
                {
                    throw new ArgumentNullException("invalid pdo");
                }

                PdoList = list;
            }

            /// <summary>
            /// Holt das Element.
            /// </summary>
            /// <param name="idx">Index</param>
            /// <returns>Gibt den Item</returns>
            public EcListHelper.IItem Get(int idx)
            {
                return PdoList[idx];
            }

            /// <summary>
            /// Größe der Liste.
            /// </summary>
            /// <returns>Anzahl an Items.</returns>
            public int Size()
            {
                return PdoList.Count;
            }

            /// <summary>
            /// Leere die Liste.
            /// </summary>
            public void Clear() { PdoList.Clear(); }

            /// <summary>
            /// Hinzufügen einer PDO-Konfiguration.
            /// </summary>
            /// <param name="pdo">Pdo-Konfiguration</param>
            public void Add(Pdo pdo)
            {
                PdoList.Add(pdo);
            }

            /// <summary>
            /// Fügt einen Bereich von PDO-Konfigurationen hinzu.
            /// </summary>
            /// <param name="pdo">Pdo-Konfigurationen</param>
            public void AddRange(IEnumerable<Pdo> pdo)
            {
                PdoList.AddRange(pdo);
            }

            /// <summary>
            /// Entfernt eine Pdo-Konfiguration.
            /// </summary>
            /// <param name="pdo">Pdo-Konfiguration</param>
            public void Remove(Pdo pdo)
            {
                PdoList.Remove(pdo);
            }
        }

        /// <summary>
        /// Das PdoEntry.ItemList Implemementation.
        /// </summary>
        public class ItemListPdoEntry : EcListHelper.IItemList
        {
            private readonly List<PdoEntry> PdoEntryList;

            /// <summary>
            /// Initializes a new instance of the <see cref="ItemListPdoEntry"/> class.
            /// </summary>
            /// <param name="list">liste.</param>
            public ItemListPdoEntry(List<PdoEntry> list)
            {
                if (Logger.InternalError.AssertListArgument(list, "SeldaLor::EcSlaveCfgPdo.ItemListPdoEntry::ctor(list)"))
                {
                    throw new ArgumentNullException("invalid pdo");
                }
                PdoEntryList = list;
            }            

            /// <summary>
            /// Holt das Element.
            /// </summary>
            /// <param name="idx">Index</param>
            /// <returns>Gibt den Item</returns>
            public EcListHelper.IItem Get(int idx)
            {
                return PdoEntryList[idx];
            }

            /// <summary>
            /// Größe der Liste.
            /// </summary>
            /// <returns>Anzahl an Items.</returns>
            public int Size()
            {
                return PdoEntryList.Count;
            }
        }

        /// <summary>
        /// Implementation für die Modification des Eni.
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier
        {
            private readonly EcEniSlave EniSlave;
            
            /// <summary>
            /// Instanziieren.
            /// </summary>
            /// <param name="eniSlave">Pdo-Daten</param>
            public Modifier(EcEniSlave eniSlave)
            {
                // Create builds this in the constructor from Slave.EniSlave before its own null
                // check, so a device without a description entry throws here.
                if (Logger.InternalError.AssertArgument(eniSlave != null, "SeldaLor::EcSlaveCfgPdo.Modifier::ctor(eniSlave)")) { throw new ArgumentNullException("invalid eniSlave"); }

                EniSlave = eniSlave;
            }

            /// <summary>
            /// Fügt ein Element der ENI Datei in die Pdo-Item-Liste hinzu.
            /// </summary>
            /// <param name="items">Quelle.</param>
            /// <param name="item">Element.</param>
            /// <returns>Erfolg.</returns>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (item is EcSlaveCfgPdo.Pdo)
                {
                    EcSlaveCfgPdo.Pdo pdo = item as EcSlaveCfgPdo.Pdo;

                    // MDP-generated PDOs are reported as added without being written to the
                    // description file.
                    if (pdo.MdpGenerated)
                    {
                        return true;
                    }

                    // Copy to eni type...
                    EcEniSlavePdo.Pdo pdoEntry = new EcEniSlavePdo.Pdo()
                    {
                        PdoEntries = ConvertPdoEntries(pdo.PdoEntries),
                        ExcludedSm = pdo.ExcludedSm.ToList(),
                        Mandatory = pdo.Mandatory,
                        Virtual = pdo.Virtual,
                        Fixed = pdo.Fixed,
                        Sm = pdo.Sm,
                        Su = pdo.Su,
                        Index = pdo.Index,
                        Name = pdo.Name,
                        Excluded = pdo.Excluded.ToList(),
                        BitLen = pdo.BitLen,
                        IsOutput = pdo.IsOutput,
                        MdpGenerated = pdo.MdpGenerated,
                    };

                    // The final false argument is passed as it stands. Its meaning belongs to
                    // PdosData.Add.
                    var res = EniSlave.PdosData.Add(pdoEntry, pdoEntry.Excluded, pdoEntry.PdoEntries,
                                                    pdoEntry.IsOutput, false);
                    return res;
                }
                else if (items is ItemListPdo && item is EcEniSlavePdo.Pdo)
                {
                    ItemListPdo pdoList = items as ItemListPdo;
                    EcEniSlavePdo.Pdo eniPdo = item as EcEniSlavePdo.Pdo;

                    EcSlaveCfgPdo.Pdo pdo = new EcSlaveCfgPdo.Pdo()
                    {
                        PdoEntries = ConvertPdoEntries(eniPdo.PdoEntries),
                        ExcludedSm = eniPdo.ExcludedSm.ToList(),
                        Mandatory = eniPdo.Mandatory,
                        Virtual = eniPdo.Virtual,
                        Fixed = eniPdo.Fixed,
                        Sm = eniPdo.Sm,
                        Su = eniPdo.Su,
                        Index = eniPdo.Index,
                        Name = eniPdo.Name,
                        Excluded = eniPdo.Excluded.ToList(),
                        BitLen = eniPdo.BitLen,
                        IsOutput = eniPdo.IsOutput,
                        MdpGenerated = eniPdo.MdpGenerated,
                    };

                    pdoList.Add(pdo);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Ändert das Element.
            /// </summary>
            /// <param name="src">Quelle.</param>
            /// <param name="dst">Ziel.</param>
            /// <returns>Erfolg.</returns>
            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                if (src is Pdo && dst is EcEniSlavePdo.Pdo)
                {
                    Pdo pdo = src as Pdo;
                    EcEniSlavePdo.Pdo eniPdo = dst as EcEniSlavePdo.Pdo;
                    
                    // The branch below runs only when at least one description-file entry has no
                    // EcPdoEntryObject.
                    int ncsPdoEntris = eniPdo.PdoEntries.Count(p => p.EcPdoEntryObject != null);
                    if (ncsPdoEntris != eniPdo.PdoEntries.Count)
                    {
                        int pdoCsPdoEntris = pdo.PdoEntries.Count(p => p.Name == null);
                        int eniCsPdoEntris = eniPdo.PdoEntries.Count(p => p.Name == null);

                        // When either side has more than one entry with a null Name, only the SM
                        // assignment is synced and the entries are left alone. If the SMs are
                        // already equal, the method returns true without writing.
                        if ((pdoCsPdoEntris > 1 || eniCsPdoEntris > 1))
                        {
                            return ((!pdo.Sm.HasValue ? "" : pdo.Sm.Value.ToString()) == (!eniPdo.Sm.HasValue ? "" : eniPdo.Sm.Value.ToString())) ||
                                   EniSlave.PdosData.ChangeAssignment(eniPdo, pdo.Sm, false);
                        }
                    }

                    // Convert...
                    List<EcEniSlavePdo.PdoEntry> pdoEntris = ConvertPdoEntries(pdo.PdoEntries);

                    // Copy Eni-Object...
                    for (int i = 0; i < Math.Min(eniPdo.PdoEntries.Count, pdoEntris.Count); i++)
                    {
                        // Entries are matched by position. Only pairs that agree on Index and
                        // Subindex, with a null subindex counted as 0, keep the existing
                        // EcPdoEntryObject. Both-unnamed pairs also keep the old BitLen.
                        EcEniSlavePdo.PdoEntry source = pdoEntris[i];
                        EcEniSlavePdo.PdoEntry destination = eniPdo.PdoEntries[i];

                        if (source.Index == destination.Index && 
                            (source.Subindex ?? 0) == (destination.Subindex ?? 0))
                        {
                            if (source.Name == null && destination.Name == null)
                            {
                                source.BitLen = destination.BitLen;
                                source.EcPdoEntryObject = destination.EcPdoEntryObject;
                            }
                            else
                            {
                                source.EcPdoEntryObject = destination.EcPdoEntryObject;
                            }
                        }
                    }

                    // Overwrite...
                    eniPdo.PdoEntries = pdoEntris;
                    eniPdo.ExcludedSm = pdo.ExcludedSm.ToList();
                    eniPdo.Mandatory = pdo.Mandatory;
                    eniPdo.Virtual = pdo.Virtual;
                    eniPdo.Fixed = pdo.Fixed;
                    eniPdo.Sm = pdo.Sm;
                    eniPdo.Su = pdo.Su;
                    eniPdo.Index = pdo.Index;
                    eniPdo.Name = pdo.Name;
                    eniPdo.Excluded = pdo.Excluded.ToList();
                    eniPdo.BitLen = pdo.BitLen;
                    eniPdo.IsOutput = pdo.IsOutput;
                    eniPdo.MdpGenerated = pdo.MdpGenerated;

                    // Everything is copied before writing, so the written lists are fresh copies
                    // of the local lists.
                    return EniSlave.PdosData.Write(eniPdo, eniPdo.Excluded, eniPdo.PdoEntries, false);
                }
                else if (src is EcEniSlavePdo.Pdo && dst is Pdo)
                {
                    EcEniSlavePdo.Pdo eniPdo = src as EcEniSlavePdo.Pdo;
                    
                    (dst as Pdo).PdoEntries = ConvertPdoEntries(eniPdo.PdoEntries);
                    (dst as Pdo).ExcludedSm = eniPdo.ExcludedSm.ToList();
                    (dst as Pdo).Mandatory = eniPdo.Mandatory;
                    (dst as Pdo).Virtual = eniPdo.Virtual;
                    (dst as Pdo).Fixed = eniPdo.Fixed;
                    (dst as Pdo).Sm = eniPdo.Sm;
                    (dst as Pdo).Su = eniPdo.Su;
                    (dst as Pdo).Index = eniPdo.Index;
                    (dst as Pdo).Name = eniPdo.Name;
                    (dst as Pdo).Excluded = eniPdo.Excluded.ToList();
                    (dst as Pdo).BitLen = eniPdo.BitLen;
                    (dst as Pdo).IsOutput = eniPdo.IsOutput;
                    (dst as Pdo).MdpGenerated = eniPdo.MdpGenerated;

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Entfernt ein Element der ENI Datei.
            /// </summary>
            /// <param name="items">Quelle.</param>
            /// <param name="item">Element.</param>
            /// <returns>Erfolg</returns>
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item)
            {
                if (item is EcEniSlavePdo.Pdo)
                {
                    EcEniSlavePdo.Pdo eniPdo = item as EcEniSlavePdo.Pdo;
                    return EniSlave.PdosData.Delete(eniPdo);
                }
                else if (items is ItemListPdo && item is Pdo)
                {
                    ItemListPdo pdoList = items as ItemListPdo;
                    Pdo pdo = item as Pdo;
                    pdoList.Remove(pdo);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Vergleicht den Item.
            /// </summary>
            /// <param name="src">Quelle.</param>
            /// <param name="dst">Ziel.</param>
            /// <returns>Erfolg.</returns>
            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst)
            {
                // An empty name list means no properties are excluded, so every compared property
                // must match.
                return EcListHelper.PropertiesEquals(src, dst, new string[]
                {
                });
            }

            /// <summary>
            /// Aktualisiert die Item-Liste.
            /// </summary>
            /// <param name="src">Quelle.</param>
            /// <param name="dst">Ziel.</param>
            /// <returns>Erfolg.</returns>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst)
            {
                if (dst is EcEniSlavePdo.ItemListPdo)
                {
                    // Any source item that is not a description-file PDO becomes null, and the
                    // IsOutput filter would then throw.
                    List<EcEniSlavePdo.Pdo> pdoList = src.Select(i => i as EcEniSlavePdo.Pdo).ToList();

                    // The order is applied separately for outputs and inputs, so only the relative
                    // order within each direction is kept.
                    EniSlave.PdosData.MovePdos(pdoList.Where(i => i.IsOutput), true);
                    EniSlave.PdosData.MovePdos(pdoList.Where(i => !i.IsOutput), false);
                    return true;
                }
                else if (dst is ItemListPdo)
                {
                    ItemListPdo pdoList = dst as ItemListPdo;
                    // The target is emptied and refilled in src order. A non-Pdo source item would
                    // be added as null.
                    pdoList.Clear();
                    pdoList.AddRange(src.Select(i => i as Pdo));

                    return true;
                }

                return false;
            }
        }

        //----------------------------------------------------------------------${
    }
}
