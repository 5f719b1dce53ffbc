/*
 * Keeps a slave's process variables and aliases in two forms and keeps them in step with the
 * slave's ENI data. Read builds a read-only snapshot of Variable objects from the ENI variables
 * and attaches the matching aliases. It then calls EcListHelper.Update with the ENI lists as the
 * first list argument and the ConfigVariables and ConfigAliasList lists second; WriteVariables and
 * WriteAliasList make the same call with the two lists swapped. The nested list modifiers choose
 * what to do from the runtime types: config items are written into the ENI VariablesData, and ENI
 * items are copied into the config lists. Write paths that report a change raise EOnEditPdo and
 * refresh the slave's dependencies. OffsetCalculator and the static helpers turn slave-relative
 * bit offsets into process-image offsets for each sync unit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// Each instance belongs to one EcSlave and is built through Create. The config lists are the
    /// editable side, and WriteVariables and WriteAliasList adopt the list object they are given
    /// rather than copying it.
    /// </summary>
    public class EcSlaveCfgVariables
    {
        #region Member Fields
        /// <summary>
        /// Owning slave. Variable objects built by Read reach it through their parent reference.
        /// </summary>
        private readonly EcSlave m_Slave;
        /// <summary>
        /// Both modifiers are bound in the constructor to the ENI slave GetEniSlave returned at
        /// that moment. Read and the write methods call GetEniSlave again for their list arguments
        /// on every call.
        /// </summary>
        private readonly VariableListModifier m_VarListMod;
        private readonly AliasListModifier m_AliasListMod;
        /// <summary>
        /// Snapshot that Read rebuilds as a whole. It starts as an empty list, so callers never see
        /// null before the first Read.
        /// </summary>
        private ReadOnlyCollection<Variable> m_Variables;
        /// <summary>
        /// Editable variable list. The item-list adapters wrap this same instance, so an Update
        /// call can add, remove or refill its entries in place.
        /// </summary>
        private List<ConfigVariable> m_VariablesListItem;
        /// <summary>
        /// Editable alias list, wrapped by ConfigAliasItemList the same way as the variable list.
        /// </summary>
        private List<ConfigAliasVariable> m_AliasListItem;
        #endregion Member Fields

        #region Properties

        public EcSlave Slave
        {
            get { return m_Slave; }
        }

        public ReadOnlyCollection<Variable> Variables
        {
            get { return m_Variables; }
            protected set { m_Variables = value; }
        }

        public List<ConfigVariable> ConfigVariables
        {
            get { return m_VariablesListItem; }
            // This public setter swaps the list without pushing anything to ENI. WriteVariables
            // assigns the list and also pushes it.
            set { m_VariablesListItem = value; }
        }

        public List<ConfigAliasVariable> ConfigAliasList
        {
            get { return m_AliasListItem; }
            protected set { m_AliasListItem = value; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Private, so instances come only from Create. The modifier constructors throw
        /// ArgumentNullException when their check on the ENI slave reports a failure, so
        /// construction needs a slave that already has ENI data.
        /// </summary>
        private EcSlaveCfgVariables(EcSlave slave)
        {
            m_Slave = slave;
            m_VarListMod = new VariableListModifier(slave, m_Slave.GetEniSlave());
            m_AliasListMod = new AliasListModifier(slave, m_Slave.GetEniSlave());

            // Starting with empty collections lets Read and the write methods hand them to the
            // adapters without null checks.
            Variables = new List<Variable>().AsReadOnly();
            ConfigVariables = new List<ConfigVariable>();
            ConfigAliasList = new List<ConfigAliasVariable>();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Factory that returns null instead of an instance when the argument check on slave
        /// reports a failure.
        /// </summary>
        public static EcSlaveCfgVariables Create(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Localization.Messages.Js()))
                return null;

            return new EcSlaveCfgVariables(slave);
        }

        /// <summary>
        /// Rebuilds Variables from the ENI variables and then runs the ENI-first list updates for
        /// variables and aliases. Returns true on every path, including the early exit when the
        /// slave has no ENI slave; in that case nothing changes.
        /// </summary>
        public bool Read()
        {
            List<Variable> variables = new List<Variable>();
            if (m_Slave.GetEniSlave() == null)
                return true;
            // Each ENI variable becomes a Variable whose parent is this object. That parent link
            // is what lets its Slave, Pdo and PdoEntry properties resolve later.
            foreach (EcEniSlaveVariables.Variable variable in m_Slave.GetEniSlave().VariablesData.Variables)
            {
                Variable newVariable = new Variable(this)
                {
                    Path = variable.Path,
                    Name = variable.Name,
                    CustomName = variable.CustomName,
                    Comment = variable.Comment,
                    Offset = variable.Offset,
                    Size = variable.Size,
                    DataType = variable.DataType,
                    IsInput = variable.IsInput,
                    IsAlignmentEntry = variable.IsAlignmentEntry,
                    PdoIndex = variable.PdoIndex,
                    PdoEntryIndex = variable.PdoEntryIndex,
                    PdoEntrySubIndex = variable.PdoEntrySubIndex,
                    SortingOrder = variable.SortingOrder
                };

                // Aliases are matched on PDO index, entry index, subindex (a missing subindex
                // counts as 0) and direction; an output alias belongs to a non-input variable. For
                // example, an input variable on PDO 0x1A00, entry index 0x6000, subindex 1
                // collects only aliases with those three numbers and IsOutput false.
                foreach (EcEniSlaveVariables.AliasVariable eniAliasVar in
                    m_Slave.GetEniSlave().VariablesData.AliasList.Where(
                        x =>
                            (x.PdoIndex == variable.Pdo.Index) && (x.PdoEntryIndex == variable.PdoEntry.Index) &&
                            (x.PdoEntrySubIndex == (variable.PdoEntry.Subindex ?? 0)) && (x.IsOutput == !variable.IsInput)))
                {
                    AliasVariable cfgAliasVariable = new AliasVariable
                    {
                        FullName = eniAliasVar.FullName,
                        AbsoluteOffset = eniAliasVar.AbsoluteOffset,
                        Name = eniAliasVar.Name,
                        Size = eniAliasVar.Size
                    };

                    // Each matched alias is reduced to name, full name, absolute offset and size.
                    // The variable itself supplies the PDO key.
                    newVariable.AliasList.Add(cfgAliasVariable);
                }

                variables.Add(newVariable);
            }

            // A new collection replaces the old one, so a caller still holding the previous
            // ReadOnlyCollection keeps the old snapshot unchanged.
            Variables = variables.AsReadOnly();

            // The ENI lists are passed first and the config lists second, the reverse of
            // WriteVariables and WriteAliasList. This matches the EqualsListItem comment about
            // converting ENI items on the incoming side. The results and change flags are not
            // checked here, and Read raises no notification.
            EcListHelper.Update(m_VarListMod, (EcListHelper.IItemList)new EcEniSlaveVariables.ItemListVariable(m_Slave.GetEniSlave().VariablesData.Variables), (EcListHelper.IItemList)new ConfigVariableItemList(ConfigVariables));
            EcListHelper.Update(m_AliasListMod, (EcListHelper.IItemList)new EcEniSlaveVariables.ItemListAliasVariable(m_Slave.GetEniSlave().VariablesData.AliasList), (EcListHelper.IItemList)new ConfigAliasItemList(ConfigAliasList));
            return true;
        }

        /// <summary>
        /// Renames the PDO entry behind variable and writes the whole PDO back through
        /// PdosData.Write. Does nothing when the variable no longer resolves to a PDO entry.
        /// </summary>
        public void WriteName(Variable variable, string variableName, bool changeCompleteVariableName, bool skipUpdateDependencies = false)
        {
            if (variable.PdoEntry == null)
                return;

            // When changeCompleteVariableName is set, the text is stored as the custom process
            // variable name and root names are left alone. Otherwise it becomes the entry name and
            // root names are rewritten below.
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
                // RootVarName is read after the entry name has been set. Every entry of the same
                // PDO with that root name, the edited entry included, gets variableName; for
                // example, three entries sharing one root all switch to the new text together.
                string varName = variable.PdoEntry.RootVarName;
                if (varName != null)
                {
                    foreach (EcSlaveCfgPdo.PdoEntry item in variable.Pdo.PdoEntries.Where(x => x.RootVarName == varName))
                        item.RootVarName = variableName;
                }
            }

            // All entries of the PDO are passed, not only the edited one, because sibling root
            // names may have changed as well. skipUpdateDependencies is forwarded unchanged.
            m_Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), skipUpdateDependencies);
        }

        /// <summary>
        /// Sets the comment on the resolved PDO entry and writes the PDO back with dependency
        /// updates enabled. Does nothing when the entry cannot be resolved.
        /// </summary>
        public void WriteComment(Variable variable, string comment)
        {
            if (variable.PdoEntry == null)
                return;

            variable.PdoEntry.Comment = comment;
            m_Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), false);
        }

        /// <summary>
        /// Appends a config variable for pdo and pushes the whole list to ENI through
        /// WriteVariables. PdoEntry and SortingOrder stay unset, so the modifier's add path finds
        /// the ENI PDO by index and direction and may compute the sorting order itself.
        /// </summary>
        internal bool AddConfigVariable(EcSlaveCfgPdo.Pdo pdo, string variableName, EcEniSlaveCoe.OdDataType dataTypeDef, uint arrayCount)
        {
            ConfigVariable newVariable = new ConfigVariable
            {
                Pdo = pdo.ToListItem(),
                PdoName = variableName,
                DataTypeName = dataTypeDef.Name,
                DataTypeSize = dataTypeDef.BitSize,
                ArrayCount = arrayCount
            };
            // The variable stays in ConfigVariables even when the push that follows returns false.
            ConfigVariables.Add(newVariable);
            return WriteVariables(ConfigVariables);
        }

        /// <summary>
        /// Finds the config variable whose Pdo and PdoEntry keys equal the list-item keys of pdo
        /// and pdoEntry. Returns false without writing when none matches; otherwise removes the
        /// first match and returns the result of WriteVariables.
        /// </summary>
        public bool DeleteVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry)
        {
            ConfigVariable matchingConfigVariable;
            if ((matchingConfigVariable = ConfigVariables.FirstOrDefault(item => item.Pdo.Equals(pdo.ToListItem()) && item.PdoEntry.Equals(pdoEntry.ToListItem()))) == null)
                return false;

            ConfigVariables.Remove(matchingConfigVariable);
            return WriteVariables(ConfigVariables);
        }

        /// <summary>
        /// An alias can only be added to a PDO entry that already has a config variable. Otherwise
        /// false is returned and nothing changes.
        /// </summary>
        internal bool AddConfigAlias(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint absoluteBitOffset, string aliasName, EcEniSlaveCoe.OdDataType dataTypeDef, bool skipUpdateDependencies = false)
        {
            if (ConfigVariables.FirstOrDefault(item => item.Pdo.Equals(pdo.ToListItem()) && item.PdoEntry.Equals(pdoEntry.ToListItem())) == null)
                return false;
            // The alias is identified by PDO index, entry index, subindex (0 when the entry has
            // none), direction and absolute bit offset. These are the same five values
            // WriteAliasName and DeleteAlias match on.
            ConfigAliasVariable newAlias = new ConfigAliasVariable
            {
                PdoIndex = pdo.Index,
                PdoEntryIndex = pdoEntry.Index,
                PdoEntrySubIndex = pdoEntry.Subindex ?? 0,
                Name = aliasName,
                DataTypeName = dataTypeDef.Name,
                Size = dataTypeDef.BitSize,
                AbsoluteOffset = absoluteBitOffset,
                IsOutput = pdo.IsOutput
            };
            ConfigAliasList.Add(newAlias);

            return WriteAliasList(ConfigAliasList, skipUpdateDependencies);
        }

        /// <summary>
        /// Renames the first alias matching the five-part key and pushes the alias list. Returns
        /// false when no alias matches, for example when offset differs from the stored
        /// AbsoluteOffset.
        /// </summary>
        public bool WriteAliasName(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, string newname, bool skipUpdateDependencies = false)
        {
            ConfigAliasVariable matchingConfigVariable;
            if ((matchingConfigVariable = ConfigAliasList.FirstOrDefault(item => item.PdoIndex == pdo.Index && item.PdoEntryIndex == pdoEntry.Index && item.PdoEntrySubIndex == (pdoEntry.Subindex ?? 0) && item.IsOutput == pdo.IsOutput && item.AbsoluteOffset == offset)) == null)
                return false;

            matchingConfigVariable.Name = newname;
            return WriteAliasList(ConfigAliasList, skipUpdateDependencies);
        }

        /// <summary>
        /// Removes the first alias matching the same five-part key as WriteAliasName and pushes the
        /// list. Returns false, with no write, when nothing matches.
        /// </summary>
        public bool DeleteAlias(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, uint offset, bool skipUpdateDependencies = false)
        {
            ConfigAliasVariable matchingConfigVariable;
            if ((matchingConfigVariable = ConfigAliasList.FirstOrDefault(item => item.PdoIndex == pdo.Index && item.PdoEntryIndex == pdoEntry.Index && item.PdoEntrySubIndex == (pdoEntry.Subindex ?? 0) && item.IsOutput == pdo.IsOutput && item.AbsoluteOffset == offset)) == null)
                return false;

            ConfigAliasList.Remove(matchingConfigVariable);
            return WriteAliasList(ConfigAliasList, skipUpdateDependencies);
        }

        /// <summary>
        /// Maps the configured PDO and entry to their ENI counterparts: the PDO by direction and
        /// index, the entry by index and subindex. The ENI variable data then decides whether a
        /// move by step is possible. Returns false when either counterpart is missing.
        /// </summary>
        public bool CanMoveVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, int step)
        {
            EcEniSlavePdo.Pdo eniPdo = m_Slave.GetEniSlave().PdosData.Pdos.FirstOrDefault(pdoInEniProject => pdoInEniProject.IsOutput == pdo.IsOutput && pdoInEniProject.Index == pdo.Index);
            if (eniPdo == null)
                return false;
            EcEniSlavePdo.PdoEntry pdoEntryInEniProject = eniPdo.PdoEntries.FirstOrDefault(pdoEntryInEniProject => pdoEntryInEniProject.Index == pdoEntry.Index && pdoEntryInEniProject.Subindex == pdoEntry.Subindex);
            if (pdoEntryInEniProject == null)
                return false;

            return m_Slave.GetEniSlave().VariablesData.CanMoveVariable(eniPdo, pdoEntryInEniProject, step);
        }

        /// <summary>
        /// Uses the same lookup as CanMoveVariable, performs the move in the ENI data, then brings
        /// the result back into ConfigVariables. Returns true once the move has run, whether or not
        /// the config list changed. Returns false only when a counterpart is missing.
        /// </summary>
        public bool MoveVariable(EcSlaveCfgPdo.Pdo pdo, EcSlaveCfgPdo.PdoEntry pdoEntry, int step)
        {
            EcEniSlavePdo.Pdo eniPdo = m_Slave.GetEniSlave().PdosData.Pdos.FirstOrDefault(pdoInEniProject => pdoInEniProject.IsOutput == pdo.IsOutput && pdoInEniProject.Index == pdo.Index);
            if (eniPdo == null)
                return false;
            EcEniSlavePdo.PdoEntry pdoEntryInEniProject = eniPdo.PdoEntries.FirstOrDefault(pdoEntryInEniProject => pdoEntryInEniProject.Index == pdoEntry.Index && pdoEntryInEniProject.Subindex == pdoEntry.Subindex);
            if (pdoEntryInEniProject == null)
                return false;

            m_Slave.GetEniSlave().VariablesData.MoveVariable(eniPdo, pdoEntryInEniProject, step);

            m_Slave.GetEniSlave().GetEniDocument().SetDirty(false);
                
            bool changed;
            // The ENI list comes first, as in Read, so the new order is carried into the config
            // list. Only a reported change raises EOnEditPdo and refreshes dependencies, and that
            // refresh never skips them.
            EcListHelper.Update(m_VarListMod, (EcListHelper.IItemList)new EcEniSlaveVariables.ItemListVariable(m_Slave.GetEniSlave().VariablesData.Variables), (EcListHelper.IItemList)new ConfigVariableItemList(ConfigVariables), out changed);
            if (changed)
            {
                m_Slave.Device.GetEventNotifier().Notify(NotificationCode.EOnEditPdo, m_Slave);
                m_Slave.UpdateSlaveDependencies(false);
            }

            return true;
        }

        /// <summary>
        /// Delegates to the ENI variable data with the PDO's index and direction.
        /// </summary>
        public uint CalculatePdoOffset(EcSlaveCfgPdo.Pdo pdo)
        {
            return m_Slave.GetEniSlave().VariablesData.CalculatePdoOffset(pdo.Index, pdo.IsOutput);
        }

        /// <summary>
        /// Returns the lowest bit offset among the slave's configured variables with the given
        /// direction and sync unit; this is the start of that sync unit. A variable with no PDO, or
        /// a PDO without Su, counts as sync unit 0. Returns 0 when nothing matches (FirstOrDefault
        /// on uint) and when the argument check reports a failure.
        /// </summary>
        public static uint CalcAbsoluteBitOffsetOfSlaveSu(EcSlave slave, bool isInput, uint su)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Localization.Messages.JT()))
                return 0;

            // Example: input variables of sync unit 0 at offsets 96, 64 and 80 give 64.
            return slave.VariablesData.Variables.Where(x => (x.IsInput == isInput) && (((x.Pdo != null) && x.Pdo.Su.HasValue ? x.Pdo.Su.Value : 0) == su)).OrderBy(x => x.Offset).Select(x => x.Offset).FirstOrDefault();
        }

        /// <summary>
        /// Same calculation against the ENI slave the device's ENI manager finds for slave, giving
        /// the start of the sync unit in the process image. Returns 0 when no ENI slave is found or
        /// no variable matches.
        /// </summary>
        public static uint CalcAbsoluteBitOffsetOfPiSlaveSu(EcSlave slave, bool isInput, uint su)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, Localization.Messages.Jt()))
                return 0;

            EcEniSlave eniSlave = slave.Device.GetEniManager().FindEniSlave(slave);
            if (eniSlave == null)
                return 0;

            return eniSlave.VariablesData.Variables.Where(x => (x.IsInput == isInput) && (((x.Pdo != null) && x.Pdo.Su.HasValue ? x.Pdo.Su.Value : 0) == su)).OrderBy(x => x.Offset).Select(x => x.Offset).FirstOrDefault();
        }

        /// <summary>
        /// Uses a new OffsetCalculator on every call, so nothing is cached between calls. Code that
        /// converts many variables can keep one OffsetCalculator and reuse its cached base offsets.
        /// </summary>
        public static uint CalcAbsoluteBitOffsetOfVariable(Variable variable)
        {
            OffsetCalculator offsetCalc = new OffsetCalculator();
            return offsetCalc.CalcAbsoluteBitOffset(variable);
        }

        #endregion Public Methods

        #region Non-Public Methods

        /// <summary>
        /// Finds the ENI variable with the same PDO index, entry index and subindex and returns the
        /// first match. Returns null when the argument check fails, when the variable has no slave
        /// (its parent is not an EcSlaveCfgVariables), when no ENI slave is found, or when nothing
        /// matches.
        /// </summary>
        internal static EcEniSlaveVariables.Variable ToEniVariable(Variable variable)
        {
            if (EcResources.Logger.InternalError.AssertArgument(variable != null, Localization.Messages.JU()))
                return null;

            if (variable.Slave == null)
                return null;

            EcEniSlave eniSlave = variable.Slave.Device.GetEniManager().FindEniSlave(variable.Slave);
            if (eniSlave == null)
                return null;

            return eniSlave.VariablesData.Variables.FirstOrDefault(eniVar => (eniVar.PdoIndex == variable.PdoIndex) && (eniVar.PdoEntryIndex == variable.PdoEntryIndex) &&
                                                                             (eniVar.PdoEntrySubIndex == variable.PdoEntrySubIndex));
        }

        /// <summary>
        /// Adopts variables as the new ConfigVariables (the same list object) and pushes it to the
        /// ENI data by passing the config list first. Returns false only when Update reports
        /// failure. A reported change raises EOnEditPdo and refreshes slave dependencies, using the
        /// given skip flag.
        /// </summary>
        public bool WriteVariables(List<ConfigVariable> variables, bool skipUpdateDependencies = false)
        {
            ConfigVariables = variables;
            bool changed;
            if (!EcListHelper.Update(m_VarListMod, (EcListHelper.IItemList)new ConfigVariableItemList(ConfigVariables), (EcListHelper.IItemList)new EcEniSlaveVariables.ItemListVariable(m_Slave.GetEniSlave().VariablesData.Variables), out changed))
                return false;

            if (changed)
            {
                m_Slave.Device.GetEventNotifier().Notify(NotificationCode.EOnEditPdo, m_Slave);
                m_Slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        /// <summary>
        /// Alias counterpart of WriteVariables, with the same list order, return rule and
        /// notification.
        /// </summary>
        public bool WriteAliasList(List<ConfigAliasVariable> aliasList, bool skipUpdateDependencies = false)
        {
            ConfigAliasList = aliasList;

            bool changed;
            if (!EcListHelper.Update(m_AliasListMod, (EcListHelper.IItemList)new ConfigAliasItemList(ConfigAliasList), (EcListHelper.IItemList)new EcEniSlaveVariables.ItemListAliasVariable(m_Slave.GetEniSlave().VariablesData.AliasList), out changed))
                return false;

            if (changed)
            {
                m_Slave.Device.GetEventNotifier().Notify(NotificationCode.EOnEditPdo, m_Slave);
                m_Slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }

        #endregion Non-Public Methods

        #region Utilities
        #region Help Objects
        /// <summary>
        /// Adapter that exposes a List&lt;ConfigVariable&gt; to EcListHelper. It holds the list by
        /// reference, so every modification method changes the caller's list directly.
        /// </summary>
        internal class ConfigVariableItemList : EcListHelper.IItemList
        {
            private readonly List<ConfigVariable> m_VarList;

            public ConfigVariableItemList(List<ConfigVariable> varList)
            {
                // Throws ArgumentNullException when the list check reports a failure.
                if (EcResources.Logger.InternalError.AssertListArgument(varList, Localization.Messages.aap()))
                    throw new ArgumentNullException(Localization.Messages.aAr());

                m_VarList = varList;
            }

            #region EcListHelper.IItemList

            /// <summary>
            /// Indexes the list directly, so an index outside 0 to Size()-1 throws
            /// ArgumentOutOfRangeException, as List&lt;T&gt; does.
            /// </summary>
            public EcListHelper.IItem Get(int index)
            {
                return m_VarList[index];
            }

            public int Size()
            {
                return m_VarList.Count;
            }
            #endregion EcListHelper.IItemList

            #region Modification Methods

            public void Clear()
            {
                m_VarList.Clear();
            }

            public void Add(ConfigVariable item)
            {
                m_VarList.Add(item);
            }

            public void AddRange(IEnumerable<ConfigVariable> items)
            {
                m_VarList.AddRange(items);
            }

            /// <summary>
            /// List&lt;T&gt;.Remove drops only the first equal item and leaves the list unchanged
            /// when there is no match.
            /// </summary>
            public void Remove(ConfigVariable item)
            {
                m_VarList.Remove(item);
            }
            #endregion Modification Methods
        }

        /// <summary>
        /// Same adapter for aliases. Unlike ConfigVariableItemList, its constructor does not check
        /// the list.
        /// </summary>
        internal class ConfigAliasItemList : EcListHelper.IItemList
        {
            private readonly List<ConfigAliasVariable> m_VarList;

            public ConfigAliasItemList(List<ConfigAliasVariable> varList)
            {
                m_VarList = varList;
            }

            #region EcListHelper.IItemList

            public EcListHelper.IItem Get(int index)
            {
                return m_VarList[index];
            }

            public int Size()
            {
                return m_VarList.Count;
            }
            #endregion EcListHelper.IItemList

            #region Modification Methods

            public void Clear()
            {
                m_VarList.Clear();
            }

            public void Add(ConfigAliasVariable item)
            {
                m_VarList.Add(item);
            }

            public void AddRange(IEnumerable<ConfigAliasVariable> items)
            {
                m_VarList.AddRange(items);
            }

            public void Remove(ConfigAliasVariable item)
            {
                m_VarList.Remove(item);
            }
            #endregion Modification Methods
        }
        #endregion Help Objects

        #region List Modifier
        /// <summary>
        /// Item rules EcListHelper uses to keep config variables and ENI variables in step. Each
        /// method picks its branch from the runtime types of its arguments: a ConfigVariable is
        /// written into the ENI slave, and an ENI variable is copied into a ConfigVariableItemList.
        /// </summary>
        internal class VariableListModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave m_Slave;
            private readonly EcEniSlave m_EniSlave;

            #region Constructors

            /// <summary>
            /// Both arguments are checked, and a reported failure throws ArgumentNullException.
            /// </summary>
            public VariableListModifier(EcSlave slave, EcEniSlave eniSlave)
            {
                if (EcResources.Logger.InternalError.AssertArgument(slave != null, Localization.Messages.aaQ()))
                    throw new ArgumentNullException(Localization.Messages.Hr());
                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, Localization.Messages.aaq()))
                    throw new ArgumentNullException(Localization.Messages.aAs());

                m_Slave = slave;
                m_EniSlave = eniSlave;
            }

            #endregion Constructors

            #region Common Operations

            /// <summary>
            /// An unnamed variable is treated as a placeholder: every add, edit and remove branch
            /// below returns true for it without touching either side.
            /// </summary>
            private bool EmptyPdoEntryName(ConfigVariable variable)
            {
                return (String.IsNullOrEmpty(variable.PdoName));
            }

            private bool EmptyPdoEntryName(EcEniSlaveVariables.Variable variable)
            {
                return (String.IsNullOrEmpty(variable.Name));
            }
            #endregion Common Operations

            #region List Operations

            /// <summary>
            /// Adds a ConfigVariable to the ENI data, or adds an ENI variable to a config list.
            /// Returns false for any other type combination, when the config or ENI PDO cannot be
            /// found, or when the ENI add fails.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                if (item is ConfigVariable)
                {
                    ConfigVariable newVariable = item as ConfigVariable;

                    if (EmptyPdoEntryName(newVariable))
                        return true;

                    EcSlaveCfgPdo.Pdo pdo;
                    // The config PDO is looked up by the list-item key stored in
                    // ConfigVariable.Pdo.
                    if ((pdo = EcListHelper.FindItem(new EcSlaveCfgPdo.PdoItemList(m_Slave.PdosData.Pdos), newVariable.Pdo) as EcSlaveCfgPdo.Pdo) == null) //find matching pdo
                        return false;

                    string pdoEntryName = newVariable.PdoName;
                    string dataTypeName = newVariable.DataTypeName;
                    uint dataTypeSize = newVariable.DataTypeSize;
                    uint arrayCount = newVariable.ArrayCount;
                    uint sortingOrder = newVariable.SortingOrder;

                    // The ENI PDO must match both the direction and the index of the config PDO.
                    EcEniSlavePdo.Pdo eniPdo = m_EniSlave.PdosData.Pdos.FirstOrDefault(p => p.IsOutput == pdo.IsOutput && p.Index == pdo.Index);
                    if (eniPdo == null)
                        return false;

                    // A sorting order of 0 is replaced by one past the highest existing order only
                    // when XML slave support is enabled and the slave's XML values are configured
                    // and carry the Checked flag. Otherwise 0 is passed on.
                    if (sortingOrder == 0)
                    {
                        if (EcEniEngineDefaults.EnableXmlSlaveSupport && m_Slave.GetXmlValues().IsConfigured() && m_Slave.GetXmlValues().HasFlag(App.Engine.SlaveConfiguration2.ConfigFlag.Checked))
                        {
                            // The Where predicate reads sortingOrder each time it runs, and the
                            // loop raises sortingOrder as it goes, so the loop keeps a running
                            // maximum. For orders 3, 1 and 5 it takes 3, skips 1 and takes 5, and
                            // the increment gives 6. With no order above 0 the result is 1.
                            foreach (Variable neVar in m_Slave.VariablesData.Variables.Where(x => x.SortingOrder > sortingOrder)) 
                                sortingOrder = neVar.SortingOrder;
                            sortingOrder++;
                        }
                    }

                    // EditListItem reads the same master group property as writeCompleteName. Here
                    // it is passed to AddVariable as the auto-append flag.
                    bool autoAppendOnAdd = m_Slave.Device.Emi.MasterGrp[Localization.Messages.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                    if (!m_EniSlave.VariablesData.AddVariable(eniPdo, pdoEntryName, dataTypeName, dataTypeSize, arrayCount, sortingOrder, autoAppendOnAdd))
                        return false;

                    return true;
                }
                // ENI to config: runs only for a ConfigVariableItemList. The copy sets ArrayCount
                // to 0.
                if (list is ConfigVariableItemList && item is EcEniSlaveVariables.Variable)
                {
                    ConfigVariableItemList configVariableList = list as ConfigVariableItemList;
                    EcEniSlaveVariables.Variable eniVariable = item as EcEniSlaveVariables.Variable;

                    if (EmptyPdoEntryName(eniVariable))
                        return true;

                    ConfigVariable var = new ConfigVariable();
                    ConfigVariable.CopyFromVariable(eniVariable, var);
                    configVariableList.Add(var);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The argument types decide the direction. A ConfigVariable paired with an ENI
            /// variable writes name and comment into ENI; the reverse pair overwrites the
            /// ConfigVariable from the ENI variable. Any other pair returns false.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem itemToEdit, EcListHelper.IItem updatedItem)
            {
                if (itemToEdit is ConfigVariable && updatedItem is EcEniSlaveVariables.Variable)
                {
                    ConfigVariable originalVariable = itemToEdit as ConfigVariable;
                    EcEniSlaveVariables.Variable variableToEdit = updatedItem as EcEniSlaveVariables.Variable;

                    if (EmptyPdoEntryName(originalVariable))
                        return true;

                    // The name is written only when the ENI name differs from the config name; an
                    // ENI name of null counts as different.
                    if (originalVariable.PdoName != null)
                    {
                        if (!(variableToEdit.Name != null && variableToEdit.Name.Equals(originalVariable.PdoName)))
                        {
                            // The master group flag is passed to the ENI WriteName as its third
                            // argument.
                            bool writeCompleteName = m_Slave.Device.Emi.MasterGrp[Localization.Messages.GB()].GetAsBoolean(EcEmiProperty.EObject.EValue);
                            m_EniSlave.VariablesData.WriteName(variableToEdit, originalVariable.PdoName, writeCompleteName);
                        }
                    }

                    // A null config comment leaves the ENI comment unchanged. An empty one is
                    // written when the ENI comment differs.
                    if (originalVariable.Comment != null)
                    {
                        if (!(variableToEdit.Comment != null && variableToEdit.Comment.Equals(originalVariable.Comment)))
                        {
                            m_EniSlave.VariablesData.WriteComment(variableToEdit, originalVariable.Comment);
                        }
                    }

                    return true;
                }
                if (itemToEdit is EcEniSlaveVariables.Variable && updatedItem is ConfigVariable)
                {
                    EcEniSlaveVariables.Variable originalVariable = itemToEdit as EcEniSlaveVariables.Variable;
                    ConfigVariable variableToEdit = updatedItem as ConfigVariable;

                    if (EmptyPdoEntryName(originalVariable))
                        return true;

                    // Copies every field from the ENI variable and resets ArrayCount to 0, since
                    // CopyFromVariable does so.
                    ConfigVariable.CopyFromVariable(originalVariable, variableToEdit);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// An ENI variable in an ENI list is deleted from the ENI data after resolving, in
            /// turn, the config PDO, config entry, ENI PDO and ENI entry; any missing link returns
            /// false. A ConfigVariable in a config list is simply removed.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                if (list is EcEniSlaveVariables.ItemListVariable && item is EcEniSlaveVariables.Variable)
                {
                    EcEniSlaveVariables.Variable newVariable = item as EcEniSlaveVariables.Variable;

                    if (EmptyPdoEntryName(newVariable))
                        return true;

                    EcSlaveCfgPdo.Pdo pdo;
                    if ((pdo = EcListHelper.FindItem(new EcSlaveCfgPdo.PdoItemList(m_Slave.PdosData.Pdos), newVariable.Pdo) as EcSlaveCfgPdo.Pdo) == null) //find matching pdo
                        return false;
                    EcSlaveCfgPdo.PdoEntry pdoEntry;
                    if ((pdoEntry = EcListHelper.FindItem(new EcSlaveCfgPdo.PdoEntryItemList(pdo.PdoEntries), newVariable.PdoEntry) as EcSlaveCfgPdo.PdoEntry) == null) //find matching pdoEntry
                        return false;

                    EcEniSlavePdo.Pdo eniPdo = m_EniSlave.PdosData.Pdos.FirstOrDefault(p => p.IsOutput == pdo.IsOutput && p.Index == pdo.Index);
                    if (eniPdo == null)
                        return false;
                    // The ENI entry is matched by the index and subindex of the config entry.
                    EcEniSlavePdo.PdoEntry eniPdoEntry = eniPdo.PdoEntries.FirstOrDefault(pe => (pe.Index == pdoEntry.Index) && (pe.Subindex == pdoEntry.Subindex));
                    if (eniPdoEntry == null)
                        return false;

                    m_EniSlave.VariablesData.DeleteVariable(eniPdo, eniPdoEntry);
                    return true;
                }
                if (list is ConfigVariableItemList && item is ConfigVariable)
                {
                    ConfigVariableItemList configVariableList = list as ConfigVariableItemList;
                    ConfigVariable configVariable = item as ConfigVariable;

                    if (EmptyPdoEntryName(configVariable))
                        return true;

                    configVariableList.Remove(configVariable);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Both sides are converted to ConfigVariable, so an ENI variable and a config variable
            /// compare on the same properties. Any other type gives false. The temporary copy of an
            /// ENI item has ArrayCount 0.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem item1, EcListHelper.IItem item2)
            {
                ConfigVariable var1;
                if (item1 is EcEniSlaveVariables.Variable) //when processing an incomming list, the ENI variable must be transformed to a ConfigVariable
                {
                    var1 = new ConfigVariable();
                    ConfigVariable.CopyFromVariable(item1 as EcEniSlaveVariables.Variable, var1);
                }
                else if (item1 is ConfigVariable)
                    var1 = item1 as ConfigVariable;
                else
                    return false;

                ConfigVariable var2;
                if (item2 is EcEniSlaveVariables.Variable) //when processing an incomming list, the ENI variable must be transformed to a ConfigVariable
                {
                    var2 = new ConfigVariable();
                    ConfigVariable.CopyFromVariable(item2 as EcEniSlaveVariables.Variable, var2);
                }
                else if (item2 is ConfigVariable)
                    var2 = item2 as ConfigVariable;
                else
                    return false;


                return EcListHelper.PropertiesEquals(var1, var2, Localization.Messages.aaR());
            }

            /// <summary>
            /// Refills a config list in one step. Items are cast with as, so an item that is not a
            /// ConfigVariable is stored as null. Any other list, the ENI list included, returns
            /// false.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] items, EcListHelper.IItemList list)
            {
                if (list is EcEniSlaveVariables.ItemListVariable) //This list can be updated only via internal functions, since a variable cannot be created by setting all properties, it needs to be added to a certain slave.
                    return false;
                else if (list is ConfigVariableItemList)
                {
                    ConfigVariableItemList configVariableList = list as ConfigVariableItemList;

                    configVariableList.Clear();
                    configVariableList.AddRange(items.Select(a => a as ConfigVariable));
                    return true;
                }

                return false;
            }
            #endregion List Operations
        }

        /// <summary>
        /// Alias counterpart of VariableListModifier. Aliases have no placeholder rule, and every
        /// ENI call here passes false as its last argument.
        /// </summary>
        internal class AliasListModifier : EcListHelper.IItemListModifier
        {
            #region Member Fields
            private readonly EcSlave m_Slave;
            private readonly EcEniSlave m_EniSlave;
            #endregion Member Fields

            #region Constructors

            public AliasListModifier(EcSlave slave, EcEniSlave eniSlave)
            {
                if (EcResources.Logger.InternalError.AssertArgument(slave != null, Localization.Messages.afU()))
                    throw new ArgumentNullException(Localization.Messages.Hr());
                if (EcResources.Logger.InternalError.AssertArgument(eniSlave != null, Localization.Messages.aar()))
                    throw new ArgumentNullException(Localization.Messages.aAs());

                m_Slave = slave;
                m_EniSlave = eniSlave;
            }

            #endregion Constructors

            #region List Operations

            /// <summary>
            /// A ConfigAliasVariable is added to the ENI data by its five key values plus name,
            /// type name and size, and the ENI result is returned. An ENI alias is copied into a
            /// ConfigAliasItemList; this path does not copy FullName or IsRelativeOffset, while
            /// EditListItem does copy IsRelativeOffset.
            /// </summary>
            public bool AddListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                if (item is ConfigAliasVariable)
                {
                    ConfigAliasVariable newAlias = item as ConfigAliasVariable;

                    uint pdoIndex = newAlias.PdoIndex;
                    uint pdoEntryIndex = newAlias.PdoEntryIndex;
                    uint pdoEntrySubIndex = newAlias.PdoEntrySubIndex;
                    string aliasName = newAlias.Name;
                    string dataTypeName = newAlias.DataTypeName;
                    uint size = newAlias.Size;
                    uint absoluteOffset = newAlias.AbsoluteOffset;
                    bool isOutput = newAlias.IsOutput;

                    return m_EniSlave.VariablesData.AddAlias2(pdoIndex, pdoEntryIndex, pdoEntrySubIndex, isOutput, absoluteOffset, aliasName, dataTypeName, size, false);
                }
                if (list is ConfigAliasItemList && item is EcEniSlaveVariables.AliasVariable)
                {
                    ConfigAliasItemList configAliasVariableList = list as ConfigAliasItemList;
                    EcEniSlaveVariables.AliasVariable eniAliasVar = item as EcEniSlaveVariables.AliasVariable;

                    ConfigAliasVariable alias = new ConfigAliasVariable
                    {
                        PdoIndex = eniAliasVar.PdoIndex,
                        PdoEntryIndex = eniAliasVar.PdoEntryIndex,
                        PdoEntrySubIndex = eniAliasVar.PdoEntrySubIndex,
                        Name = eniAliasVar.Name,
                        DataTypeName = eniAliasVar.DataTypeName,
                        Size = eniAliasVar.Size,
                        AbsoluteOffset = eniAliasVar.AbsoluteOffset,
                        IsOutput = eniAliasVar.IsOutput,
                    };
                    configAliasVariableList.Add(alias);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Config to ENI: only the name comes from the config alias, and the key values come
            /// from the ENI alias. ENI to config: every field except FullName is overwritten. Any
            /// other pair returns false.
            /// </summary>
            public bool EditListItem(EcListHelper.IItem itemToEdit, EcListHelper.IItem updatedItem)
            {
                if (itemToEdit is ConfigAliasVariable && updatedItem is EcEniSlaveVariables.AliasVariable)
                {
                    ConfigAliasVariable configAliasVar = itemToEdit as ConfigAliasVariable;
                    EcEniSlaveVariables.AliasVariable eniAliasVar = updatedItem as EcEniSlaveVariables.AliasVariable;

                    return m_EniSlave.VariablesData.EditAlias2(eniAliasVar.PdoIndex, eniAliasVar.PdoEntryIndex, eniAliasVar.PdoEntrySubIndex, eniAliasVar.IsOutput, eniAliasVar.AbsoluteOffset, configAliasVar.Name, false);
                }
                if (itemToEdit is EcEniSlaveVariables.AliasVariable && updatedItem is ConfigAliasVariable)
                {
                    EcEniSlaveVariables.AliasVariable eniAliasVar = itemToEdit as EcEniSlaveVariables.AliasVariable;

                    (updatedItem as ConfigAliasVariable).PdoIndex = eniAliasVar.PdoIndex;
                    (updatedItem as ConfigAliasVariable).PdoEntryIndex = eniAliasVar.PdoEntryIndex;
                    (updatedItem as ConfigAliasVariable).PdoEntrySubIndex = eniAliasVar.PdoEntrySubIndex;
                    (updatedItem as ConfigAliasVariable).Name = eniAliasVar.Name;
                    (updatedItem as ConfigAliasVariable).DataTypeName = eniAliasVar.DataTypeName;
                    (updatedItem as ConfigAliasVariable).Size = eniAliasVar.Size;
                    (updatedItem as ConfigAliasVariable).AbsoluteOffset = eniAliasVar.AbsoluteOffset;
                    (updatedItem as ConfigAliasVariable).IsOutput = eniAliasVar.IsOutput;
                    (updatedItem as ConfigAliasVariable).IsRelativeOffset = eniAliasVar.IsRelativeOffset;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Deletes an ENI alias by its five key values and returns the ENI result, or removes a
            /// config alias from a config list. Any other pair returns false.
            /// </summary>
            public bool RemoveListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                if (list is EcEniSlaveVariables.ItemListAliasVariable && item is EcEniSlaveVariables.AliasVariable)
                {
                    EcEniSlaveVariables.AliasVariable eniAliasVar = item as EcEniSlaveVariables.AliasVariable;

                    return m_EniSlave.VariablesData.DeleteAlias2(eniAliasVar.PdoIndex, eniAliasVar.PdoEntryIndex, eniAliasVar.PdoEntrySubIndex, eniAliasVar.IsOutput, eniAliasVar.AbsoluteOffset, false);
                }
                if (item is ConfigAliasVariable && list is ConfigAliasItemList)
                {
                    ConfigAliasItemList configAliasVar = list as ConfigAliasItemList;
                    ConfigAliasVariable configAlias = item as ConfigAliasVariable;

                    configAliasVar.Remove(configAlias);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares the items as given, without the conversion VariableListModifier performs,
            /// using the property list that Localization.Messages supplies.
            /// </summary>
            public bool EqualsListItem(EcListHelper.IItem item1, EcListHelper.IItem item2)
            {
                return EcListHelper.PropertiesEquals(item1, item2, Localization.Messages.aaS());
            }

            /// <summary>
            /// Bulk refill is not supported for aliases: every list returns false.
            /// </summary>
            public bool UpdateListItems(EcListHelper.IItem[] items, EcListHelper.IItemList list)
            {
                return false;
            }
            #endregion List Operations
        }
        #endregion List Modifier
        #region Help Classes
        /// <summary>
        /// Config-side variable that can be serialized; XmlSerializer names its element type
        /// Variable. Pdo and PdoEntry hold list-item keys rather than objects, and config-side
        /// matching compares those keys.
        /// </summary>
        [XmlType("Variable")]
        public class ConfigVariable : EcListHelper.IItem
        {
            #region Member Fields
            private string m_Pdo;
            private string m_PdoEntry;
            private string m_PdoName;
            private string m_Comment;
            private string m_DataTypeName;
            private uint m_DataTypeSize;
            private uint m_ArrayCount;
            private uint m_SortingOrder;
            #endregion Member Fields

            #region Properties
            public string Pdo
            {
                get { return m_Pdo; }
                set { m_Pdo = value; }
            }
            public string PdoEntry
            {
                get { return m_PdoEntry; }
                set { m_PdoEntry = value; }
            }
            public string PdoName
            {
                get { return m_PdoName; }
                set { m_PdoName = value; }
            }
            public string Comment
            {
                get { return m_Comment; }
                set { m_Comment = value; }
            }
            public string DataTypeName
            {
                get { return m_DataTypeName; }
                set { m_DataTypeName = value; }
            }
            public uint DataTypeSize
            {
                get { return m_DataTypeSize; }
                set { m_DataTypeSize = value; }
            }
            public uint ArrayCount
            {
                get { return m_ArrayCount; }
                set { m_ArrayCount = value; }
            }
            public uint SortingOrder
            {
                get { return m_SortingOrder; }
                set { m_SortingOrder = value; }
            }
            #endregion Properties

            #region Common Functions
            /// <summary>
            /// Builds a key from the Pdo and PdoEntry strings through a Localization.Messages
            /// format. Two variables on the same PDO entry get the same key.
            /// </summary>
            public string ToListItem()
            {
                return String.Format(Localization.Messages.aas(), Pdo, PdoEntry);
            }

            /// <summary>
            /// Hashes the concatenation of the fields, using one placeholder for each empty string.
            /// ArrayCount is left out. Numbers are appended as plain decimal text with no
            /// separator, so DataTypeSize 1 with SortingOrder 23 and DataTypeSize 12 with
            /// SortingOrder 3 both append 123.
            /// </summary>
            public int ToHashItem()
            {
                return (Localization.Messages.N() + (string.IsNullOrEmpty(Pdo) ? Localization.Messages.N() : Pdo) + (string.IsNullOrEmpty(PdoEntry) ? Localization.Messages.N() : PdoEntry) + (string.IsNullOrEmpty(PdoName) ? Localization.Messages.N() : PdoName) + (string.IsNullOrEmpty(Comment) ? Localization.Messages.N() : Comment) + (string.IsNullOrEmpty(DataTypeName) ? Localization.Messages.N() : DataTypeName) + DataTypeSize + SortingOrder).GetHashCode();
            }

            /// <summary>
            /// ToListItem is called on source.Pdo and source.PdoEntry, so both must be set.
            /// ArrayCount is always reset to 0.
            /// </summary>
            internal static void CopyFromVariable(EcEniSlaveVariables.Variable source, ConfigVariable target)
            {
                target.Pdo = source.Pdo.ToListItem();
                target.PdoEntry = source.PdoEntry.ToListItem();
                target.PdoName = source.Name;
                target.Comment = source.Comment;
                target.DataTypeName = source.DataType;
                target.DataTypeSize = source.Size;
                target.ArrayCount = 0;
                target.SortingOrder = source.SortingOrder;
            }

            /// <summary>
            /// An unnamed variable shows a fixed placeholder text instead of its keys.
            /// </summary>
            public override string ToString()
            {
                if (string.IsNullOrEmpty(PdoName))
                    return Localization.Messages.px();

                return String.Format(Localization.Messages.YZ(), Pdo, PdoEntry, PdoName);
            }

            #endregion Common Functions
        }

        /// <summary>
        /// Config-side alias that can be serialized. PdoIndex, PdoEntryIndex, PdoEntrySubIndex,
        /// IsOutput and AbsoluteOffset together identify it, and ToListItem formats exactly these
        /// five.
        /// </summary>
        [XmlType("AliasVariable")]
        public class ConfigAliasVariable : EcListHelper.IItem
        {
            #region Member Fields
            private uint m_PdoIndex;
            private uint m_PdoEntryIndex;
            private uint m_PdoEntrySubIndex;
            private string m_Name;
            private string m_FullName;
            private uint m_AbsoluteOffset;
            private uint m_DataSize;
            private string m_DataTypeName;
            private bool m_IsOutput;
            private bool m_IsRelative;
            #endregion Member Fields

            #region Properties

            public uint PdoIndex { get { return m_PdoIndex; } set { m_PdoIndex = value; } }
            public uint PdoEntryIndex { get { return m_PdoEntryIndex; } set { m_PdoEntryIndex = value; } }
            public uint PdoEntrySubIndex { get { return m_PdoEntrySubIndex; } set { m_PdoEntrySubIndex = value; } }
            public string Name { get { return m_Name; } set { m_Name = value; } }
            public string FullName { get { return m_FullName; } set { m_FullName = value; } }
            public uint AbsoluteOffset { get { return m_AbsoluteOffset; } set { m_AbsoluteOffset = value; } }
            public uint Size { get { return m_DataSize; } set { m_DataSize = value; } }
            public string DataTypeName { get { return m_DataTypeName; } set { m_DataTypeName = value; } }
            public bool IsOutput { get { return m_IsOutput; } set { m_IsOutput = value; } }
            public bool IsRelativeOffset { get { return m_IsRelative; } set { m_IsRelative = value; } }

            #endregion Properties

            #region Public Methods

            public string ToListItem()
            {
                return string.Format(Localization.Messages.aaT(), PdoIndex, PdoEntryIndex, PdoEntrySubIndex, IsOutput, AbsoluteOffset);
            }

            /// <summary>
            /// Hash over every field except FullName. As in ConfigVariable.ToHashItem, numeric
            /// fields are joined without separators.
            /// </summary>
            public int ToHashItem()
            {
                return (Localization.Messages.N() + PdoIndex + PdoEntryIndex + PdoEntrySubIndex + (string.IsNullOrEmpty(Name) ? Localization.Messages.N() : Name) + (string.IsNullOrEmpty(DataTypeName) ? Localization.Messages.N() : DataTypeName) + Size + AbsoluteOffset + IsOutput + IsRelativeOffset).GetHashCode();
            }

            public override string ToString()
            {
                if (!string.IsNullOrEmpty(Name))
                    return Name;
                return Localization.Messages.px();
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Alias record that Read attaches to a Variable. It carries no PDO key because the owning
        /// Variable supplies it.
        /// </summary>
        public class AliasVariable
        {
            private string m_Name;
            private string m_FullName;
            private uint m_AbsoluteOffset;
            private uint m_DataSize;

            public string Name { get { return m_Name; } set { m_Name = value; } }
            public string FullName { get { return m_FullName; } set { m_FullName = value; } }
            public uint AbsoluteOffset { get { return m_AbsoluteOffset; } set { m_AbsoluteOffset = value; } }
            public uint Size { get { return m_DataSize; } set { m_DataSize = value; } }
        }

        /// <summary>
        /// Snapshot entry built by Read. It stores the PDO index, entry index and subindex as
        /// numbers and looks up the live PDO and entry through its parent whenever Pdo or PdoEntry
        /// is read, so the result reflects later changes to the slave's PDO data.
        /// </summary>
        public class Variable
        {
            private object m_Parent;
            private string m_Path;
            private string m_Name;
            private string m_CustomName;
            private uint m_Offset;
            private uint m_Size;
            private string m_DataType;
            private bool m_IsInput;
            private bool m_IsAlignmentEntry;
            private string m_Comment;
            private uint m_PdoIndex;
            private uint m_PdoEntryIndex;
            private uint m_PdoEntrySubIndex;
            private uint m_SortingOrder;
            private bool m_IsForced;
            private bool m_IsInWatchlist;
            private List<AliasVariable> m_Alias;

            /// <summary>
            /// Typed as object, so any parent is accepted, but only an EcSlaveCfgVariables parent
            /// makes Slave, Pdo and PdoEntry resolve. Browsable(false) keeps it out of property
            /// grids.
            /// </summary>
            [Browsable(false)]
            private object Parent
            {
                get { return m_Parent; }
                set { m_Parent = value; }
            }

            public string Path
            {
                get { return m_Path; }
                set { m_Path = value; }
            }

            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }

            public string CustomName
            {
                get { return m_CustomName; }
                set { m_CustomName = value; }
            }

            public uint Offset
            {
                get { return m_Offset; }
                set { m_Offset = value; }
            }
            public uint Size
            {
                get { return m_Size; }
                set { m_Size = value; }
            }

            public string DataType
            {
                get { return m_DataType; }
                set { m_DataType = value; }
            }

            public bool IsInput
            {
                get { return m_IsInput; }
                set { m_IsInput = value; }
            }

            public bool IsAlignmentEntry
            {
                get { return m_IsAlignmentEntry; }
                set { m_IsAlignmentEntry = value; }
            }

            public string Comment
            {
                get { return m_Comment; }
                set { m_Comment = value; }
            }

            #region Custom Variable Data
            public uint PdoIndex
            {
                get { return m_PdoIndex; }
                set { m_PdoIndex = value; }
            }

            public uint PdoEntryIndex
            {
                get { return m_PdoEntryIndex; }
                set { m_PdoEntryIndex = value; }
            }

            public uint PdoEntrySubIndex
            {
                get { return m_PdoEntrySubIndex; }
                set { m_PdoEntrySubIndex = value; }
            }

            public uint SortingOrder
            {
                get { return m_SortingOrder; }
                set { m_SortingOrder = value; }
            }

            public bool IsForced
            {
                get { return m_IsForced; }
                set { m_IsForced = value; }
            }

            public bool IsInWatchlist
            {
                get { return m_IsInWatchlist; }
                set { m_IsInWatchlist = value; }
            }
            #endregion Custom Variable Data

            //Alias
            public List<AliasVariable> AliasList
            {
                get { return m_Alias; }
                set { m_Alias = value; }
            }

            /// <summary>
            /// CustomName wins. Otherwise Path and Name are joined, using the placeholder text in
            /// place of the name when only Name is empty, and the result is an empty string when
            /// both are empty. For example, Path "Axis." with Name "Pos" gives "Axis.Pos".
            /// </summary>
            public string FullName
            {
                get
                {
                    if (!string.IsNullOrEmpty(CustomName))
                        return CustomName;
                    else if (string.IsNullOrEmpty(Path) && string.IsNullOrEmpty(Name))
                        return string.Empty;
                    else if (!string.IsNullOrEmpty(Name))
                        return Path + Name;
                    else
                        return Path + Localization.Messages.px();
                }
            }
            /// <summary>
            /// Null unless the parent is an EcSlaveCfgVariables.
            /// </summary>
            public EcSlave Slave
            {
                get
                {
                    EcSlaveCfgVariables var = Parent as EcSlaveCfgVariables;
                    if (var != null)
                        return var.Slave;
                    return null;
                }
            }

            /// <summary>
            /// A non-input variable belongs to an output PDO. The first PDO with matching index and
            /// direction is returned; the result is null when there is none or when there is no
            /// slave.
            /// </summary>
            public EcSlaveCfgPdo.Pdo Pdo
            {
                get
                {
                    EcSlave slave = Slave;
                    if (slave == null)
                        return null;

                    return slave.PdosData.Pdos.FirstOrDefault(pdo => (pdo.Index == PdoIndex) && (pdo.IsOutput == !IsInput));
                }
            }

            /// <summary>
            /// Matches entry index and subindex; an entry without a subindex matches only
            /// PdoEntrySubIndex 0. The first match is returned, or null when there is no PDO or no
            /// match.
            /// </summary>
            public EcSlaveCfgPdo.PdoEntry PdoEntry
            {
                get
                {
                    EcSlaveCfgPdo.Pdo pdo = Pdo;
                    if (pdo == null)
                        return null;

                    EcSlaveCfgPdo.PdoEntry res = null;
                    List<EcSlaveCfgPdo.PdoEntry> resEntries =
                        pdo.PdoEntries.Where(pdoEntry => (pdoEntry.Index == PdoEntryIndex) && ((!pdoEntry.Subindex.HasValue && (PdoEntrySubIndex == 0)) || (pdoEntry.Subindex.HasValue && pdoEntry.Subindex.Value == PdoEntrySubIndex))).ToList();

                    if (resEntries.Count >= 1)
                        res = resEntries[0];
                    // With several matches, the entry is fetched again from the PDO's list at the
                    // position IndexOf reports for the first match.
                    if (resEntries.Count > 1)
                    {
                        if (res != null)
                        {
                            int index = pdo.PdoEntries.IndexOf(res);
                            if (index != -1)
                            {
                                if (pdo.PdoEntries.Count > index)
                                {
                                    res = pdo.PdoEntries[index];
                                }
                            }
                        }
                    }
                    return res;
                }
            }

            /// <summary>
            /// AliasList starts empty so Read can add to it directly.
            /// </summary>
            public Variable(object parent)
            {
                Parent = parent;
                AliasList = new List<AliasVariable>();
            }
        }

        /// <summary>
        /// Converts slave-relative bit offsets into process-image offsets and caches the two base
        /// offsets for the last slave, direction and sync unit it saw. Reusing one instance over
        /// variables grouped by those three values computes each pair of base offsets once.
        /// </summary>
        public class OffsetCalculator
        {
            private EcSlave m_Slave;
            private uint m_Su;
            private bool m_IsInput;
            private uint m_SuOffset;
            private uint m_PiOffset;

            public uint CalcAbsoluteBitOffset(Variable variable)
            {
                if (EcResources.Logger.InternalError.AssertArgument(variable != null, Localization.Messages.aat()))
                    return 0;

                // A variable without a slave yields 0, as does a failed argument check.
                if (variable.Slave == null)
                    return 0;

                // No PDO, or a PDO without Su, means sync unit 0; the two static base-offset
                // helpers follow the same rule.
                uint currentSu = 0;
                if (variable.Pdo != null)
                {
                    if (variable.Pdo.Su.HasValue)
                        currentSu = variable.Pdo.Su.Value;
                }

                // The cache starts with no slave, so the first call with a resolved slave always
                // fills it.
                if ((m_Slave != variable.Slave) || (m_IsInput != variable.IsInput) || (m_Su != currentSu))
                {
                    m_Slave = variable.Slave;
                    m_IsInput = variable.IsInput;
                    m_Su = currentSu;
                    m_SuOffset = CalcAbsoluteBitOffsetOfSlaveSu(variable.Slave, variable.IsInput, currentSu);
                    m_PiOffset = CalcAbsoluteBitOffsetOfPiSlaveSu(variable.Slave, variable.IsInput, currentSu);
                }

                // Shifts the offset from the sync unit's start in the slave data to its start in
                // the process image. Example: a sync unit starting at bit 64 in the slave data and
                // at bit 1024 in the process image turns a variable at offset 80 into 1024 + 80 -
                // 64 = 1040.
                return m_PiOffset + variable.Offset - m_SuOffset;
            }
        }
        #endregion Help Classes
        #endregion Utilities
    }
}
