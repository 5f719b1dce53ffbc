/*
 * Builds a list of process variables for one slave from its ENI data, linking each one to the
 * configured PDO and PDO entry it refers to and attaching any matching alias entries. Read
 * rebuilds the read-only Variables collection. WriteName and WriteComment edit the linked PDO
 * entry and then write the whole PDO back through the slave's PDO data. The create, delete, move
 * and alias operations leave the list alone: they record a change-log entry on the device and
 * then, unless asked to skip, run the device's dependency update. CanMoveVariable and
 * CalculatePdoOffset look up the slave's ENI data and hand the work to it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    public class EcSlaveCfgVariables
    {
        private readonly EcSlave _slave;

        public EcSlave Slave { get { return _slave; } }

        public ReadOnlyCollection<Variable> Variables { get; protected set; }

        /// <summary>
        /// Private so that instances come from Create; Variables starts as an empty read-only list,
        /// so callers see an empty collection rather than null until Read succeeds.
        /// </summary>
        private EcSlaveCfgVariables(EcSlave slave)
        {
            _slave = slave;
            Variables = new List<Variable>().AsReadOnly();
        }

        public static EcSlaveCfgVariables Create(EcSlave slave)
        {
            // When AssertArgument returns true for the slave != null check, no instance is built
            // and null is returned to the caller.
            if (Logger.InternalError.AssertArgument(slave != null, "Parameter 'slave' is null")) return null;
            return new EcSlaveCfgVariables(slave);
        }

        /// <summary>
        /// Builds into a local list and swaps Variables only at the end, so the previous collection
        /// stays visible until every variable has been built; returns true on both paths.
        /// </summary>
        public bool Read()
        {
            var varList = new List<Variable>();

            // Without an ENI slave the method returns early, leaving the current Variables
            // unchanged rather than clearing them.
            if (_slave.GetEniSlave() == null)
            {
                return true;
            }

            foreach (var eniVar in _slave.GetEniSlave().VariablesData.Variables)
            {
                // Pdo is the first configured PDO with the same index, or null when none matches;
                // this lookup compares the index only, not the direction.
                var variable = new Variable(this)
                {
                    Path = eniVar.Path,
                    Name = eniVar.Name,
                    CustomName = eniVar.CustomName,
                    Comment = eniVar.Comment,
                    Offset = eniVar.Offset,
                    Size = eniVar.Size,
                    DataType = eniVar.DataType,
                    IsInput = eniVar.IsInput,
                    IsAlignmentEntry = eniVar.IsAlignmentEntry,
                    PdoIndex = eniVar.PdoIndex,
                    PdoEntryIndex = eniVar.PdoEntryIndex,
                    PdoEntrySubIndex = eniVar.PdoEntrySubIndex,
                    Pdo = _slave.PdosData.Pdos.FirstOrDefault(pdo => pdo.Index == eniVar.PdoIndex),
                    SortingOrder = eniVar.SortingOrder,
                };
                if (variable.Pdo != null)
                {
                    // Entries match on index and subindex, where an entry with no subindex matches
                    // only an ENI subindex of 0; for example, ENI subindex 0 matches both a null
                    // and a 0 subindex.
                    var pdoEntries = variable.Pdo.PdoEntries.Where(pdoEntry => (pdoEntry.Index == eniVar.PdoEntryIndex) && ((pdoEntry.Subindex.HasValue == true) && (pdoEntry.Subindex.Value == eniVar.PdoEntrySubIndex) || (pdoEntry.Subindex.HasValue == false) && (eniVar.PdoEntrySubIndex == 0))).ToList();
                    // The first match is the default link and stays in place if the ambiguity step
                    // below can't resolve anything.
                    if (pdoEntries.Count >= 1)
                    {
                        variable.PdoEntry = pdoEntries[0];
                    }
                    // With several matches, the ENI entry's position in its own PDO's entry list
                    // picks the entry at the same position in the configured PDO; for example,
                    // position 3 selects entry [3] if the configured PDO has at least 4 entries,
                    // otherwise the first match is kept.
                    if (pdoEntries.Count > 1)
                    {
                        if (eniVar.PdoEntry != null)
                        {
                            var pdoEntryIndex = eniVar.Pdo.PdoEntries.IndexOf(eniVar.PdoEntry);
                            if (pdoEntryIndex != -1)
                            {
                                if (variable.Pdo.PdoEntries.Count > pdoEntryIndex)
                                {
                                    variable.PdoEntry = variable.Pdo.PdoEntries[pdoEntryIndex];
                                }
                            }
                        }
                    }
                }

                // Aliases are attached when they name the same PDO index, entry index and subindex
                // (a missing subindex counts as 0) and their IsOutput differs from the variable's
                // IsInput; when the ENI variable has no PdoEntry, no alias is attached.
                foreach (var aliasVar in _slave.GetEniSlave().VariablesData.AliasList.Where(aliasVar => (eniVar.PdoEntry != null) && (aliasVar.PdoIndex == eniVar.Pdo.Index) && (aliasVar.PdoEntryIndex == eniVar.PdoEntry.Index) && (aliasVar.PdoEntrySubIndex == (eniVar.PdoEntry.Subindex ?? 0)) && (aliasVar.IsOutput != eniVar.IsInput)))
                {
                    var aliasVariable = new AliasVariable
                    {
                        FullName = aliasVar.FullName,
                        AbsoluteOffset = aliasVar.AbsoluteOffset,
                        Name = aliasVar.Name,
                        Size = aliasVar.Size,
                    };
                    variable.AliasList.Add(aliasVariable);
                }

                varList.Add(variable);
            }

            // Replaces the collection as a whole, so references to the old read-only list keep the
            // old variables.
            Variables = varList.AsReadOnly();

            return true;
        }

        /// <summary>
        /// Does nothing when the variable has no linked PDO entry; with changeCompleteVariableName
        /// it sets the custom process variable name, otherwise it renames the entry and propagates
        /// the rename to its root-name group.
        /// </summary>
        public void WriteName(Variable variable, string variableName, bool changeCompleteVariableName, bool skipUpdateDependencies = false)
        {
            if (variable.PdoEntry == null)
            {
                return;
            }

            if (changeCompleteVariableName)
            {
                variable.PdoEntry.CustomProcessVariableName = variableName;
            }
            else
            {
                variable.PdoEntry.Name = variableName;
            }

            if (!changeCompleteVariableName)
            {
                // The old root name is captured before the loop, so every entry in the same PDO
                // that shares it, including this one, gets the new name; for example, all entries
                // with root "Axis1" take variableName.
                var rootVarName = variable.PdoEntry.RootVarName;
                if (rootVarName != null)
                {
                    foreach (var pdoEntry in variable.Pdo.PdoEntries.Where(pe => pe.RootVarName == rootVarName))
                    {
                       pdoEntry.RootVarName = variableName;
                    }
                }
                
            }

            // Writes the whole PDO back with a copied list of all its entries, not just the
            // changed one.
            _slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), false);
        }

        /// <summary>
        /// Same pattern as WriteName: skips unlinked variables, edits the entry, then writes the
        /// full PDO.
        /// </summary>
        public void WriteComment(Variable variable, string comment)
        {
            if (variable.PdoEntry == null)
            {
                return;
            }

            variable.PdoEntry.Comment = comment;
            _slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), false);
        }

        /// <summary>
        /// Only records the request as a change-log entry carrying slave id, PDO, name, type name,
        /// bit size and bit count; the in-memory Variables list is not touched here.
        /// </summary>
        internal bool CreateVariable(EcSlaveCfgPdo.Pdo pdo, string varName, EcEniSlaveCoe.OdDataType dataType, uint numberOfBitsToAdd, bool skipUpdateDependencies = false)
        {
            _slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code138, new object[] { _slave.UniqueSlaveId, pdo, varName, dataType.Name, dataType.BitSize, numberOfBitsToAdd });
            // The skip flag lets callers record several changes and run the dependency update once
            // at the end.
            if (skipUpdateDependencies == false)
                _slave.Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// The alias change-log entry identifies the PDO and entry by index, subindex and direction
        /// rather than by object reference.
        /// </summary>
        internal bool CreateAliasVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint varOffset, string newname, EcEniSlaveCoe.OdDataType dataType, bool skipUpdateDependencies = false)
        {
            _slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code144, new object[] { _slave.UniqueSlaveId, pdo.Index, pdoEntry.Index, pdoEntry.Subindex, pdo.IsOutput, varOffset, newname, dataType.Name, dataType.BitSize });
            if (skipUpdateDependencies == false)
                _slave.Device.UpdateDependencies(false);
            return true;
        }

        public bool DeleteVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, bool skipUpdateDependencies = false)
        {
            // Logs the PDO and entry objects themselves, as CreateVariable does.
            _slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code139, new object[] { _slave.UniqueSlaveId, pdo, pdoEntry });
            if (skipUpdateDependencies == false)
                _slave.Device.UpdateDependencies(false);
            return true;
        }

        public bool WriteAliasName(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, string newname, bool skipUpdateDependencies = false)
        {
            // Uses the same index-based identification as CreateAliasVariable, plus the offset
            // that selects the alias.
            _slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code146, new object[] { _slave.UniqueSlaveId, pdo.Index, pdoEntry.Index, pdoEntry.Subindex, pdo.IsOutput, offset, newname });
            if (skipUpdateDependencies == false)
                _slave.Device.UpdateDependencies(false);
            return true;
        }

        public bool DeleteAlias(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, bool skipUpdateDependencies = false)
        {
            // Same key fields as WriteAliasName, without a new name.
            _slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code145, new object[] { _slave.UniqueSlaveId, pdo.Index, pdoEntry.Index, pdoEntry.Subindex, pdo.IsOutput, offset });
            if (skipUpdateDependencies == false)
                _slave.Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Returns false when either the ENI PDO (matched by direction and index) or the ENI entry
        /// can't be found; otherwise the ENI variable data decides.
        /// </summary>
        public bool CanMoveVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, int step)
        {
            var pdoEni = _slave.GetEniSlave().PdosData.Pdos.FirstOrDefault(p => (p.IsOutput == pdo.IsOutput) && (p.Index == pdo.Index));
            if (pdoEni == null)
            {
                return false;
            }
            // Unlike Read, a missing subindex is not mapped to 0 here; the two subindex values are
            // compared directly.
            var pdoEntryEni = pdoEni.PdoEntries.FirstOrDefault(pe => (pe.Index == pdoEntry.Index) && (pe.Subindex == pdoEntry.Subindex));
            if (pdoEntryEni == null)
            {
                return false;
            }
            return _slave.GetEniSlave().VariablesData.CanMoveVariable(pdoEni, pdoEntryEni, step);
        }

        /// <summary>
        /// Records the move with its step and does not itself call CanMoveVariable.
        /// </summary>
        public bool MoveVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, int step, bool skipUpdateDependencies = false)
        {
            _slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code140, new object[] { _slave.UniqueSlaveId, pdo, pdoEntry, step });
            if (skipUpdateDependencies == false)
                _slave.Device.UpdateDependencies(false);
            return true;
        }

        public uint CalculatePdoOffset(EcSlaveCfgPdo.Pdo pdo)
        {
            // Requires an ENI slave to exist, since the result of GetEniSlave is used without a
            // null check.
            return _slave.GetEniSlave().VariablesData.CalculatePdoOffset(pdo.Index, pdo.IsOutput);
        }

        /// <summary>
        /// Holds the fields copied from a matching ENI alias entry during Read.
        /// </summary>
        public class AliasVariable
        {
            public string Name { get; set; }
            public string FullName { get; set; }
            public uint AbsoluteOffset { get; set; }
            public uint Size { get; set; }
        }

        public class Variable
        {
            /// <summary>
            /// Typed as object; the Slave property resolves a slave only when the parent is an
            /// EcSlaveCfgVariables.
            /// </summary>
            private object _parent;
            
            public string Path { get; set; }
            public string Name { get; set; }
            public string CustomName { get; set; }
            public uint Offset { get; set; }
            public uint Size { get; set; }
            public string DataType { get; set; }
            public bool IsInput { get; set; }
            public bool IsAlignmentEntry { get; set; }
            public string Comment { get; set; }

            public uint PdoIndex { get; set; }
            public uint PdoEntryIndex { get; set; }
            public uint PdoEntrySubIndex { get; set; }
            public EcSlaveCfgPdo.Pdo Pdo { get; set; }
            public EcSlaveCfgPdo.PdoEntry PdoEntry { get; set; }
            public uint SortingOrder { get; set; }
            public bool IsForced { get; set; }
            public bool IsInWatchlist { get; set; }
            
            public List<AliasVariable> AliasList { get; set; }

            /// <summary>
            /// CustomName wins when set; otherwise Path and Name are joined. For example, Path
            /// "Inputs." with Name "Status" gives "Inputs.Status", while an empty Name with that
            /// Path gives "Inputs.null".
            /// </summary>
            public string FullName
            {
                get
                {
                    if (string.IsNullOrEmpty(CustomName) == false)
                    {
                        return CustomName;
                    }
                    if (string.IsNullOrEmpty(Path) && string.IsNullOrEmpty(Name))
                    {
                        return string.Empty;
                    }

                    if (string.IsNullOrEmpty(Name) == false)
                    {
                        return Path + Name;
                    }
                    return Path + "null";
                }
            }

            public EcSlave Slave
            {
                get
                {
                    var slaveCfgVariables = _parent as EcSlaveCfgVariables;
                    if (slaveCfgVariables != null)
                    {
                        return slaveCfgVariables.Slave;
                    }
                    return null;
                }
            }

            public Variable(object parent)
            {
                _parent = parent;
                // Initialized here so Read can add aliases without a null check.
                AliasList = new List<AliasVariable>();
            }
        }
    }
}
