/*
 * Exposes the SoE init commands and object dictionary entries of one older-format slave, read
 * lazily from its ENI slave's SoeData. Each list property builds its list on first access and
 * keeps it for the life of the instance. The add, edit, move and remove methods do not change
 * those lists or the ENI data themselves. Instead they record a change-log entry keyed by the
 * slave's UniqueSlaveId and then refresh the device's dependencies. The static helpers find init
 * commands in the ENI data and convert them between this model and the ENI model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;
using Topology;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    public class EcSlaveCfgSoe
    {
        #region Member declarations

        private readonly EcSlave slave;
        /// <summary>
        /// Both lists are null until their property is first read and are never reset afterwards,
        /// so changes made later through the change methods do not show up in them.
        /// </summary>
        private List<InitCmd> initCmds;
        private List<OdEntry> odEntries;

        #endregion

        #region Property declarations

        public ReadOnlyCollection<InitCmd> InitCmds
        {
            get
            {
                if (this.initCmds == null)
                {
                    this.initCmds = new List<InitCmd>();

                    // Needs a network description entry for the node; without one the list stays
                    // empty.
                    if (this.slave.GetEniSlave() != null)
                    foreach (var initCmdCfg in this.slave.GetEniSlave().SoeData.InitCmds)
                    {
                        var initCmd = new InitCmd
                                          {
                                              Data = initCmdCfg.Data,
                                              Comment = initCmdCfg.Comment,
                                              Idn = initCmdCfg.Idn,
                                              Chn = initCmdCfg.Chn, 
                                              Fixed = initCmdCfg.Fixed
                                          };

                        // Each transition is cast by numeric value into
                        // EcSlaveCfgInitCmd.ETransition, so the two enums must keep matching
                        // values.
                        foreach (var transition in initCmdCfg.Transition)
                        {
                            initCmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
                        }

                        this.initCmds.Add(initCmd);
                    }
                }

                // AsReadOnly wraps the cached list without copying it, so every call returns a
                // view of the same list.
                return this.initCmds.AsReadOnly();
            }
        }

        public ReadOnlyCollection<OdEntry> OdEntries
        {
            get
            {
                if (this.odEntries == null)
                {
                    this.odEntries = new List<OdEntry>();

                    // A missing ENI slave on first read leaves an empty list, and that empty list
                    // is cached and never filled later.
                    if (this.slave.GetEniSlave() != null)
                    foreach (var odEntry in this.slave.GetEniSlave().SoeData.OdEntries)
                    {
                        // The entry keeps the ENI object for its conversion methods. The listed
                        // properties, including IndexToWrite and EnumValues, are computed once
                        // here.
                        var newOdEntry = new OdEntry(odEntry)
                                             {
                                                 Name = odEntry.Name,
                                                 Index = odEntry.Index,
                                                 IndexToWrite = odEntry.GenerateIndexToWrite(),
                                                 ValueAsString = odEntry.ValueAsString,
                                                 Value = odEntry.Value,
                                                 EnumValues = odEntry.GetValueSegments()
                                             };

                        this.odEntries.Add(newOdEntry);
                    }
                }

                return this.odEntries.AsReadOnly();
            }
        }

        #endregion

        #region Construction

        private EcSlaveCfgSoe(EcSlave slave)
        {
            this.slave = slave;
        }

        public static EcSlaveCfgSoe Create(EcSlave slave)
        {
            // When the logger's check returns true, no instance is made and null is returned.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveCfgSoe(slave);
        }

        #endregion

        #region External methods

        public void Read()
        {
            
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Matches on Idn and Chn only. With duplicates, the first command in ENI order wins, and
        /// no match gives null.
        /// </summary>
        internal static EcEniSlaveSoe.InitCmd FindEniInitCmd(EcEniSlave slaveCfg, InitCmd initCmd)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slaveCfg != null, "slaveCfg"))
            {
                return null;
            }

            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return null;
            }

            return slaveCfg.SoeData.InitCmds.FirstOrDefault(x => x.Idn == initCmd.Idn && x.Chn == initCmd.Chn);
        }

        /// <summary>
        /// Builds a new ENI command from this model's command, copying its fields and casting each
        /// transition by numeric value.
        /// </summary>
        internal static EcEniSlaveSoe.InitCmd FromEniInitCmd(InitCmd initCmd)
        {
            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return null;
            }

            var result = new EcEniSlaveSoe.InitCmd()
                             {
                                 Chn = initCmd.Chn,
                                 Idn = initCmd.Idn,
                                 Data = initCmd.Data,
                                 Comment = initCmd.Comment,
                                 Fixed = initCmd.Fixed
                             };

            foreach (var transition in initCmd.Transition)
            {
                result.Transition.Add((EcEniSlaveInitCmd.ETransition)transition);
            }

            return result;
        }

        /// <summary>
        /// The reverse of the overload above, building a new InitCmd from an ENI command in the
        /// same way.
        /// </summary>
        internal static InitCmd FromEniInitCmd(EcEniSlaveSoe.InitCmd initCmd)
        {
            if (EcResources.Logger.InternalError.AssertArgument(initCmd != null, "initCmd"))
            {
                return null;
            }

            var result = new InitCmd
                             {
                                 Chn = initCmd.Chn,
                                 Idn = initCmd.Idn,
                                 Data = initCmd.Data,
                                 Comment = initCmd.Comment,
                                 Fixed = initCmd.Fixed
                             };

            foreach (var transition in initCmd.Transition)
            {
                result.Transition.Add((EcSlaveCfgInitCmd.ETransition)transition);
            }

            return result;
        }

        #endregion

        #region External methods

        public bool AddInitCmd(InitCmd initCmd)
        {
            // Records the addition as change kind Code124 with the slave id and the command, then
            // refreshes dependencies; always returns true.
            this.slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code124, new object[] { this.slave.UniqueSlaveId, initCmd });

            this.slave.Device.UpdateDependencies(false);

            return true;
        }

        public bool EditInitCmd(InitCmd initCmd)
        {
            // Same pattern as AddInitCmd, with change kind Code125.
            this.slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code125, new object[] { this.slave.UniqueSlaveId, initCmd });

            this.slave.Device.UpdateDependencies(false);

            return true;
        }

        public bool MoveInitCmd(InitCmd initCmd, int step, bool tryOnly = false)
        {
            // A command without a match in the ENI data, by Idn and Chn, refuses the move.
            var initCmdCfg = EcSlaveCfgSoe.FindEniInitCmd(this.slave.GetEniSlave(), initCmd);
            if (initCmdCfg == null)
            {
                return false;
            }

            // Whether step fits the command's current position is decided by CanMoveInitCmd.
            if (!this.slave.GetEniSlave().SoeData.CanMoveInitCmd(initCmdCfg, step))
            {
                return false;
            }

            // tryOnly answers whether the move is possible without logging it or refreshing
            // dependencies.
            if (tryOnly)
            {
                return true;
            }

            // Unlike add, edit and remove, this payload also carries step.
            this.slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code126, new object[] { this.slave.UniqueSlaveId, initCmd, step });

            this.slave.Device.UpdateDependencies(false);

            return true;
        }

        public bool RemoveInitCmd(InitCmd initCmd)
        {
            // Same pattern as AddInitCmd, with change kind Code127.
            this.slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code127, new object[] { this.slave.UniqueSlaveId, initCmd });
            this.slave.Device.UpdateDependencies(false);

            return true;
        }

        #endregion

        #region Nested Types

        public class InitCmd : EcSlaveCfgInitCmd
        {
            /// <summary>
            /// Splits Idn into bit 15 as a 0/1 flag, bits 12 to 14 as a set of 0 to 7 and bits 0 to
            /// 11 as the number, and turns Chn into a letter counted from A. For example, Idn
            /// 0x8003 with Chn 1 gives adt 0x8000, set 0 and id 3, so the name is S-1-0.3.B; Idn
            /// 0x7005 with Chn 0 gives S-0-7.5.A. Bits above 15 are dropped.
            /// </summary>
            public override string GenerateName()
            {
                var adt = (this.Idn & 0x8000);
                var set = (this.Idn & 0x7000) >> 12;
                var id = (this.Idn & 0x0FFF);
                return string.Format("S-{0}-{1}.{2}.{3}", adt != 0 ? "1" : "0", set, id, (char)('A' + this.Chn));
            }

            public uint Idn { get; set; }

            public uint Chn { get; set; }

            public bool Fixed { get; set; }
        }

        public class OdEntry
        {
            /// <summary>
            /// The ENI entry this one was built from; all four conversion methods pass straight
            /// through to it.
            /// </summary>
            private readonly EcEniSlaveSoe.SoeOdEntry odEntry;

            public string Name { get; set; }

            public uint Index { get; set; }

            public string IndexToWrite { get; set; }

            public object Value { get; set; }

            public string ValueAsString { get; set; }

            public System.Collections.IEnumerable EnumValues { get; set; }

            /// <summary>
            /// Internal, so code outside the assembly cannot create entries.
            /// </summary>
            internal OdEntry(EcEniSlaveSoe.SoeOdEntry odEntry)
            {
                this.odEntry = odEntry;
            }

            public string ValueToByteArrayString(object newValue)
            {
                return this.odEntry.ValueToByteArrayString(newValue);
            }

            public object ByteArrayStringToValue(string newValue)
            {
                return this.odEntry.ByteArrayStringToValue(newValue);
            }

            public string ValueToString(object newValue)
            {
                return this.odEntry.ValueToString(newValue);
            }

            public string ValueToFormattedString(object newValue)
            {
                return this.odEntry.ValueToFormattedString(newValue);
            }
        }

        #endregion
    }
}
