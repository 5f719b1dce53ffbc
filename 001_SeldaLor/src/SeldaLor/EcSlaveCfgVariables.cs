/*
 * Mirrors one slave's process variables and aliases between the engine's ENI slave data and
 * editable configuration lists. Read snapshots the engine variables into read-only Variable
 * objects with their matching aliases. It then pulls the engine lists into ConfigVariables and
 * ConfigAliasList through EcListHelper.Update, driven by Modifier and ModifierAliasList. The add,
 * delete and Write methods for the lists edit the config side and push it back with the same
 * helpers, notifying and refreshing slave dependencies only when the engine changed. Name,
 * comment, export and watchlist edits go to the resolved PDO entry and are saved through
 * PdosData.Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using EcEniEngine;
using System.Xml.Serialization;


namespace SeldaLor {
    /// <summary>
    /// Holds the config lists as the editable mirror of the ENI slave. The item-list wrappers are
    /// built around these same List instances, so the list helper's add and remove calls change
    /// these lists in place.
    /// </summary>
    public class EcSlaveCfgVariables {
        public EcSlave Slave {
            get {
                return slave;
            }
        }

        /// <summary>
        /// Replaced as a whole by Read and never edited in place. It stays empty until Read runs on
        /// a slave that has an EniSlave.
        /// </summary>
        public ReadOnlyCollection<Variable> Variables {
            get {
                return variables;
            }
            protected set {
                variables = value;
            }
        }

        /// <summary>
        /// The public setter only swaps the list without touching the engine. WriteVariables
        /// assigns the list and then pushes it to the ENI slave.
        /// </summary>
        public List<ConfigVariable> ConfigVariables {
            get {
                return configVariables;
            }
            set {
                configVariables = value;
            }
        }

        /// <summary>
        /// Assigned by WriteAliasList before each push to the engine. Read refills it from the
        /// engine's alias list through ModifierAliasList.
        /// </summary>
        public List<ConfigAliasVariable> ConfigAliasList {
            get {
                return configAliasList;
            }
            protected set {
                configAliasList = value;
            }
        }

        private readonly EcSlave slave;
        /// <summary>
        /// Both modifiers are bound to the EniSlave that the slave held at construction. Read, the
        /// write methods and the move methods look up slave.EniSlave again on every call.
        /// </summary>
        private readonly Modifier modifier;
        private readonly ModifierAliasList aliasModifier;
        private ReadOnlyCollection<Variable> variables;
        private List<ConfigVariable> configVariables;
        private List<ConfigAliasVariable> configAliasList;

        /// <summary>
        /// Needs a slave whose EniSlave is set, because Modifier and ModifierAliasList throw
        /// ArgumentNullException otherwise. All three lists start empty, so callers never see null
        /// before Read.
        /// </summary>
        private EcSlaveCfgVariables(EcSlave slave) {
            this.slave = slave;
            modifier = new Modifier(slave, this.slave.EniSlave);
            aliasModifier = new ModifierAliasList(this.slave.EniSlave);

            Variables = new List<Variable>().AsReadOnly();
            ConfigVariables = new List<ConfigVariable>();
            ConfigAliasList = new List<ConfigAliasVariable>();
        }

        /// <summary>
        /// Returns null instead of constructing when the logger's argument assertion returns true
        /// for a null slave. A non-null slave still has to meet the constructor's EniSlave
        /// requirement.
        /// </summary>
        public static EcSlaveCfgVariables Create(EcSlave slave) {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "Slave null")) {
                return null;
            }
            return new EcSlaveCfgVariables(slave);
        }

        /// <summary>
        /// Rebuilds the Variables snapshot from the engine, then resynchronises both config lists
        /// from the engine lists. It returns true on every path, including when the slave has no
        /// ENI data.
        /// </summary>
        public bool Read() {
            List<Variable> variables = new List<Variable>();
            // Without an ENI slave nothing is read and Variables keeps its previous value, because
            // the local list is discarded.
            if (slave.EniSlave == null) {
                return true;
            }

            // Each engine variable becomes a Variable bound to this slave, with its fields copied
            // one to one. The new Variable's Pdo and PdoEntry are later resolved live against the
            // slave's config PDOs.
            foreach (EcEniSlaveVariables.Variable srcVariable in slave.EniSlave.VariablesData.Variables) {
                Variable variable = new Variable(slave) {
                    Path = srcVariable.Path,
                    Name = srcVariable.Name,
                    CustomName = srcVariable.CustomName,
                    Comment = srcVariable.Comment,
                    Offset = srcVariable.Offset,
                    Size = srcVariable.Size,
                    DataType = srcVariable.DataType,
                    IsInput = srcVariable.IsInput,
                    EnabledForExport = srcVariable.EnabledForExport,
                    IsInWatchlist = srcVariable.IsInWatchlist,
                    IsAlignmentEntry = srcVariable.IsAlignmentEntry,
                    PdoIndex = srcVariable.PdoIndex,
                    PdoEntryIndex = srcVariable.PdoEntryIndex,
                    PdoEntrySubIndex = srcVariable.PdoEntrySubIndex
                };

                // An engine alias belongs to this variable when the PDO index, entry index and
                // subindex match and its direction is the opposite of IsInput. A missing entry
                // subindex counts as 0. Example: an input variable on PDO 5, entry 7 with no
                // subindex collects aliases with PdoIndex 5, PdoEntryIndex 7, PdoEntrySubIndex 0
                // and IsOutput false.
                foreach (EcEniSlaveVariables.AliasVariable aliasVariable in slave.EniSlave.VariablesData.AliasList.Where(k => k.PdoIndex == srcVariable.Pdo.Index && k.PdoEntryIndex == srcVariable.PdoEntry.Index && k.PdoEntrySubIndex == (srcVariable.PdoEntry.Subindex ?? 0) && k.IsOutput == !srcVariable.IsInput)) {
                    AliasVariable alias = new AliasVariable {
                        FullName = aliasVariable.FullName,
                        AbsoluteOffset = aliasVariable.AbsoluteOffset,
                        Name = aliasVariable.Name,
                        Size = aliasVariable.Size
                    };
                    variable.AliasList.Add(alias);
                }
                variables.Add(variable);
            }
            // Assigned only after every variable and its aliases are built, replacing the previous
            // read-only collection.
            Variables = variables.AsReadOnly();

            // Here the engine lists are the source and the config lists the destination, so this
            // pulls engine state into ConfigVariables and ConfigAliasList. The boolean results of
            // both updates are ignored.
            EcListHelper.Update(modifier, new EcEniSlaveVariables.ItemListVariable(slave.EniSlave.VariablesData.Variables), new ItemListVariable(ConfigVariables));
            EcListHelper.Update(aliasModifier, new EcEniSlaveVariables.ItemListAliasVariable(slave.EniSlave.VariablesData.AliasList), new ItemListAliasVariable(ConfigAliasList));

            return true;
        }

        /// <summary>
        /// Renames the variable through its config PDO entry rather than through the engine. When
        /// changeCompleteVariableName is true, only CustomProcessVariableName is set. Otherwise the
        /// entry name is set and the shared root name is carried over to sibling entries. A
        /// variable whose PDO entry cannot be resolved is left unchanged and nothing is written.
        /// </summary>
        public void WriteName(Variable variable, string variableName, bool changeCompleteVariableName, bool skipUpdateDependencies = false) {
            if (variable.PdoEntry == null) {
                return;
            }

            if (changeCompleteVariableName) {
                variable.PdoEntry.CustomProcessVariableName = variableName;
            } else {
                variable.PdoEntry.Name = variableName;
            }

            if (!changeCompleteVariableName) {
                // The root name is read from the entry after its Name was set, and every entry in
                // the same PDO sharing that root is moved to the new name. Example: entries with
                // root "A" all become "B" when variableName is "B".
                string rootVarName = variable.PdoEntry.RootVarName;
                if (rootVarName != null) {
                    foreach (EcSlaveCfgPdo.PdoEntry pdoEntry in variable.Pdo.PdoEntries.Where(k => k.RootVarName == rootVarName)) {
                        pdoEntry.RootVarName = variableName;
                    }
                }
            }
            // The whole entry list of the PDO is written back, not just the edited entry. Only
            // this write method forwards skipUpdateDependencies.
            slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), skipUpdateDependencies);
        }

        /// <summary>
        /// Stores the comment on the resolved PDO entry and writes the PDO's full entry list. An
        /// unresolved entry makes the call a no-op.
        /// </summary>
        public void WriteComment(Variable variable, string comment) {
            if (variable.PdoEntry == null) {
                return;
            }

            variable.PdoEntry.Comment = comment;
            slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList());
        }

        /// <summary>
        /// Same pattern as WriteComment, for the export flag; nothing happens when the PDO entry
        /// cannot be resolved.
        /// </summary>
        public void WriteEnabled(Variable variable, bool enabledForExport) {
            if (variable.PdoEntry == null) {
                return;
            }

            variable.PdoEntry.EnabledForExport = enabledForExport;
            slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList());
        }

        /// <summary>
        /// Same pattern as WriteComment, for the watchlist flag; nothing happens when the PDO entry
        /// cannot be resolved.
        /// </summary>
        public void WriteIsInWatchlist(Variable variable, bool isInWatchlist) {
            if (variable.PdoEntry == null) {
                return;
            }

            variable.PdoEntry.IsInWatchlist = isInWatchlist;
            slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList());
        }
        
        /// <summary>
        /// Appends a config entry keyed by the PDO's list-item string, with the data type's name
        /// and bit size, and pushes the whole list through WriteVariables. PdoEntry is left null on
        /// the new entry. The entry remains in ConfigVariables even when WriteVariables returns
        /// false.
        /// </summary>
        public bool AddVariable(EcSlaveCfgPdo.Pdo pdo, string pdoName, EcEniSlaveCoe.OdDataType dataType, uint arrayCount) {
            ConfigVariable configVariable = new ConfigVariable {
                Pdo = pdo.ToListItem(),
                PdoName = pdoName,
                DataTypeName = dataType.Name,
                DataTypeSize = dataType.BitSize,
                ArrayCount = arrayCount
            };
            ConfigVariables.Add(configVariable);
            return WriteVariables(ConfigVariables);
        }

        public bool DeleteVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry) {
            // An entry matches only when both its PDO key and its entry key equal the list-item
            // strings of the given PDO and entry.
            ConfigVariable configVariable = ConfigVariables.FirstOrDefault(k => k.Pdo.Equals(pdo.ToListItem()) && k.PdoEntry.Equals(pdoEntry.ToListItem()));

            // When no config entry matches, the method returns false and neither list nor engine
            // is touched.
            if (configVariable == null) {
                return false;
            }

            ConfigVariables.Remove(configVariable);
            return WriteVariables(ConfigVariables);
        }

        /// <summary>
        /// Forwards the data type's name and bit size to the string-based overload below.
        /// </summary>
        public bool AddAlias(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, string name, EcEniSlaveCoe.OdDataType dataType, bool skipUpdateDependencies = false) {
            return AddAlias(pdo, pdoEntry, offset, name, dataType.Name, dataType.BitSize, skipUpdateDependencies);
        }

        /// <summary>
        /// Adds an alias only on top of an existing config variable for the same PDO and entry;
        /// otherwise it returns false and adds nothing. The new alias is then pushed with the whole
        /// alias list through WriteAliasList.
        /// </summary>
        public bool AddAlias(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, string name, string dataTypeName, uint size, bool skipUpdateDependencies = false) {
            ConfigVariable variable = ConfigVariables.FirstOrDefault(k => k.Pdo.Equals(pdo.ToListItem()) && k.PdoEntry.Equals(pdoEntry.ToListItem()));
            if (variable == null) {
                return false;
            }
            // The alias takes its direction from the PDO, and a missing entry subindex is stored
            // as 0. These five key fields (PDO index, entry index, subindex, direction, offset)
            // are the ones the rename and delete lookups match on.
            ConfigAliasVariable aliasVariable = new ConfigAliasVariable{ PdoIndex = pdo.Index, PdoEntryIndex = pdoEntry.Index, PdoEntrySubIndex = pdoEntry.Subindex ?? 0, Name = name, DataTypeName = dataTypeName, Size = size, AbsoluteOffset = offset, IsOutput = pdo.IsOutput};

            ConfigAliasList.Add(aliasVariable);
            return WriteAliasList(ConfigAliasList, skipUpdateDependencies);
        }

        public bool WriteAliasName(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, string newname, bool skipUpdateDependencies = false) {
            // Looks the alias up by PDO index, entry index, subindex (null counts as 0), direction
            // and absolute offset. Returns false when none matches.
            ConfigAliasVariable aliasVariable = ConfigAliasList.FirstOrDefault(k => k.PdoIndex == pdo.Index && k.PdoEntryIndex == pdoEntry.Index && k.PdoEntrySubIndex == (pdoEntry.Subindex ?? 0) && k.IsOutput == pdo.IsOutput && k.AbsoluteOffset == offset);
            if (aliasVariable == null) {
                return false;
            }
            // Only the name changes in the config list; WriteAliasList then pushes the list so the
            // engine side picks up the rename.
            aliasVariable.Name = newname;
            return WriteAliasList(ConfigAliasList, skipUpdateDependencies);
        }

        public bool DeleteAlias(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, bool skipUpdateDependencies = false) {
            // Uses the same five-field lookup as WriteAliasName. Returns false when no alias
            // matches.
            ConfigAliasVariable aliasVariable = ConfigAliasList.FirstOrDefault(k => k.PdoIndex == pdo.Index && k.PdoEntryIndex == pdoEntry.Index && k.PdoEntrySubIndex == (pdoEntry.Subindex ?? 0) && k.IsOutput == pdo.IsOutput && k.AbsoluteOffset == offset);
            if (aliasVariable == null) {
                return false;
            }
            ConfigAliasList.Remove(aliasVariable);
            return WriteAliasList(ConfigAliasList, skipUpdateDependencies);
        }

        /// <summary>
        /// Maps the config PDO and entry to their ENI counterparts by direction and index, and asks
        /// the engine whether the move by step is allowed. Returns false when either counterpart is
        /// missing.
        /// </summary>
        public bool CanMoveVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, int step) {
            EcEniSlavePdo.Pdo eniPdo = slave.EniSlave.PdosData.Pdos.FirstOrDefault(k => k.IsOutput == pdo.IsOutput && k.Index == pdo.Index);
            if (eniPdo == null) {
                return false;
            }

            // Subindexes are compared as nullable values, so an entry without a subindex only
            // matches another entry without one.
            EcEniSlavePdo.PdoEntry eniPdoEntry = eniPdo.PdoEntries.FirstOrDefault(k => k.Index == pdoEntry.Index && k.Subindex == pdoEntry.Subindex);
            if (eniPdoEntry == null) {
                return false;
            }

            return slave.EniSlave.VariablesData.CanMoveVariable(eniPdo, eniPdoEntry, step);
        }

        /// <summary>
        /// Moves the variable inside the engine first and then resynchronises the config list from
        /// the engine. Returns false only when the ENI PDO or entry cannot be found; otherwise it
        /// returns true, even when nothing changed.
        /// </summary>
        public bool MoveVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, int step) {
            EcEniSlavePdo.Pdo eniPdo = slave.EniSlave.PdosData.Pdos.FirstOrDefault(k => k.IsOutput == pdo.IsOutput && k.Index == pdo.Index);
            if (eniPdo == null) {
                return false;
            }

            EcEniSlavePdo.PdoEntry eniPdoEntry = eniPdo.PdoEntries.FirstOrDefault(k => k.Index == pdoEntry.Index && k.Subindex == pdoEntry.Subindex);
            if (eniPdoEntry == null) {
                return false;
            }

            slave.EniSlave.VariablesData.MoveVariable(eniPdo, eniPdoEntry, step);
            // Device-level dependency verification runs before the config list is resynchronised.
            slave.EniSlave.Device.VerifyUpdateDependencies(false);

            bool isModifiedMovedVariable;
            // Engine to config direction, as in Read. A change in ConfigVariables raises the PDO
            // edit notification and refreshes slave dependencies.
            EcListHelper.Update(modifier, new EcEniSlaveVariables.ItemListVariable(slave.EniSlave.VariablesData.Variables), new ItemListVariable(ConfigVariables), out isModifiedMovedVariable);
            if (isModifiedMovedVariable) {
                slave.Device.Notifier.Add(NotificationCode.EOnEditPdo, slave);
                slave.UpdateSlaveDependencies(false);
            }
            return true;
        }

        /// <summary>
        /// Delegates to the engine using only the PDO's index and direction.
        /// </summary>
        public uint CalculatePdoOffset(EcSlaveCfgPdo.Pdo pdo) {
            return slave.EniSlave.VariablesData.CalculatePdoOffset(pdo.Index, pdo.IsOutput);
        }

        /// <summary>
        /// Gives the smallest Offset among the slave's variables with the given direction and SU
        /// index. Variables with no PDO or no SU count as SU 0, and the result is 0 when no
        /// variable qualifies or when the null-slave assertion fires.
        /// </summary>
        public static uint CalcAbsoluteBitOffsetOfSlaveSu(EcSlave slave, bool isInput, uint su) {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave null")) {
                return 0;
            }
            // OrderBy followed by FirstOrDefault picks the minimum offset. Example: offsets 96, 64
            // and 80 give 64.
            return slave.VariablesData.Variables.Where(k => (k.IsInput == isInput) && ((k.Pdo == null || !k.Pdo.Su.HasValue ? 0 : k.Pdo.Su.Value) == su)).ToList().OrderBy(k => k.Offset).Select(k => k.Offset).FirstOrDefault();
        }

        /// <summary>
        /// Same minimum-offset search, run on the process image's copy of this slave instead of the
        /// slave's own variables.
        /// </summary>
        public static uint CalcAbsoluteBitOffsetOfPiSlaveSu(EcSlave slave, bool isInput, uint su) {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave null")) {
                return 0;
            }

            // A slave missing from the process image yields 0 rather than an error.
            EcEniSlave eniSlave = slave.Device.ProcessImage.GetSlave(slave);
            if (eniSlave == null) {
                return 0;
            }
            return eniSlave.VariablesData.Variables.Where(k => (k.IsInput == isInput) && ((k.Pdo == null || !k.Pdo.Su.HasValue ? 0 : k.Pdo.Su.Value) == su)).ToList().OrderBy(k => k.Offset).Select(k => k.Offset).FirstOrDefault();
        }
        /// <summary>
        /// Creates a new calculator for every call, so nothing is cached between calls to this
        /// method.
        /// </summary>
        public static uint CalcAbsoluteBitOffsetOfVariable(Variable variable) {
            OffsetCalculator offsetCalculator = new OffsetCalculator();
            return offsetCalculator.CalcAbsoluteBitOffset(variable);
        }

        /// <summary>
        /// Finds the process image's variable with the same PDO index, entry index and subindex.
        /// Returns null for a null variable, a variable without a slave, or a slave missing from
        /// the process image.
        /// </summary>
        public static EcEniSlaveVariables.Variable GetProcessImageVariable(Variable variable) {
            if (EcResources.Logger.InternalError.AssertArgument(variable != null, "variable null")) {
                return null;
            }

            if (variable.Slave == null) {
                return null;
            }
            EcEniSlave eniSlave = variable.Slave.Device.ProcessImage.GetSlave(variable.Slave);
            if (eniSlave == null) {
                return null;
            }
            return eniSlave.VariablesData.Variables.FirstOrDefault(k => (k.PdoIndex == variable.PdoIndex) && (k.PdoEntryIndex == variable.PdoEntryIndex) && (k.PdoEntrySubIndex == variable.PdoEntrySubIndex));
        }

        /// <summary>
        /// Makes the given list the config list and pushes it to the engine, config to engine.
        /// Returns false when the update fails, and in that case sends no notification.
        /// </summary>
        public bool WriteVariables(List<ConfigVariable> variables, bool skipUpdateDependencies = false) {
            // The passed list itself becomes ConfigVariables, with no copy made; AddVariable and
            // DeleteVariable pass the current list back in.
            ConfigVariables = variables;

            bool isModified;
            if (!EcListHelper.Update(modifier, new ItemListVariable(ConfigVariables), new EcEniSlaveVariables.ItemListVariable(slave.EniSlave.VariablesData.Variables), out isModified)) {
                return false;
            }

            // Notification and dependency refresh happen only when the engine side was actually
            // changed.
            if (isModified) {
                slave.Device.Notifier.Add(NotificationCode.EOnEditPdo, slave);
                slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }
            return true;
        }

        /// <summary>
        /// Alias counterpart of WriteVariables, with the same order: assign, push config to engine,
        /// then notify and refresh dependencies only when something changed.
        /// </summary>
        public bool WriteAliasList(List<ConfigAliasVariable> aliasList, bool skipUpdateDependencies = false) {
            ConfigAliasList = aliasList;

            bool isModified;
            if (!EcListHelper.Update(aliasModifier, new ItemListAliasVariable(ConfigAliasList), new EcEniSlaveVariables.ItemListAliasVariable(slave.EniSlave.VariablesData.AliasList), out isModified)) {
                return false;
            }
            
            if (isModified) {
                slave.Device.Notifier.Add(NotificationCode.EOnEditPdo, slave);
                slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }
            return true;
        }

        /// <summary>
        /// Adapts a list of config variables to the list helper's interface. Every operation acts
        /// directly on the wrapped list.
        /// </summary>
        public class ItemListVariable : EcListHelper.IItemList {
            private readonly List<ConfigVariable> list;

            public ItemListVariable(List<ConfigVariable> list) {
                // Throws ArgumentNullException when the logger's list assertion returns true for
                // the given list.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "list invalid")) {
                    throw new ArgumentNullException("list");
                }
                this.list = list;
            }

            public EcListHelper.IItem Get(int idx) {
                return list[idx];
            }

            public int Size() {
                return list.Count;
            }

            public void Clear() {
                list.Clear();
            }

            public void Add(ConfigVariable variable) {
                list.Add(variable);
            }

            public void AddRange(IEnumerable<ConfigVariable> variable) {
                list.AddRange(variable);
            }

            public void Remove(ConfigVariable variable) {
                list.Remove(variable);
            }
        }

        /// <summary>
        /// Alias counterpart of ItemListVariable. Unlike that class, the constructor performs no
        /// argument check.
        /// </summary>
        public class ItemListAliasVariable : EcListHelper.IItemList {
            private readonly List<ConfigAliasVariable> list;

            public ItemListAliasVariable(List<ConfigAliasVariable> list) {
                this.list = list;
            }

            public EcListHelper.IItem Get(int idx) {
                return list[idx];
            }

            public int Size() {
                return list.Count;
            }

            public void Clear() {
                list.Clear();
            }

            public void Add(ConfigAliasVariable aliasVariable) {
                list.Add(aliasVariable);
            }

            public void AddRange(IEnumerable<ConfigAliasVariable> aliasVariable) {
                list.AddRange(aliasVariable);
            }

            public void Remove(ConfigAliasVariable aliasVariable) {
                list.Remove(aliasVariable);
            }
        }

        /// <summary>
        /// Tells the list helper how to add, edit, remove and compare variables in either
        /// direction. The type of the item and of the list decides whether the change goes to the
        /// engine or to the config list.
        /// </summary>
        public class Modifier : EcListHelper.IItemListModifier {
            private readonly EcSlave slave;
            private readonly EcEniEngine.EcEniSlave eniSlave;

            public Modifier(EcSlave slave, EcEniEngine.EcEniSlave eniSlave) {
                // Both arguments are required. In practice this means an EcSlaveCfgVariables
                // cannot be constructed for a slave whose EniSlave is null.
                if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave null")) {
                    throw new ArgumentNullException("slave");
                }
                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "eniSlave null")) {
                    throw new ArgumentNullException("eniSlave");
                }
                this.slave = slave;
                this.eniSlave = eniSlave;
            }

            /// <summary>
            /// Entries with an empty name are skipped by every operation below, which report
            /// success without changing anything.
            /// </summary>
            private bool IsEmptyPdoName(ConfigVariable variable) {
                return string.IsNullOrEmpty(variable.PdoName);
            }

            private bool IsEmptyPdoName(EcEniEngine.EcEniSlaveVariables.Variable variable) {
                return string.IsNullOrEmpty(variable.Name);
            }

            /// <summary>
            /// A config variable is added to the engine, while an engine variable that is added
            /// into a config list is converted and appended. Any other combination returns false.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item) {
                if (item is ConfigVariable) {
                    ConfigVariable srcVar = (item as ConfigVariable);
                    if (IsEmptyPdoName(srcVar)) {
                        return true;
                    }

                    // Resolves the config PDO from its list-item key, then finds the ENI PDO with
                    // the same direction and index. A failure at either step returns false with
                    // nothing added.
                    EcSlaveCfgPdo.Pdo srcPdo = EcListHelper.FindItem(new EcSlaveCfgPdo.ItemListPdo(slave.PdosData.Pdos), srcVar.Pdo) as EcSlaveCfgPdo.Pdo;
                    if (srcPdo == null) {
                        return false;
                    }

                    string name = srcVar.PdoName;
                    string dataTypeName = srcVar.DataTypeName;
                    uint dataTypeSize = srcVar.DataTypeSize;
                    uint dataTypeArrayCount= srcVar.ArrayCount;

                    EcEniEngine.EcEniSlavePdo.Pdo dstPdo = eniSlave.PdosData.Pdos.FirstOrDefault(k => k.IsOutput == srcPdo.IsOutput && k.Index == srcPdo.Index);
                    if (dstPdo == null) {
                        return false;
                    }

                    // Reads a boolean from the device's master property group, keyed by a resource
                    // string, and passes it unchanged as the last argument to the engine.
                    bool monitorProperty = slave.Device.Emi.MasterGrp[AppStrings.ResourceStrings.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                    if (!eniSlave.VariablesData.AddVariable(dstPdo, name, dataTypeName, dataTypeSize, dataTypeArrayCount, monitorProperty)) {
                        return false;
                    }
                    return true;
                }
                else if ((items is ItemListVariable) && (item is EcEniSlaveVariables.Variable)) {
                    // Engine to config direction: the engine variable is converted to a new
                    // ConfigVariable and appended to the wrapped config list.
                    ItemListVariable diffItems = (items as ItemListVariable);
                    EcEniEngine.EcEniSlaveVariables.Variable srcVar = (item as EcEniEngine.EcEniSlaveVariables.Variable);
                    if (IsEmptyPdoName(srcVar)) {
                        return true;
                    }

                    ConfigVariable dstVar = new ConfigVariable();
                    ConfigVariable.Convert(srcVar, dstVar);
                    diffItems.Add(dstVar);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Config to engine: pushes only the name, comment and export flag, and only when they
            /// differ. Engine to config: overwrites the config entry through Convert.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst) {
                if ((src is ConfigVariable) && (dst is EcEniSlaveVariables.Variable)) {
                    ConfigVariable srcVar = (src as ConfigVariable);
                    EcEniSlaveVariables.Variable dstVar = (dst as EcEniEngine.EcEniSlaveVariables.Variable);
                    if (IsEmptyPdoName(srcVar)) {
                        return true;
                    }

                    // A null config value never clears the engine value; only non-null values that
                    // differ are written. The same rule applies to the comment below.
                    if ((srcVar.PdoName != null) && (dstVar.Name == null || !dstVar.Name.Equals(srcVar.PdoName))) {
                        bool monitorProperty = slave.Device.Emi.MasterGrp[AppStrings.ResourceStrings.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                        eniSlave.VariablesData.WriteName(dstVar, srcVar.PdoName, monitorProperty);
                    }

                    if ((srcVar.Comment != null) && (dstVar.Comment == null || !dstVar.Comment.Equals(srcVar.Comment))) {
                        eniSlave.VariablesData.WriteComment(dstVar, srcVar.Comment);
                    }

                    // Compares the nullable flags directly, so a change between null and a value
                    // is also pushed.
                    if (srcVar.EnabledForExport != dstVar.EnabledForExport) {
                        eniSlave.VariablesData.WriteEnabled(dstVar, srcVar.EnabledForExport);
                    }
                    return true;
                } else if ((src is EcEniSlaveVariables.Variable) && (dst is ConfigVariable)) {
                    // Engine-side entries with an empty name leave the config entry untouched.
                    EcEniEngine.EcEniSlaveVariables.Variable srcVar = (src as EcEniEngine.EcEniSlaveVariables.Variable);
                    ConfigVariable dstVar = dst as ConfigVariable;
                    if (IsEmptyPdoName(srcVar)) {
                        return true;
                    }
                    ConfigVariable.Convert(srcVar, dstVar);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Removes engine variables from the engine, and config variables from the wrapped
            /// config list. Any other combination returns false.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item) {
                if ((items is EcEniEngine.EcEniSlaveVariables.ItemListVariable) && (item is EcEniEngine.EcEniSlaveVariables.Variable)) {
                    EcEniEngine.EcEniSlaveVariables.Variable srcVar = (item as EcEniEngine.EcEniSlaveVariables.Variable);
                    if (IsEmptyPdoName(srcVar)) {
                        return true;
                    }

                    // The engine variable is traced back through the config PDO and entry, found
                    // by list-item key, to the ENI PDO and entry. The ENI lookup goes by
                    // direction, index and subindex. Any missing link returns false and nothing is
                    // deleted.
                    EcSlaveCfgPdo.Pdo srcPdo = EcListHelper.FindItem(new EcSlaveCfgPdo.ItemListPdo(slave.PdosData.Pdos), srcVar.Pdo) as EcSlaveCfgPdo.Pdo;
                    if (srcPdo == null) {
                        return false;
                    }

                    EcSlaveCfgPdo.PdoEntry srcPdoEntry = EcListHelper.FindItem(new EcSlaveCfgPdo.ItemListPdoEntry(srcPdo.PdoEntries), srcVar.PdoEntry) as EcSlaveCfgPdo.PdoEntry;
                    if (srcPdoEntry == null) {
                        return false;
                    }

                    EcEniEngine.EcEniSlavePdo.Pdo dstPdo = eniSlave.PdosData.Pdos.FirstOrDefault(k => k.IsOutput == srcPdo.IsOutput && k.Index == srcPdo.Index);
                    if (dstPdo == null) {
                        return false;
                    }

                    EcEniEngine.EcEniSlavePdo.PdoEntry dstPdoEntry = dstPdo.PdoEntries.FirstOrDefault(k => k.Index == srcPdoEntry.Index && k.Subindex == srcPdoEntry.Subindex);
                    if (dstPdoEntry == null) {
                        return false;
                    }

                    eniSlave.VariablesData.DeleteVariable(dstPdo, dstPdoEntry);
                    return true;
                } else if ((items is ItemListVariable) && (item is ConfigVariable)) {
                    // Config side: the item is removed from the wrapped list, which is
                    // ConfigVariables itself.
                    ItemListVariable diffItems = (items as ItemListVariable);
                    ConfigVariable srcVar = (item as ConfigVariable);
                    if (IsEmptyPdoName(srcVar)) {
                        return true;
                    }
                    diffItems.Remove(srcVar);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Converts either side to a ConfigVariable before comparing, so config and engine
            /// items can be compared with each other. Any other item type is never equal.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst) {
                ConfigVariable srcNew;
                if (src is EcEniSlaveVariables.Variable) {
                    srcNew = new ConfigVariable();
                    ConfigVariable.Convert(src as EcEniSlaveVariables.Variable, srcNew);
                } else if (src is ConfigVariable) {
                    srcNew = src as ConfigVariable;
                } else {
                    return false;
                }

                ConfigVariable dstNew;
                if (dst is EcEniSlaveVariables.Variable) {
                    dstNew = new ConfigVariable();
                    ConfigVariable.Convert(dst as EcEniSlaveVariables.Variable, dstNew);
                } else if (dst is ConfigVariable) {
                    dstNew = dst as ConfigVariable;
                } else {
                    return false;
                }


                // ArrayCount is passed by name to the property comparison. Convert always sets
                // ArrayCount to 0, so an item converted from the engine never carries the count
                // that a config item may hold.
                return EcListHelper.PropertiesEquals(srcNew, dstNew, new[] { "ArrayCount"});
            }

            /// <summary>
            /// Bulk replacement is refused for the engine list and allowed only for the config
            /// list.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst) {
                if (dst is EcEniSlaveVariables.ItemListVariable) {
                    return false;
                } else if (dst is ItemListVariable) {
                    ItemListVariable dstItemList = dst as ItemListVariable;
                    dstItemList.Clear();
                    // Items that are not ConfigVariable become null entries, because the cast uses
                    // as.
                    dstItemList.AddRange(src.Select(k => k as ConfigVariable));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Alias version of Modifier, bound only to the ENI slave.
        /// </summary>
        public class ModifierAliasList : EcListHelper.IItemListModifier {
            private readonly EcEniEngine.EcEniSlave eniSlave;

            public ModifierAliasList(EcEniEngine.EcEniSlave eniSlave) {
                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, "Slave Adapter null")) {
                    throw new ArgumentNullException("Slave Adapter null");
                }
                this.eniSlave = eniSlave;
            }

            /// <summary>
            /// A config alias goes to the engine with its eight key and data fields, and the last
            /// argument is false. An engine alias that is added into a config list is copied into a
            /// new ConfigAliasVariable.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList items, EcListHelper.IItem item) {
                if (item is ConfigAliasVariable) {
                    ConfigAliasVariable aliasVariable = (item as ConfigAliasVariable);
                    uint pdoIndex = aliasVariable.PdoIndex;
                    uint pdoEntryIndex = aliasVariable.PdoEntryIndex;
                    uint pdoEntrySubIndex = aliasVariable.PdoEntrySubIndex;
                    string name = aliasVariable.Name;
                    string dataTypeName = aliasVariable.DataTypeName;
                    uint size = aliasVariable.Size;
                    uint absoluteBitOffset = aliasVariable.AbsoluteOffset;
                    bool isOutput = aliasVariable.IsOutput;
                    return eniSlave.VariablesData.AddAlias(pdoIndex, pdoEntryIndex, pdoEntrySubIndex, name, dataTypeName, size, absoluteBitOffset, isOutput, false);
                }
                else if ((items is ItemListAliasVariable) && (item is EcEniEngine.EcEniSlaveVariables.AliasVariable)) {
                    ItemListAliasVariable diffItems = (items as ItemListAliasVariable);
                    EcEniEngine.EcEniSlaveVariables.AliasVariable srcAliasVariable = (item as EcEniEngine.EcEniSlaveVariables.AliasVariable);
                    ConfigAliasVariable aliasVariable = new ConfigAliasVariable {
                        PdoIndex = srcAliasVariable.PdoIndex,
                        PdoEntryIndex = srcAliasVariable.PdoEntryIndex,
                        PdoEntrySubIndex = srcAliasVariable.PdoEntrySubIndex,
                        Name = srcAliasVariable.Name,
                        DataTypeName = srcAliasVariable.DataTypeName,
                        Size = srcAliasVariable.Size,
                        AbsoluteOffset = srcAliasVariable.AbsoluteOffset,
                        IsOutput = srcAliasVariable.IsOutput
                    };
                    diffItems.Add(aliasVariable);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Config to engine changes only the name, locating the engine alias by its own key
            /// fields. Engine to config copies every key and data field, including
            /// IsRelativeOffset.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem src, EcListHelper.IItem dst) {
                if ((src is ConfigAliasVariable) && (dst is EcEniEngine.EcEniSlaveVariables.AliasVariable)) {
                    ConfigAliasVariable srcAliasVariable = (src as ConfigAliasVariable);
                    EcEniEngine.EcEniSlaveVariables.AliasVariable aliasVariable = (dst as EcEniEngine.EcEniSlaveVariables.AliasVariable);

                    return eniSlave.VariablesData.EditAlias2(aliasVariable.PdoIndex, aliasVariable.PdoEntryIndex, aliasVariable.PdoEntrySubIndex, aliasVariable.IsOutput, aliasVariable.AbsoluteOffset, srcAliasVariable.Name, false);
                } else if ((src is EcEniSlaveVariables.AliasVariable) && (dst is ConfigAliasVariable)) {
                    EcEniEngine.EcEniSlaveVariables.AliasVariable srcAliasVariable = (src as EcEniEngine.EcEniSlaveVariables.AliasVariable);
                    (dst as ConfigAliasVariable).PdoIndex = srcAliasVariable.PdoIndex;
                    (dst as ConfigAliasVariable).PdoEntryIndex = srcAliasVariable.PdoEntryIndex;
                    (dst as ConfigAliasVariable).PdoEntrySubIndex = srcAliasVariable.PdoEntrySubIndex;
                    (dst as ConfigAliasVariable).Name = srcAliasVariable.Name;
                    (dst as ConfigAliasVariable).DataTypeName = srcAliasVariable.DataTypeName;
                    (dst as ConfigAliasVariable).Size = srcAliasVariable.Size;
                    (dst as ConfigAliasVariable).AbsoluteOffset = srcAliasVariable.AbsoluteOffset;
                    (dst as ConfigAliasVariable).IsOutput = srcAliasVariable.IsOutput;
                    (dst as ConfigAliasVariable).IsRelativeOffset = srcAliasVariable.IsRelativeOffset;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Engine aliases are deleted through the engine by their five key fields; config
            /// aliases are removed from the wrapped list.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList items, EcListHelper.IItem item) {
                if ((items is EcEniEngine.EcEniSlaveVariables.ItemListAliasVariable) && (item is EcEniEngine.EcEniSlaveVariables.AliasVariable)) {
                    EcEniEngine.EcEniSlaveVariables.AliasVariable srcAliasVariable = (item as EcEniEngine.EcEniSlaveVariables.AliasVariable);
                    return eniSlave.VariablesData.DeleteAlias2(srcAliasVariable.PdoIndex, srcAliasVariable.PdoEntryIndex, srcAliasVariable.PdoEntrySubIndex, srcAliasVariable.IsOutput, srcAliasVariable.AbsoluteOffset, false);
                } else if ((items is ItemListAliasVariable) && (item is ConfigAliasVariable)) {
                    ItemListAliasVariable diffItems = (items as ItemListAliasVariable);
                    ConfigAliasVariable srcAliasVariable = (item as ConfigAliasVariable);
                    diffItems.Remove(srcAliasVariable);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Passes an empty name list to the property comparison.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem src, EcListHelper.IItem dst) {
                return EcListHelper.PropertiesEquals(src, dst, new string[] {});
            }

            /// <summary>
            /// Bulk replacement is never supported for aliases.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] src, EcListHelper.IItemList dst) {
                return false;
            }
        }

        /// <summary>
        /// Configuration form of a variable, serialized under the element name Variable. Its PDO
        /// and entry are kept as list-item strings, not as object references.
        /// </summary>
        [XmlType("Variable")]
        public class ConfigVariable : EcListHelper.IItem {
            /// <summary>
            /// Holds the ToListItem string of a config PDO; DeleteVariable and AddAlias compare it
            /// against pdo.ToListItem().
            /// </summary>
            public string Pdo {
                get {
                    return pdo;
                }
                set {
                    pdo = value;
                }
            }

            public string PdoEntry {
                get {
                    return pdoEntry;
                }
                set {
                    pdoEntry = value;
                }
            }

            public string PdoName {
                get {
                    return pdoName;
                }
                set {
                    pdoName = value;
                }
            }

            public string Comment {
                get {
                    return comment;
                }
                set {
                    comment = value;
                }
            }
            
            public string DataTypeName {
                get {
                    return dataTypeName;
                }
                set {
                    dataTypeName = value;
                }
            }

            public uint DataTypeSize {
                get {
                    return dataTypeSize;
                }
                set {
                    dataTypeSize = value;
                }
            }

            /// <summary>
            /// Set by AddVariable, but Convert resets it to 0 for any entry filled from the engine.
            /// </summary>
            public uint ArrayCount {
                get {
                    return arrayCount;
                }
                set {
                    arrayCount = value;
                }
            }

            /// <summary>
            /// Nullable, so an entry whose export state is not set remains distinct from one
            /// explicitly set to false.
            /// </summary>
            public bool? EnabledForExport {
                get {
                    return enabledForExport;
                }
                set {
                    enabledForExport = value;
                }
            }
            /// <summary>
            /// Joins the two keys with no separator. Example: Pdo "P1" and PdoEntry "E2" give
            /// "P1E2".
            /// </summary>
            public string ToListItem() {
                return string.Format("{0}{1}", pdo, pdoEntry);
            }

            /// <summary>
            /// Hashes the concatenation of the keys, name, comment, type name and bit size, with
            /// null or empty strings turned into "". ArrayCount and EnabledForExport are not part
            /// of the hash.
            /// </summary>
            public int ToHashItem() {
                return ((("" + (string.IsNullOrEmpty(this.pdo) ? "" : this.pdo)
                        + (string.IsNullOrEmpty(this.pdoEntry) ? "" : this.pdoEntry))
                        + (string.IsNullOrEmpty(this.pdoName) ? "" : this.pdoName))
                        + (string.IsNullOrEmpty(this.comment) ? "" : this.comment)
                        + (string.IsNullOrEmpty(this.dataTypeName) ? "" : this.dataTypeName)
                        + (this.dataTypeSize)
                        ).GetHashCode();
            }

            /// <summary>
            /// Overwrites every field of the destination from the engine variable, taking the PDO
            /// and entry keys from their ToListItem strings. ArrayCount is always set to 0.
            /// </summary>
            public static void Convert(EcEniSlaveVariables.Variable srcVariable, ConfigVariable dstVariable) {
                dstVariable.Pdo = srcVariable.Pdo.ToListItem();
                dstVariable.PdoEntry = srcVariable.PdoEntry.ToListItem();
                dstVariable.PdoName = srcVariable.Name;
                dstVariable.Comment = srcVariable.Comment;
                dstVariable.DataTypeName = srcVariable.DataType;
                dstVariable.DataTypeSize = srcVariable.Size;
                dstVariable.ArrayCount = 0;
                dstVariable.EnabledForExport = srcVariable.EnabledForExport;
            }

            /// <summary>
            /// Unnamed entries are shown as "---".
            /// </summary>
            public override string ToString() {
                if (string.IsNullOrEmpty(PdoName)) {
                    return "---";
                }
                return string.Format("{0}{1} ({2})", Pdo, PdoEntry, PdoName); 
            }

            private string pdo;
            private string pdoEntry;
            private string pdoName;
            private string comment;
            private string dataTypeName;
            private uint dataTypeSize;
            private uint arrayCount;
            private bool? enabledForExport;
        }

        /// <summary>
        /// Configuration form of an alias, serialized under the element name AliasVariable. It is
        /// identified by PDO index, entry index, subindex, direction and absolute offset.
        /// </summary>
        [XmlType("AliasVariable")]
        public class ConfigAliasVariable : EcListHelper.IItem {
            public uint PdoIndex {
                get {
                    return pdoIndex;
                }
                set {
                    pdoIndex = value;
                }
            }

            public uint PdoEntryIndex {
                get {
                    return pdoEntryIndex;
                }
                set {
                    pdoEntryIndex = value;
                }
            }

            public uint PdoEntrySubIndex {
                get {
                    return pdoEntrySubIndex;
                }
                set {
                    pdoEntrySubIndex = value;
                }
            }

            public string Name {
                get {
                    return name;
                }
                set {
                    name = value;
                }
            }

            public string FullName {
                get {
                    return fullName;
                }
                set {
                    fullName = value;
                }
            }

            public uint AbsoluteOffset {
                get {
                    return absoluteOffset;
                }
                set {
                    absoluteOffset = value;
                }
            }

            public uint Size {
                get {
                    return size;
                }
                set {
                    size = value;
                }
            }

            public string DataTypeName {
                get {
                    return dataTypeName;
                }
                set {
                    dataTypeName = value;
                }
            }

            public bool IsOutput {
                get {
                    return isOutput;
                }
                set {
                    isOutput = value;
                }
            }

            /// <summary>
            /// Copied from the engine only by ModifierAliasList.EditListItem. It is part of
            /// ToHashItem but not of ToListItem.
            /// </summary>
            public bool IsRelativeOffset {
                get {
                    return isRelativeOffset;
                }
                set {
                    isRelativeOffset = value;
                }
            }

            /// <summary>
            /// Space-separated key of the five identifying fields. Example: PDO 5, entry 7,
            /// subindex 0, output, offset 40 gives "5 7 0 True 40".
            /// </summary>
            public string ToListItem() {
                return string.Format("{0} {1} {2} {3} {4}", PdoIndex, PdoEntryIndex, PdoEntrySubIndex, IsOutput, AbsoluteOffset);
            }

            /// <summary>
            /// Concatenates every field except FullName with no separators and hashes the result; a
            /// null or empty name or type name contributes "".
            /// </summary>
            public int ToHashItem() {
                return ((("" + 
                        this.PdoIndex +
                        this.PdoEntryIndex +
                        this.PdoEntrySubIndex +
                        (string.IsNullOrEmpty(this.Name) ? "" : this.Name) +
                        (string.IsNullOrEmpty(this.DataTypeName) ? "" : this.DataTypeName) +
                        (this.Size) +
                        (this.AbsoluteOffset) +
                        (this.IsOutput.ToString())) +
                        (this.IsRelativeOffset.ToString())).GetHashCode());
            }

            /// <summary>
            /// Falls back to "---" when the alias has no name.
            /// </summary>
            public override string ToString() {
                if (!string.IsNullOrEmpty(Name)) {
                    return Name;
                }
                return "---";
            }

            private uint pdoIndex;
            private uint pdoEntryIndex;
            private uint pdoEntrySubIndex;
            private string name;
            private string fullName;
            private uint absoluteOffset;
            private uint size;
            private string dataTypeName;
            private bool isOutput;
            private bool isRelativeOffset;
        }

        /// <summary>
        /// Read-only view of an engine alias, attached to a Variable by Read.
        /// </summary>
        public class AliasVariable {
            private string name;
            private string fullName;
            private uint absoluteOffset;
            private uint size;

            public string Name {
                get {
                    return name;
                }
                set {
                    name = value;
                }
            }

            public string FullName {
                get {
                    return fullName;
                }
                set {
                    fullName = value;
                }
            }

            public uint AbsoluteOffset {
                get {
                    return absoluteOffset;
                }
                set {
                    absoluteOffset = value;
                }
            }

            public uint Size {
                get {
                    return size;
                }
                set {
                    size = value;
                }
            }
        }

        /// <summary>
        /// Snapshot of one engine variable, built by Read. Pdo and PdoEntry are not stored; they
        /// are resolved against the slave's current config PDOs on each access.
        /// </summary>
        public class Variable {
            private string path;
            private string name;
            private string customName;
            private uint offset;
            private uint size;
            private string dataType;
            private bool isInput;
            private bool? enabledForExport;
            private bool isAlignmentEntry;
            private string comment;
            private uint pdoIndex;
            private uint pdoEntryIndex;
            private uint pdoEntrySubIndex;
            private bool isForced;
            private bool isInWatchlist;
            private List<AliasVariable> aliasList;
            private EcSlave slave;

            public string Path {
                get {
                    return path;
                }
                set {
                    path = value;
                }
            }

            public string Name {
                get {
                    return name;
                }
                set {
                    name = value;
                }
            }

            public string CustomName {
                get {
                    return customName;
                }
                set {
                    customName = value;
                }
            }

            public uint Offset {
                get {
                    return offset;
                }
                set {
                    offset = value;
                }
            }

            public uint Size {
                get {
                    return size;
                }
                set {
                    size = value;
                }
            }

            public string DataType {
                get {
                    return dataType;
                }
                set {
                    dataType = value;
                }
            }

            public bool IsInput {
                get {
                    return isInput;
                }
                set {
                    isInput = value;
                }
            }

            public bool? EnabledForExport {
                get {
                    return enabledForExport;
                }
                set {
                    enabledForExport = value;
                }
            }

            public bool IsAlignmentEntry {
                get {
                    return isAlignmentEntry;
                }
                set {
                    isAlignmentEntry = value;
                }
            }

            public string Comment {
                get {
                    return comment;
                }
                set {
                    comment = value;
                }
            }

            public uint PdoIndex {
                get {
                    return pdoIndex;
                }
                set {
                    pdoIndex = value;
                }
            }

            public uint PdoEntryIndex {
                get {
                    return pdoEntryIndex;
                }
                set {
                    pdoEntryIndex = value;
                }
            }

            public uint PdoEntrySubIndex {
                get {
                    return pdoEntrySubIndex;
                }
                set {
                    pdoEntrySubIndex = value;
                }
            }

            public bool IsForced {
                get {
                    return isForced;
                }
                set {
                    isForced = value;
                }
            }

            public bool IsInWatchlist {
                get {
                    return isInWatchlist;
                }
                set {
                    isInWatchlist = value;
                }
            }

            public List<AliasVariable> AliasList {
                get {
                    return aliasList;
                }
                set {
                    aliasList = value;
                }
            }

            /// <summary>
            /// A custom name wins; otherwise Path and Name are joined. Example: Path "In." and Name
            /// "X" give "In.X", Path "In." with no Name gives "In.---", and neither gives "".
            /// </summary>
            public string FullName {
                get {
                    if (!string.IsNullOrEmpty(CustomName)) {
                        return CustomName;
                    }
                    if (string.IsNullOrEmpty(Path) && string.IsNullOrEmpty(Name)) {
                        return string.Empty;
                    }
                    if (!string.IsNullOrEmpty(Name)) {
                        return Path + Name;
                    }
                    return Path + "---";
                }
            }

            /// <summary>
            /// Set only by the constructor. A null slave makes Pdo and PdoEntry return null and
            /// makes the offset helpers return 0.
            /// </summary>
            public EcSlave Slave {
                get {
                    return slave;
                }
                private set {
                    slave = value;
                }
            }

            /// <summary>
            /// Finds the config PDO with the same index whose direction is opposite to IsInput.
            /// Returns null when there is no slave or no match.
            /// </summary>
            public EcSlaveCfgPdo.Pdo Pdo {
                get {
                    EcSlave slave = this.Slave;
                    return slave == null ? null : slave.PdosData.Pdos.FirstOrDefault(k => ((k.Index == PdoIndex) && (k.IsOutput == !IsInput)));
                }
            }

            public EcSlaveCfgPdo.PdoEntry PdoEntry {
                get {
                    EcSlaveCfgPdo.Pdo pdo = this.Pdo;
                    if (pdo == null) {
                        return null;
                    }
                    EcSlaveCfgPdo.PdoEntry pdoEntryFound = null;
                    // An entry without a subindex matches only when PdoEntrySubIndex is 0;
                    // otherwise the subindexes must be equal.
                    List<EcSlaveCfgPdo.PdoEntry> list = pdo.PdoEntries.Where(k => ((k.Index == PdoEntryIndex) && (!k.Subindex.HasValue ? (PdoEntrySubIndex == 0) : (k.Subindex.Value == PdoEntrySubIndex)))).ToList();
                    if (list.Count >= 1) {
                        pdoEntryFound = list[0];
                    }

                    // When several entries match, the entry is fetched again from PdoEntries at
                    // the position IndexOf reports for the first match.
                    if (list.Count > 1 && pdoEntryFound != null) {
                        int found = pdo.PdoEntries.IndexOf(pdoEntryFound);
                        if (found != -1 && pdo.PdoEntries.Count > found) {
                            pdoEntryFound = pdo.PdoEntries[found];
                        }
                    }

                    return pdoEntryFound;
                }
            }

            /// <summary>
            /// Starts with an empty alias list so Read can append to it directly.
            /// </summary>
            public Variable(EcSlave slave) {
                Slave = slave;
                AliasList = new List<AliasVariable>();
            }
        }

        /// <summary>
        /// Turns a variable's bit offset within its slave into an offset within the process image.
        /// The two base offsets are cached for the last slave, direction and SU index seen.
        /// </summary>
        public class OffsetCalculator {
            private EcSlave currentSlave;
            private uint currentSuIndex;
            private bool currentIsInput;
            private uint su0BitOffset;
            private uint piSu0BitOffset;

            /// <summary>
            /// Returns 0 for a null variable or a variable without a slave. Otherwise it shifts the
            /// variable's offset from the slave's SU base to the process image's SU base.
            /// </summary>
            public uint CalcAbsoluteBitOffset(Variable variable) {
                if (EcResources.Logger.InternalError.AssertArgument(variable != null, "variable null")) {
                    return 0;
                }

                if (variable.Slave == null) {
                    return 0;
                }

                // A variable with no PDO or no SU is treated as SU 0, matching the grouping used
                // by the two base-offset helpers.
                uint suIndex = 0;
                if (variable.Pdo != null) {
                    if (variable.Pdo.Su.HasValue) {
                        suIndex = variable.Pdo.Su.Value;
                    }
                }

                // Recomputes both bases only when the slave reference, the direction or the SU
                // changes. Iterating variables grouped in that order therefore computes each base
                // once per group; there is no other cache invalidation.
                if (!ReferenceEquals(this.currentSlave, variable.Slave) || (this.currentIsInput != variable.IsInput)  || (this.currentSuIndex != suIndex)) {
                    this.currentSlave = variable.Slave;
                    this.currentIsInput = variable.IsInput;
                    this.currentSuIndex = suIndex;
                    this.su0BitOffset = EcSlaveCfgVariables.CalcAbsoluteBitOffsetOfSlaveSu(variable.Slave, variable.IsInput, suIndex);
                    this.piSu0BitOffset = EcSlaveCfgVariables.CalcAbsoluteBitOffsetOfPiSlaveSu(variable.Slave, variable.IsInput, suIndex);
                }

                // Example: slave base 64, process image base 320, variable offset 80 gives 320 +
                // 80 - 64 = 336. Since the slave base is the smallest offset in the group, Offset
                // is not below it for variables of that slave, direction and SU.
                return this.piSu0BitOffset + variable.Offset - this.su0BitOffset;
            }
        }
    }
}
