/*
 * Builds and edits the process-variable view of one slave. Read turns the slave context's layout
 * sections into Variable objects and its configuration headers into AliasVariable objects. The
 * Add, Delete, Move and Write methods edit EcEniSlavePdo entry lists and hand each whole list back
 * to Slave.PdosData.Write. AddVariable, DeleteVariable and MoveVariable work on copies of the
 * entry list: RemovePaddingEntries strips filler first, then the change is applied, then
 * AddAlignmentEntries puts byte alignment back before writing, so filler is regenerated rather
 * than kept. The edit methods do not rebuild Variables or AliasList, so both are only as current
 * as the last Read. The alias methods change the header list in place and call SetChanged unless
 * told to skip it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using App.Diagnostics;
using App.Engine;
using App.Engine.Codec;
using App.Outline;
using EcEniEngine;
using static EcEniEngine.EcListHelper;
using SeldaLor;

namespace EcEniEngine {
    /// <summary>
    /// Provides access to the ENI variables of a slave.
    /// </summary>
    public class EcEniSlaveVariables {
        /// <summary>
        /// Gets the ENI slave object.
        /// </summary>
        public EcEniSlave Slave { get; protected set; }

        /// <summary>
        /// Gets the list of variables.
        /// </summary>
        public List<Variable> Variables { get; protected set; }

        /// <summary>
        /// Gets the list of alias variables.
        /// </summary>
        public List<AliasVariable> AliasList { get; protected set; }

        public const string DefaultGroupInfo = "Id 0: Default 0";

        #region Public methods
        /// <summary>
        /// Creates a new variables object for the slave.
        /// </summary>
        /// <param name="slave">The slave object.</param>
        /// <returns>The new variables object.</returns>
        public static EcEniSlaveVariables Create(EcEniSlave slave) {
            // Builds an instance only for a non-null slave. When the argument check reports a
            // failure, the message is logged and Create returns null instead of throwing, so
            // callers must test the result.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null,
                "Failed to create slave variables from null slave.")) return null;
            return new EcEniSlaveVariables(slave);
        }

        /// <summary>
        /// Reads the slave variables from the ENI object.
        /// </summary>
        /// <returns><c>true</c> if the variables could be read; otherwise <c>false</c>.</returns>
        public bool Read() {
            // Variables is rebuilt from scratch on each call. If Sections is null the method
            // returns true right after this clear and before the alias rebuild, which leaves
            // Variables empty and AliasList with its earlier contents.
            Variables.Clear();
            List<App.Outline.Section> pdoList = Slave.GetSlaveContext().Device.Layout.Sections;
            if (pdoList == null)
                return true;
            // var is reset for each section, so a variable never spans two sections.
            foreach (App.Outline.Section pdo in pdoList) {
                if (pdo == null)
                    continue;
                // Sections whose source has no MinValue contribute no variables at all.
                if (pdo.Source.MinValue == null)
                    continue;
                Variable var = null;
                // Records are visited in ascending offset order. This puts the pieces of one split
                // entry next to each other, so they can be merged into the variable started by
                // their first piece.
                foreach (App.Outline.Record pdoEntry in pdo.Export.OrderBy(h => h.Offset).ToList()) {
                    if (pdoEntry == null)
                        continue;
                    // The first usable record of a section always opens a variable.
                    if (var == null) {
                        // Path is the config name, the source text and a trailing dot, or empty
                        // when the config has no name. IsAlignmentEntry marks records that have no
                        // data type, and a missing SubIndex is stored as 0.
                        var = new Variable(this) {
                            Path = string.IsNullOrEmpty(Slave.GetSlaveContext().Config.Name) ? "" : Slave.GetSlaveContext().Config.Name + "." + pdo.Source.Text + ".",
                            Name = pdoEntry.Item.Name,
                            CustomName = pdoEntry.Item.CustomProcessVariableName,
                            Comment = pdoEntry.Item.Comment,
                            Offset = pdoEntry.Offset,
                            Size = pdoEntry.Item.BitLength,
                            DataType = pdoEntry.Item.DataType,
                            IsInput = pdo.Source.Kind == Region.First,
                            IsAlignmentEntry = (pdoEntry.Item.DataType == null),
                            PdoIndex = pdo.Source.Sequence,
                            PdoEntryIndex = pdoEntry.Item.Index,
                            PdoEntrySubIndex = pdoEntry.Item.SubIndex ?? 0,
                            Pdo = Slave.PdosData.FindPdoByObject(pdo.Source, pdo.Source.Kind == Region.Second),
                            PdoEntry = Slave.PdosData.FindPdoEntryByObject(pdo.Source, pdoEntry.Item, pdo.Source.Kind == Region.Second),
                            SortingOrder = pdoEntry.Item.SortingOrder
                        };
                    }
                    else if (var.Name == null || string.IsNullOrEmpty(pdoEntry.Item.RootVarName) || var.Name != pdoEntry.Item.Name && var.Name != pdoEntry.Item.RootVarName) {
                        // A record starts a new variable unless it continues the current one,
                        // which needs a non-empty RootVarName and either that RootVarName or the
                        // record's Name equal to the current Name. The finished variable is stored
                        // first. Example: a 500-bit entry written by AddVariable as pieces of 240,
                        // 240 and 20 bits gives every piece a RootVarName equal to the first
                        // piece's Name, so the later pieces skip this branch.
                        Variables.Add(var);
                        var = new Variable(this) {
                            Path = string.IsNullOrEmpty(Slave.GetSlaveContext().Config.Name) ? "" : Slave.GetSlaveContext().Config.Name + "." + pdo.Source.Text + ".",
                            Name = pdoEntry.Item.Name,
                            CustomName = pdoEntry.Item.CustomProcessVariableName,
                            Comment = pdoEntry.Item.Comment,
                            Offset = pdoEntry.Offset,
                            Size = pdoEntry.Item.BitLength,
                            DataType = pdoEntry.Item.DataType,
                            IsInput = pdo.Source.Kind == Region.First,
                            IsAlignmentEntry = (pdoEntry.Item.DataType == null),
                            PdoIndex = pdo.Source.Sequence,
                            PdoEntryIndex = pdoEntry.Item.Index,
                            PdoEntrySubIndex = pdoEntry.Item.SubIndex ?? 0,
                            Pdo = Slave.PdosData.FindPdoByObject(pdo.Source, pdo.Source.Kind == Region.Second),
                            PdoEntry = Slave.PdosData.FindPdoEntryByObject(pdo.Source, pdoEntry.Item, pdo.Source.Kind == Region.Second),
                            SortingOrder = pdoEntry.Item.SortingOrder
                        };
                    }
                    else {
                        // A continuation piece only adds its bits when the stored PDO entry has
                        // the same RootVarName; in the 240/240/20 example Size grows to 240, 480
                        // and then 500. A record that reaches this branch but fails the test is
                        // dropped without opening a variable.
                        if (var.PdoEntry != null && pdoEntry.Item.RootVarName == var.PdoEntry.RootVarName) {
                            var.Size += pdoEntry.Item.BitLength;
                        }
                    }
                }
                // Closes the last open variable of the section. A section whose records were all
                // null leaves var null and adds nothing.
                if (var != null) {
                    Variables.Add(var);
                }
            }

            // The alias list is rebuilt after the variables, with one AliasVariable for every
            // configuration header.
            AliasList.Clear();
            // The aliases are stored as AddAlias writes them; an absolute alias holds its image offset
            // and a relative one its offset to the variable, and both are shown as stored.
            foreach (FileHeader item in Slave.GetSlaveContext().Configuration.Headers) {
                // Fields are read back in the mapping AddAlias and AddAlias2 use. Version, Flags
                // and Checksum hold the PDO, entry and subindex numbers, Size holds the offset and
                // Offset the bit length. IsCompressed is the output flag and IsEncrypted the
                // relative-offset flag. FullName gets the config name prefix only when one is set.
                AliasVariable alias = new AliasVariable() {
                    PdoIndex = item.Version,
                    PdoEntryIndex = item.Flags,
                    PdoEntrySubIndex = item.Checksum,
                    FullName = string.IsNullOrEmpty(Slave.GetSlaveContext().Config.Name) ? item.Comment : Slave.GetSlaveContext().Config.Name + "." + item.Comment,
                    Name = item.Comment,
                    AbsoluteOffset = item.Size,
                    Size = item.Offset,
                    IsOutput = item.IsCompressed,
                    IsRelativeOffset = item.IsEncrypted
                };
                AliasList.Add(alias);
            }

            // Read reports success on every path, including the early exit when there are no
            // sections.
            return true;
        }

        /// <summary>
        /// Gets the module slot information of the given variable.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>The slot information or <c>null</c> if the variable is invalid.</returns>
        public static string GetMsuInfo(Variable variable) {
            // Each guard returns null when its assertion reports a failure, so a null variable,
            // parent or slave yields null rather than an exception.
            if (EcResources.Logger.InternalError.Assert(variable != null, AppStrings.ResourceStrings.pU())) {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(variable.Parent != null, AppStrings.ResourceStrings.pu())) {
                return null;
            }
            if (EcResources.Logger.InternalError.Assert(variable.Parent.Slave != null, AppStrings.ResourceStrings.pV())) {
                return null;
            }
            EcEniSlave slave = variable.Parent.Slave;
            // info starts as a default text. It is compared against that same text later to tell
            // whether a matching mapping has been seen yet.
            string info = AppStrings.ResourceStrings.pv();
            // Entries and mappings both come from the document's sync data, fetched with false.
            // The entry list is fetched once and reused for every mapping.
            List<SlaveConfigSync.SlaveEntry> entries = slave.GetEniDocument().GetSlaveConfigSync().GetEntries(false);
            foreach (SlaveConfigSync.SlaveMapping mapping in slave.GetEniDocument().GetSlaveConfigSync().GetMappings(false)) {
                // Only mappings at this slave's address count. When the PDO has an Su value, only
                // the mapping at that Position counts; without one, every mapping of the slave is
                // a candidate.
                if (slave.Address != mapping.SlaveAddress) {
                    continue;
                }
                if (variable.Pdo.Su.HasValue && variable.Pdo.Su.Value != mapping.Position) {
                    continue;
                }
                // The first matching mapping fixes the fallback text, built from its BitOffset,
                // and later mappings do not overwrite it.
                if (info.Equals(AppStrings.ResourceStrings.pv())) {
                    info = AppStrings.ResourceStrings.pW() + mapping.BitOffset + AppStrings.ResourceStrings.pw() + mapping.BitOffset;
                }
                // An entry whose Index equals the mapping's BitOffset ends the search at once, so
                // the first mapping with such an entry wins over any fallback.
                foreach (SlaveConfigSync.SlaveEntry entry in entries) {
                    if (entry.Index == mapping.BitOffset) {
                        return AppStrings.ResourceStrings.pW() + entry.Index + AppStrings.ResourceStrings.Ir() + entry.Comment;
                    }
                }
            }
            // Reached when no entry matched. The result is the fallback of the first matching
            // mapping, or the default text when no mapping matched.
            return info;
        }

        /// <summary>
        /// Writes a new name of the given variable.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="variableName">The new name.</param>
        /// <param name="changeCompleteVariableName"><c>true</c> to change the complete variable name; <c>false</c> to change the PDO entry name.</param>
        /// <param name="skipUpdateDependencies"><c>true</c> to skip updating the dependencies.</param>
        public void WriteName(Variable variable, string variableName, bool changeCompleteVariableName, bool skipUpdateDependencies = false) {
            // A variable without a PDO entry is left alone and nothing is written.
            if (variable.PdoEntry == null) {
                return;
            }
            // The flag picks which field changes. The custom process variable name is returned as
            // is by Variable.FullName after the next Read; the entry's own Name is appended to
            // Path instead.
            if (changeCompleteVariableName) {
                variable.PdoEntry.CustomProcessVariableName = variableName;
            }
            else {
                variable.PdoEntry.Name = variableName;
            }
            // The whole PDO is written back with a copy of its current entries, unchanged in order
            // and padding. skipUpdateDependencies is passed straight on to Write.
            Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), skipUpdateDependencies);
        }

        /// <summary>
        /// Writes whether the given variable is exported.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="enabledForExport">The new export flag.</param>
        public void WriteEnabled(Variable variable, bool? enabledForExport) {
            // Variables without a PDO entry keep their export flag.
            if (variable.PdoEntry == null) {
                return;
            }
            // Like WriteName, the change is made on the entry object and persisted by rewriting
            // the PDO's full entry list, here with false as the last argument.
            variable.PdoEntry.EnabledForExport = enabledForExport;
            Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), false);
        }

        /// <summary>
        /// Writes a new comment of the given variable.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="comment">The new comment.</param>
        public void WriteComment(Variable variable, string comment) {
            if (variable.PdoEntry == null) {
                return;
            }
            // Same pattern as WriteEnabled: modify the entry object, then rewrite the PDO's
            // complete entry list.
            variable.PdoEntry.Comment = comment;
            Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), false);
        }

        /// <summary>
        /// Strips filler in place: entries with no data type, index 0 and no RootVarName, which
        /// covers what AddAlignmentEntries and the 16-bit length step create. Split pieces from
        /// AddVariable keep their index and RootVarName and survive. i only advances when nothing
        /// is removed, because RemoveAt shifts the next entry into slot i.
        /// </summary>
        private void RemovePaddingEntries(List<EcEniSlavePdo.PdoEntry> pdoEntries) {
            if (pdoEntries == null) {
                return;
            }
            for (int i = 0; i < pdoEntries.Count;) {
                if (pdoEntries[i].Datatype == null && pdoEntries[i].Index == 0 && string.IsNullOrEmpty(pdoEntries[i].RootVarName)) {
                    pdoEntries.RemoveAt(i);
                }
                else {
                    i++;
                }
            }
        }

        /// <summary>
        /// Restores byte alignment. The bit lengths of consecutive entries shorter than 8 bits are
        /// summed, and before the next entry of 8 bits or more a filler of 8 minus the remainder is
        /// inserted. Example: 1, 1 and 1 bits followed by a 16-bit entry give a count of 3, so a
        /// 5-bit filler goes in before the 16-bit entry. A run that fills whole bytes, such as 4
        /// and 4, gets none.
        /// </summary>
        private void AddAlignmentEntries(List<EcEniSlavePdo.PdoEntry> pdoEntries) {
            if (pdoEntries == null) {
                return;
            }
            uint bitCount = 0;

            for (int i = 0; i < pdoEntries.Count; i++) {
                if (pdoEntries[i].BitLen < 8) {
                    bitCount += pdoEntries[i].BitLen;
                }
                else if (bitCount != 0) {
                    uint modulo = bitCount % 8;
                    if (modulo != 0) {
                        EcEniSlavePdo.PdoEntry alignEntry = new EcEniSlavePdo.PdoEntry() {
                            Index = 0,
                            Subindex = 0,
                            BitLen = 8 - modulo,
                            Name = null,
                            Datatype = null
                        };
                        pdoEntries.Insert(i, alignEntry);
                        // The insert pushed the long entry to i+1. Moving i onto it lets the loop
                        // increment step past it, so it is not visited again.
                        i++;
                    }
                    // The count resets at every entry of 8 bits or more, whether or not a filler
                    // was needed.
                    bitCount = 0;
                }
            }
            // A run of short entries at the end of the list is padded the same way, with the
            // filler appended.
            if (bitCount != 0) {
                uint modulo = bitCount % 8;
                if (modulo != 0) {
                    EcEniSlavePdo.PdoEntry alignEntry = new EcEniSlavePdo.PdoEntry() {
                        Index = 0,
                        Subindex = 0,
                        BitLen = 8 - modulo,
                        Name = null,
                        Datatype = null
                    };
                    pdoEntries.Add(alignEntry);
                }
            }
        }

        /// <summary>
        /// Looks at every entry of every given PDO; only Index is compared and the subindex is
        /// ignored.
        /// </summary>
        private static bool IsIndexUsed(IEnumerable<EcEniSlavePdo.Pdo> pdos, uint index) {
            return pdos.SelectMany(pdo => pdo.PdoEntries).Any(pdoEntr => pdoEntr.Index == index);
        }

        /// <summary>
        /// Returns the lowest index from origIndex up to origIndex plus 4094 that no entry of the
        /// given PDOs uses, or null when all 4095 are taken. Example: with 0x6000 and 0x6001 in
        /// use, a search from 0x6000 returns 0x6002.
        /// </summary>
        private static uint? FindFreeIndex(ReadOnlyCollection<EcEniSlavePdo.Pdo> pdos, uint origIndex) {
            for (uint index = origIndex; index < origIndex + 4095; index++) {
                if (!IsIndexUsed(pdos, index)) {
                    return index;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a new variable to RxPDO/TxPDO.
        /// </summary>
        /// <param name="pdo">PDO variable should be added to.</param>
        /// <param name="pdoEntryName">Name of the new PDO entry.</param>
        /// <param name="dataTypeName">Data type name of the new PDO entry.</param>
        /// <param name="dataTypeBitLen">Data type bit length (self.ECM_DATA_TYPE_BIT_LENGTH).</param>
        /// <param name="arrayCount">Array count of the data type.</param>
        /// <param name="changeCompleteVariableName"><c>true</c> to change the complete variable name; <c>false</c> to change the PDO entry name.</param>
        public bool AddVariable(EcEniSlavePdo.Pdo pdo, string pdoEntryName, string dataTypeName, uint dataTypeBitLen, uint arrayCount, bool changeCompleteVariableName = false) {uint sortingOrder = 0;if (EcEniEngineDefaults.EnableXmlSlaveSupport && Slave.GetXmlSlaveSource().IsConfigured && Slave.GetXmlSlaveSource().HasFlag(SlaveConfiguration2.ConfigFlag.Checked)) {
                foreach (Variable var in Slave.VariablesData.Variables.Where(p => sortingOrder < p.SortingOrder)) {
                    sortingOrder = var.SortingOrder;
                }
                sortingOrder++;
            } return AddVariable(pdo, pdoEntryName, dataTypeName, dataTypeBitLen, arrayCount, sortingOrder, changeCompleteVariableName);}

        /// <summary>
        /// Appends a header holding the alias in the field mapping Read decodes, with the offset in
        /// Size and the bit length in Offset. Unlike AddAlias2 it does not set IsEncrypted. Nothing
        /// checks for an existing alias with the same data, and the result is always true.
        /// </summary>
        public bool AddAlias(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, string name, string dataTypeName, uint dataTypeBitLen, uint offset, bool isOutput, bool skipUpdateDependencies = false)
        {
            // Create new Alias
            var newAlias = new FileHeader();
            newAlias.Version = pdoIndex;
            newAlias.Flags = pdoEntryIndex;
            newAlias.Checksum = pdoEntrySubIndex;
            newAlias.Comment = name;
            newAlias.Size = offset;
            newAlias.Offset = dataTypeBitLen;
            newAlias.IsCompressed = isOutput;

            // Add it to list in ENI

            Slave.GetSlaveContext().Configuration.Headers.Add(newAlias);

            // Update dependencies and delete dependencies to variable

            if (!skipUpdateDependencies)
            {
                // Passing true leaves the document unmarked; the header is added either way.
                Slave.GetEniDocument().SetChanged();
            }

            return true;
        }

        /// <summary>
        /// Same as AddAlias with a different parameter order, except that IsEncrypted is set, which
        /// Read reports as IsRelativeOffset.
        /// </summary>
        public bool AddAlias2(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, bool isOutput, uint offset, string name, string dataTypeName, uint dataTypeBitLen, bool skipUpdateDependencies = false)
        {
            // Create new Alias
            var newAlias = new FileHeader();
            newAlias.Version = pdoIndex;
            newAlias.Flags = pdoEntryIndex;
            newAlias.Checksum = pdoEntrySubIndex;
            newAlias.Comment = name;
            newAlias.Size = offset;
            newAlias.Offset = dataTypeBitLen;
            newAlias.IsCompressed = isOutput;
            newAlias.IsEncrypted = true; // relative offset: offset of corresponding variable

            // Add it to list in ENI

            Slave.GetSlaveContext().Configuration.Headers.Add(newAlias);

            // Update dependencies and delete dependencies to variable

            if (!skipUpdateDependencies)
            {
                Slave.GetEniDocument().SetChanged();
            }

            return true;
        }

        /// <summary>
        /// Renames only the first header whose Comment and Size match, and the loop stops after it.
        /// Unlike EditAlias2, it returns true and marks the document changed even when no header
        /// matched.
        /// </summary>
        public bool EditAlias(string oldname, uint offset, string newname, bool skipUpdateDependencies = false)
        {
            // Find the alias with the given name and offset

            foreach (FileHeader alias in Slave.GetSlaveContext().Configuration.Headers)
            {
                if (alias.Comment == oldname && alias.Size == offset)
                {
                    alias.Comment = newname; // replace old name with new one
                    break;
                }
            }

            // Update dependencies and delete dependencies 

            if (!skipUpdateDependencies)
            {
                Slave.GetEniDocument().SetChanged();
            }

            return true;
        }

        /// <summary>
        /// Looks the alias up by all five stored keys, so the old name is not needed, and renames
        /// the first match. When nothing matches it returns false without marking the document.
        /// </summary>
        public bool EditAlias2(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, bool isOutput, uint offset, string newname, bool skipUpdateDependencies = false)
        {
            // Get the given alias

            FileHeader existingAlias = Slave.GetSlaveContext().Configuration.Headers.FirstOrDefault(h => h.Version == pdoIndex && 
                h.Flags == pdoEntryIndex && 
                h.Checksum == pdoEntrySubIndex && 
                h.IsCompressed == isOutput && 
                h.Size == offset);

            if (existingAlias == null)
            {
                return false; // alias does not exist
            }

            existingAlias.Comment = newname; // replace old name with new one
            
            // Update dependencies and delete dependencies 

            if (!skipUpdateDependencies)
            {
                Slave.GetEniDocument().SetChanged();
            }

            return true;
        }

        /// <summary>
        /// Removes the first header with a matching name and offset. The loop stops right after
        /// Remove, so the header list is not enumerated further once it has changed. Returns true
        /// even when nothing was removed.
        /// </summary>
        public bool DeleteAlias(string name, uint offset, bool skipUpdateDependencies = false)
        {
            // Find the alias with the given name and offset

            foreach (FileHeader alias in Slave.GetSlaveContext().Configuration.Headers)
            {
                if (alias.Comment == name && alias.Size == offset)
                {
                    Slave.GetSlaveContext().Configuration.Headers.Remove(alias);
                    break;
                }
            }

            // Update dependencies and delete dependencies

            if (!skipUpdateDependencies)
            {
                Slave.GetEniDocument().SetChanged();
            }

            return true;
        }

        /// <summary>
        /// Deletes by the same five-key match as EditAlias2. When no header matches it returns
        /// false and leaves the document unmarked.
        /// </summary>
        public bool DeleteAlias2(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, bool isOutput, uint offset, bool skipUpdateDependencies = false)
        {
            // Get the given alias

            FileHeader existingAlias = Slave.GetSlaveContext().Configuration.Headers.FirstOrDefault(h => h.Version == pdoIndex &&
                h.Flags == pdoEntryIndex &&
                h.Checksum == pdoEntrySubIndex &&
                h.IsCompressed == isOutput &&
                h.Size == offset);

            if (existingAlias == null)
            {
                return false; // alias does not exist
            }

            // Delete alias

            Slave.GetSlaveContext().Configuration.Headers.Remove(existingAlias);

            // Update dependencies and delete dependencies

            if (!skipUpdateDependencies)
            {
                Slave.GetEniDocument().SetChanged();
            }

            return true;
        }

        /// <summary>
        /// Adds a new variable to RxPDO/TxPDO.
        /// </summary>
        /// <param name="pdo">PDO variable should be added to.</param>
        /// <param name="pdoEntryName">Name of the new PDO entry.</param>
        /// <param name="dataTypeName">Data type name of the new PDO entry.</param>
        /// <param name="dataTypeBitLen">Data type bit length (self.ECM_DATA_TYPE_BIT_LENGTH).</param>
        /// <param name="arrayCount">Array count of the data type.</param>
        /// <param name="sortingOrder">Sorting order / process variable order.</param>
        /// <param name="changeCompleteVariableName"><c>true</c> to change the complete variable name; <c>false</c> to change the PDO entry name.</param>
        public bool AddVariable(EcEniSlavePdo.Pdo pdo, string pdoEntryName, string dataTypeName, uint dataTypeBitLen, uint arrayCount, uint sortingOrder, bool changeCompleteVariableName = false) {
            // Index allocation comes first. Input PDOs search from 0x6000 and output PDOs from
            // 0x7000, each over the slave's PDOs of that direction, and the method returns false
            // before any change when no index is free.
            EcEniSlave slave = Slave;
            string dataType = dataTypeName;
            uint bitLen = dataTypeBitLen;
            uint? index = !pdo.IsOutput ? FindFreeIndex(slave.PdosData.InputPdos, 0x6000) : FindFreeIndex(slave.PdosData.OutputPdos, 0x7000);
            if (index == null) {
                return false;
            }
            // For arrays of 8, 16 or 32-bit elements the type becomes ARRAY text. The unsigned
            // name is kept only when it was given; any other name maps to the signed type of that
            // width. Example: 4 elements of the 16-bit unsigned type give ARRAY [0..3] OF that
            // type and 64 bits. Other widths keep dataTypeName, but bitLen is still multiplied.
            if (arrayCount > 0) {
                switch (dataTypeBitLen) {
                    case 8: dataType = "ARRAY [0.." + (arrayCount - 1) + "] OF " + ((dataTypeName.Equals(EcListHelper.Config.DataTypeName.DtUsInt8)) ? EcListHelper.Config.DataTypeName.DtUsInt8 : EcListHelper.Config.DataTypeName.DtSInt8); break;
                    case 16: dataType = "ARRAY [0.." + (arrayCount - 1) + "] OF " + ((dataTypeName.Equals(EcListHelper.Config.DataTypeName.DtUsInt16)) ? EcListHelper.Config.DataTypeName.DtUsInt16 : EcListHelper.Config.DataTypeName.DtSInt16); break;
                    case 32: dataType = "ARRAY [0.." + (arrayCount - 1) + "] OF " + ((dataTypeName.Equals(EcListHelper.Config.DataTypeName.DtUsInt32)) ? EcListHelper.Config.DataTypeName.DtUsInt32 : EcListHelper.Config.DataTypeName.DtSInt32); break;
                }
                bitLen = bitLen * arrayCount;
            }
            // Edits happen on a copy of the entry list, which Write receives at the end. Old
            // filler is stripped so that alignment can be worked out again with the new entry
            // included.
            List<EcEniSlavePdo.PdoEntry> pdoEntries = pdo.PdoEntries.ToList();
            
            RemovePaddingEntries(pdoEntries);

            List<EcEniSlavePdo.PdoEntry> newPdoEntries = new List<EcEniSlavePdo.PdoEntry>();
            List<EcEniSlavePdo.PdoEntry> list;

            // The first piece carries the name, the type and at most 240 bits. RootVarName ties
            // later pieces to it for Read, DeleteVariable and MoveVariable. With
            // changeCompleteVariableName set, the custom name is the slave, PDO and entry names
            // joined by dots.
            newPdoEntries.Add(new EcEniSlavePdo.PdoEntry() {
                Index = (uint)index,
                Subindex = 1,
                BitLen = (bitLen > 240) ? (uint)240 : bitLen,
                Name = pdoEntryName,
                Datatype = dataType,
                SortingOrder = sortingOrder,
                RootVarName = pdoEntryName,
                CustomProcessVariableName = (changeCompleteVariableName) ? slave.Name + "." + pdo.Name + "." + pdoEntryName : null
            });
            list = newPdoEntries;
            // Longer values are split into 240-bit pieces that share the index and subindex 1.
            // Example: 500 bits give the first piece of 240, one more 240 here (500 / 240 is 2)
            // and a 20-bit remainder below. Exactly 480 bits give two pieces and no remainder.
            for (uint i = 1; i < (bitLen / 240); i++) {
                list.Add(new EcEniSlavePdo.PdoEntry() {
                    Index = (uint)index,
                    Subindex = 1,
                    BitLen = 240,
                    Name = EcEniEngineDefaults.DefaultNameForPadding,
                    SortingOrder = sortingOrder,
                    RootVarName = pdoEntryName
                });
            }
            if ((bitLen > 240) && ((bitLen % 240) != 0))
            {
                list.Add(new EcEniSlavePdo.PdoEntry()
                {
                    Index = (uint)index,
                    Subindex = 1,
                    BitLen = bitLen % 240,
                    Name = EcEniEngineDefaults.DefaultNameForPadding,
                    SortingOrder = sortingOrder,
                    RootVarName = pdoEntryName
                });
            }

            // New pieces go after the existing entries, and the PDO loses its Fixed and Virtual
            // marks before it is written.
            pdoEntries.AddRange(list);
            pdo.Fixed = false;
            pdo.Virtual = false;
            
            // Alignment is worked out over the whole list, so a filler can land just before the
            // new entry when sub-byte entries come before it.
            AddAlignmentEntries(pdoEntries);

            //When padding is disabled, go on and take care of PDO length (divisible by 16)
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && slave.GetXmlSlaveSource().IsConfigured && slave.GetXmlSlaveSource().HasFlag(SlaveConfiguration2.ConfigFlag.Padding))
            {
                if (pdoEntries.Aggregate(0u, (cur, pdoEntry) => cur + pdoEntry.BitLen) % 16 > 0)
                {
                    EcEniSlavePdo.PdoEntry lenCorrection = new EcEniSlavePdo.PdoEntry() //new padding variable with diff remaining to reach the 16bit multiple
                    {
                        Index = 0,
                        Subindex = 0,
                        BitLen = pdoEntries.Aggregate(0u, (cur, pdoEntry) => cur + pdoEntry.BitLen) % 16,
                        Name = null,
                        Datatype = null,
                        SortingOrder = 0
                    };
                    pdoEntries.Add(lenCorrection);
                }
            }

            // The result is whatever Write returns; this object's Variables list is not rebuilt
            // here.
            return slave.PdosData.Write(pdo, null, pdoEntries);
        }

        /// <summary>
        /// Removes process variable from RxPDO/TxPDO.
        /// </summary>
        /// <param name="pdo">PDO variable should be removed from.</param>
        /// <param name="pdoEntry">PDO entry that should be removed</param>
        public void DeleteVariable(EcEniSlavePdo.Pdo pdo, EcEniSlavePdo.PdoEntry pdoEntry) {
            // Removes the chosen entry from a copy, then every entry sharing its non-null
            // RootVarName, which takes out all the 240-bit pieces of a split value. Entries with a
            // null RootVarName are never matched by the loop.
            List<EcEniSlavePdo.PdoEntry> pdoEntries = pdo.PdoEntries.ToList();
            pdoEntries.Remove(pdoEntry);
            foreach (EcEniSlavePdo.PdoEntry entry in pdo.PdoEntries.ToList()) {
                if ((entry.RootVarName != null) && (entry.RootVarName == pdoEntry.RootVarName)) {
                    pdoEntries.Remove(entry);
                }
            }
            // Filler is stripped and regenerated below. A PDO left with no entries is marked
            // Virtual, and Mandatory is cleared in every case.
            RemovePaddingEntries(pdoEntries);
            if (pdoEntries.Count == 0) {
                pdo.Virtual = true;
            }
            pdo.Mandatory = false;
            AddAlignmentEntries(pdoEntries);
            Slave.PdosData.Write(pdo, null, pdoEntries);
        }

        /// <summary>
        /// Checks if it is possible to move the selected process variable to another position (up or down).
        /// </summary>
        /// <param name="pdo">PDO variable should be checked for.</param>
        /// <param name="pdoEntry">PDO entry that should be checked.</param>
        /// <param name="step">Step (up or down).</param>
        /// <returns>Return <c>true</c> if it is possible to move the variable.</returns>
        public bool CanMoveVariable(EcEniSlavePdo.Pdo pdo, EcEniSlavePdo.PdoEntry pdoEntry, int step) {
            // Only variables of the same PDO take part. The result is false when the PDO has none
            // or the entry is not among them; otherwise it comes from MoveItem with true, the same
            // call MoveVariable makes before it moves anything.
            List<Variable> vars = Variables.Where(v => v.Pdo == pdo).ToList();
            if (vars.Count == 0) {
                return false;
            }
            Variable selected = Variables.FirstOrDefault(v => (v.Pdo == pdo) && (v.PdoEntry == pdoEntry));
            if (selected == null) {
                return false;
            }
            return EcEniSlavePdo.MoveItem(vars, selected, step, true);
        }

        /// <summary>
        /// Moves a process variable in the specified direction.
        /// </summary>
        /// <param name="pdo">PDO variable should be moved on.</param>
        /// <param name="pdoEntry">PDO entry that should be moved.</param>
        /// <param name="step">Step (up or down).</param>
        public void MoveVariable(EcEniSlavePdo.Pdo pdo, EcEniSlavePdo.PdoEntry pdoEntry, int step) {
            // With XML slave support configured and checked, a move swaps SortingOrder values
            // between two variables. Otherwise the entries are reordered inside the one PDO.
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && Slave.GetXmlSlaveSource().IsConfigured && Slave.GetXmlSlaveSource().HasFlag(SlaveConfiguration2.ConfigFlag.Checked))
            {
                uint maxSortingOrder = 0;
                foreach (Variable targetVariable in Slave.VariablesData.Variables)
                {
                    if (targetVariable.SortingOrder > maxSortingOrder)
                    {
                        maxSortingOrder = targetVariable.SortingOrder;
                    }
                }
                // uint plus int is evaluated as long, so a negative step cannot wrap, and the
                // target must lie between 1 and the highest order. Example: order 3 with step -1
                // targets 2, while order 1 with step -1 gives 0 and nothing moves.
                if ((pdoEntry.SortingOrder + step > 0) && ((pdoEntry.SortingOrder + step) <= maxSortingOrder))
                {
                    Variable selectedVariable = null;
                    Variable changedVariable = null;
                    uint selectedOrder = pdoEntry.SortingOrder;
                    uint targetOrder = (uint)(pdoEntry.SortingOrder + step);

                    // Finds the variables holding the current order and the target order; if
                    // several share one, the last in the list is used. If either one is missing,
                    // nothing changes.
                    foreach (Variable targetVariable in Slave.VariablesData.Variables)
                    {
                        if (targetVariable.SortingOrder == selectedOrder)
                        {
                            selectedVariable = targetVariable;
                        }
                        if (targetVariable.SortingOrder == targetOrder)
                        {
                            changedVariable = targetVariable;
                        }
                    }

                    if (selectedVariable != null && changedVariable != null)
                    {

                        // The swap changes the in-memory Variable objects as well as the entries
                        // of both PDOs, which may be two different PDOs.
                        changedVariable.SortingOrder = selectedOrder;
                        selectedVariable.SortingOrder = targetOrder;

                        List<EcEniSlavePdo.PdoEntry> pdoEntries = selectedVariable.Pdo.PdoEntries.ToList();
                        RemovePaddingEntries(pdoEntries);
                        // Every piece sharing the variable's RootVarName takes the new order, so a
                        // split value moves as one.
                        foreach (EcEniSlavePdo.PdoEntry pEntry in pdoEntries.Where(p => p.RootVarName == selectedVariable.PdoEntry.RootVarName))
                        {
                            pEntry.SortingOrder = targetOrder;
                        }
                        AddAlignmentEntries(pdoEntries);
                        //When padding is disabled, go on and take care of PDO length (divisible by 16)
                        if (EcEniEngineDefaults.EnableXmlSlaveSupport && Slave.GetXmlSlaveSource().IsConfigured && Slave.GetXmlSlaveSource().HasFlag(SlaveConfiguration2.ConfigFlag.Padding))
                        {
                            if (pdoEntries.Aggregate(0u, (cur, pdoEntry2) => cur + pdoEntry2.BitLen) % 16 > 0)
                            {
                                EcEniSlavePdo.PdoEntry lenCorrection = new EcEniSlavePdo.PdoEntry() //new padding variable with diff remaining to reach the 16bit multiple
                                {
                                    Index = 0,
                                    Subindex = 0,
                                    BitLen = pdoEntries.Aggregate(0u, (cur, pdoEntry2) => cur + pdoEntry2.BitLen) % 16,
                                    Name = null,
                                    Datatype = null,
                                    SortingOrder = 0
                                };
                                pdoEntries.Add(lenCorrection);
                            }
                        }

                        // Each side is written separately: first the selected variable's PDO, then
                        // the changed variable's PDO with its entries read afresh.
                        Slave.PdosData.Write(selectedVariable.Pdo, null, pdoEntries);

                        pdoEntries = changedVariable.Pdo.PdoEntries.ToList();
                        RemovePaddingEntries(pdoEntries);
                        foreach (EcEniSlavePdo.PdoEntry pEntry in pdoEntries.Where(p => p.RootVarName == changedVariable.PdoEntry.RootVarName)) // child to update order
                        {
                            pEntry.SortingOrder = selectedOrder;
                        }
                        AddAlignmentEntries(pdoEntries);
                        //When padding is disabled, go on and take care of PDO length (divisible by 16)
                        if (EcEniEngineDefaults.EnableXmlSlaveSupport && Slave.GetXmlSlaveSource().IsConfigured && Slave.GetXmlSlaveSource().HasFlag(SlaveConfiguration2.ConfigFlag.Padding))
                        {
                            if (pdoEntries.Aggregate(0u, (cur, pdoEntry2) => cur + pdoEntry2.BitLen) % 16 > 0)
                            {
                                EcEniSlavePdo.PdoEntry lenCorrection = new EcEniSlavePdo.PdoEntry() //new padding variable with diff remaining to reach the 16bit multiple
                                {
                                    Index = 0,
                                    Subindex = 0,
                                    BitLen = pdoEntries.Aggregate(0u, (cur, pdoEntry2) => cur + pdoEntry2.BitLen) % 16,
                                    Name = null,
                                    Datatype = null,
                                    SortingOrder = 0
                                };
                                pdoEntries.Add(lenCorrection);
                            }
                        }
                        Slave.PdosData.Write(changedVariable.Pdo, null, pdoEntries);
                        return;
                    }
                }
            }
            else
            {
                // Positional mode works on this PDO's variables without alignment filler. MoveItem
                // is called with true as a check and then with false, and the method returns
                // without writing if either call fails.
                Variable[] vars = Variables.Where(v => v.Pdo == pdo && !v.IsAlignmentEntry).ToArray();
                Variable selected = vars.FirstOrDefault(v => (v.Pdo == pdo) && (v.PdoEntry == pdoEntry));
                if (selected == null) return;
                if (!EcEniSlavePdo.MoveItem(vars, selected, step, true)) return;
                if (!EcEniSlavePdo.MoveItem(vars, selected, step, false)) return;
                // The new entry list follows the order of vars. A variable with no RootVarName
                // contributes its own entry; one with a RootVarName contributes every entry of the
                // stripped list with that name, which keeps split pieces together in their
                // existing order.
                List<EcEniSlavePdo.PdoEntry> pdoEntries0 = pdo.PdoEntries.ToList();
                RemovePaddingEntries(pdoEntries0);
                List<EcEniSlavePdo.PdoEntry> newPdoEntries = new List<EcEniSlavePdo.PdoEntry>();
                foreach (Variable v in vars) {
                    if (v.PdoEntry.RootVarName == null) {
                        newPdoEntries.Add(v.PdoEntry);
                    }
                    else {
                        List<EcEniSlavePdo.PdoEntry> entries = pdoEntries0.Where(pe => pe.RootVarName == v.PdoEntry.RootVarName).ToList();
                        newPdoEntries.AddRange(entries);
                    }
                }
                // Filler is not carried over from vars, so alignment is rebuilt for the new order
                // before writing.
                AddAlignmentEntries(newPdoEntries);
                Slave.PdosData.Write(pdo, null, newPdoEntries);
            }
        }

        /// <summary>
        /// Calculates the PDO offset of the given PDO EtherCAT index.
        /// </summary>
        /// <param name="pdoIndex">Index of the PDO.</param>
        /// <param name="isOutput">Input / output.</param>
        /// <returns>Start offset of the PDO.</returns>
        public uint CalculatePdoOffset(uint pdoIndex, bool isOutput) {
            // Returns the smallest Offset among variables whose PDO has this index and direction,
            // as of the last Read. Example: variables at 96 and 64 give 64. No match gives 0, the
            // same value as a PDO that starts at offset 0.
            uint? offset = null;
            foreach (Variable var in Variables) {
                if (var.Pdo.Index == pdoIndex && var.Pdo.IsOutput == isOutput) {
                    if (offset == null || var.Offset <= offset)
                        offset = var.Offset;
                }
            }
            return (offset != null) ? (uint)offset : 0;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Only Create calls this constructor, after it has rejected a null slave. Both lists start
        /// empty until Read fills them.
        /// </summary>
        private EcEniSlaveVariables(EcEniSlave slave) {
            Slave = slave;
            Variables = new List<Variable>();
            AliasList = new List<AliasVariable>();
        }
        #endregion

        #region Item list alias variable class
        /// <summary>
        /// Exposes an alias list by position through IItemList. It keeps the list reference, so
        /// later changes to the list show through Get and Size. A null list is logged and raises
        /// ArgumentNullException.
        /// </summary>
        public class ItemListAliasVariable : IItemList {
            private readonly List<AliasVariable> list;
            public ItemListAliasVariable(List<AliasVariable> list) {
                if (EcResources.Logger.InternalError.AssertListArgument(list,
                    "Failed to create alias variable list. Parameter list is null.")) {
                    throw new ArgumentNullException("list");
                }
                this.list = list;
            }
            /// <summary>
            /// Uses the list indexer directly, so an index outside 0 to Size minus 1 throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public IItem Get(int idx) {
                return list[idx];
            }
            public int Size() {
                return list.Count;
            }
        }
        #endregion
        #region Alias variable class
        /// <summary>
        /// One alias as Read decodes it: AbsoluteOffset comes from the header's Size field and Size
        /// from its Offset field.
        /// </summary>
        public class AliasVariable : IItem  {
            public uint PdoIndex { get; set; }
            public uint PdoEntryIndex { get; set; }
            public uint PdoEntrySubIndex { get; set; }
            public string Name { get; set; }
            public string FullName { get; set; }
            public uint AbsoluteOffset { get; set; }
            public uint Size { get; set; }
            public string DataTypeName { get; set; }
            public bool IsOutput { get; set; }
            public bool IsRelativeOffset { get; set; }
            /// <summary>
            /// Formats the PDO and entry numbers in hex, four digits for the indexes and two for
            /// the subindex, followed by the output flag and the offset. Example: 0x1A00, 0x6000,
            /// 1, false and 16 give PDO 0x1A00.0x6000.0x01 False 16.
            /// </summary>
            public string ToListItem() {
                return string.Format("PDO 0x{0:X4}.0x{1:X4}.0x{2:X2} {3} {4}", PdoIndex, PdoEntryIndex, PdoEntrySubIndex, IsOutput, AbsoluteOffset);
            }
            /// <summary>
            /// Hashes one string made of all the fields in sequence, with a null or empty name or
            /// type taken as empty.
            /// </summary>
            public int ToHashItem() {
                return ("" + PdoIndex + PdoEntryIndex + PdoEntrySubIndex +
                    ((string.IsNullOrEmpty(Name)) ? "" : Name) +
                    ((string.IsNullOrEmpty(DataTypeName)) ? "" : DataTypeName) + Size + AbsoluteOffset + IsOutput + IsRelativeOffset).GetHashCode();
            }
            /// <summary>
            /// An unnamed alias shows the padding default name.
            /// </summary>
            public override string ToString() {
                if (!string.IsNullOrEmpty(Name)) {
                    return Name;
                }
                return EcEniEngineDefaults.DefaultNameForPadding;
            }
        }
        #endregion

        #region Item list variable class
        /// <summary>
        /// Same wrapper as ItemListAliasVariable, for lists of variables.
        /// </summary>
        public class ItemListVariable : IItemList {
            private readonly List<Variable> list;
            public ItemListVariable(List<Variable> list) {
                if (EcResources.Logger.InternalError.AssertListArgument(list,
                    "Failed to create variable list. Parameter list is null.")) {
                    throw new ArgumentNullException("list");
                }
                this.list = list;
            }
            public IItem Get(int idx) {
                return list[idx];
            }
            public int Size() {
                return list.Count;
            }
        }
        #endregion
        #region Variable class
        /// <summary>
        /// One process variable as Read builds it: a single PDO entry, or a run of split pieces
        /// whose Size is their sum and whose Offset comes from the first piece. Parent links back
        /// to the owning object for GetMsuInfo.
        /// </summary>
        public class Variable : IItem  {
            public EcEniSlaveVariables Parent { get; set; }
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
            public EcEniSlavePdo.Pdo Pdo { get; set; }
            public EcEniSlavePdo.PdoEntry PdoEntry { get; set; }
            public uint SortingOrder { get; set; }
            /// <summary>Export flag of the variable's PDO entry; null without entry or when never set.</summary>
            public bool? EnabledForExport {
                get { return PdoEntry != null ? PdoEntry.EnabledForExport : null; }
            }
            /// <summary>Whether the variable's PDO entry is in the watch list.</summary>
            public bool IsInWatchlist {
                get { return PdoEntry != null && PdoEntry.IsInWatchlist; }
            }
            public string FullName {
                get {                    
                    // CustomName wins outright. Otherwise Path and Name are joined, an unnamed
                    // variable shows the padding default name after Path, and empty text comes
                    // back only when both are empty. Example: Path Slave1.Inputs. and Name Status
                    // give Slave1.Inputs.Status.
                    if (!String.IsNullOrEmpty(CustomName)) {
                        return CustomName;
                    }
                    if (String.IsNullOrEmpty(Path) && String.IsNullOrEmpty(Name)) {
                        return String.Empty;
                    }
                    return !String.IsNullOrEmpty(Name) ? Path + Name : Path + EcEniEngineDefaults.DefaultNameForPadding;
                }
            }
            public Variable(EcEniSlaveVariables parent) {
                Parent = parent;
            }
            public string ToListItem() {
                // Without both Pdo and PdoEntry the list text is empty.
                if (Pdo == null || PdoEntry == null) {
                    return "";
                }
                return string.Format("{0} {1}", Pdo.ToListItem(), PdoEntry.ToListItem());
            }
            /// <summary>
            /// The hash input is built from the PDO and entry list texts, the name, comment, type,
            /// size and sorting order, so a change to any of them changes the string being hashed.
            /// </summary>
            public int ToHashItem() {
                return ("" + ((Pdo == null) ? "" : Pdo.ToListItem()) +
                    ((PdoEntry == null) ? "" : PdoEntry.ToListItem()) +
                    ((string.IsNullOrEmpty(Name)) ? "" : Name) +
                    ((string.IsNullOrEmpty(Comment)) ? "" : Comment) +
                    ((string.IsNullOrEmpty(DataType)) ? "" : DataType) + Size + SortingOrder).GetHashCode();
            }
            public override string ToString() {
                // An unnamed variable shows the padding default name instead of the index text.
                if (string.IsNullOrEmpty(Name)) {
                    return EcEniEngineDefaults.DefaultNameForPadding;
                }
                return string.Format("PDO 0x{0:X4}.0x{1:X4}.0x{2:X2} {3}", PdoIndex, PdoEntryIndex, PdoEntrySubIndex, Name);
            }
        }
        #endregion
    }
}
