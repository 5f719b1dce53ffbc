using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// PDO configuration of a slave.
    /// </summary>
    public class EcSlaveCfgPdo
    {
        #region [network_browser_core]
        /// <summary>
        /// Handler for PDO list modifications.
        /// </summary>
        private readonly PdoListModifier _pdoHandler;
        /// <summary>
        /// Handler for SyncUnit list modifications.
        /// </summary>
        private readonly SyncUnitListModifier _syncUnitHandler;
        /// <summary>
        /// Holds list of all PDOs.
        /// </summary>
        private List<Pdo> _pdos;
        /// <summary>
        /// Cached list of all SyncManagers.
        /// </summary>
        private ReadOnlyCollection<SyncManager> _syncManagers;
        /// <summary>
        /// Holds list of all SyncUnits.
        /// </summary>
        private List<SyncUnit> _syncUnits;
        /// <summary>
        /// Cached list of FMMU specification.
        /// </summary>
        private ReadOnlyCollection<Fmmu> _fmmus;
        /// <summary>
        /// The underlying slave device.
        /// </summary>
        private readonly EcSlave _slave;
        #endregion [network_browser_core]
   
        #region [api]
        /// <summary>
        /// List of all Pdos.
        /// </summary>
        public List<Pdo> Pdos
        {
            get { return _pdos; }
            set { _pdos = value; }
        }

        /// <summary>
        /// List of input Pdos.
        /// </summary>
        public ReadOnlyCollection<Pdo> InputPdos
        {
            // Each access builds a new snapshot, so later changes to Pdos do not show up in a list
            // already obtained.
            get { return Pdos.Where(pdo => !pdo.IsOutput).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// List of output Pdos.
        /// </summary>
        public ReadOnlyCollection<Pdo> OutputPdos
        {
            // Each access builds a new snapshot, in the same way as InputPdos.
            get { return Pdos.Where(pdo => pdo.IsOutput).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// List of SyncManagers.
        /// </summary>
        /// <remarks>
        /// SyncManagers are read only.
        /// </remarks>
        public ReadOnlyCollection<SyncManager> SyncManagers
        {
            get { return _syncManagers; }
            set { _syncManagers = value ; }
        }

        /// <summary>
        /// List of SyncUnits.
        /// </summary>
        public List<SyncUnit> SyncUnits
        {
            get { return _syncUnits; }
            set { _syncUnits = value; }
        }

        /// <summary>
        /// List of FMMUs.
        /// </summary>
        public ReadOnlyCollection<Fmmu> Fmmus
        {
            get { return _fmmus; }
            set { _fmmus = value ; }
        }

        /// <summary>
        /// Creates the PDO configuration of a slave.
        /// </summary>
        /// <param name="slave">the slave</param>
        private EcSlaveCfgPdo(EcSlave slave)
        {
            _slave = slave;
            _pdoHandler = new PdoListModifier(slave, _slave.GetEniSlave());
            _syncUnitHandler = new SyncUnitListModifier(slave, _slave.GetEniSlave());

            Pdos = new List<Pdo>();
            // All lists start empty so that the getters never return null before Read.
            SyncManagers = new List<SyncManager>().AsReadOnly();
            SyncUnits = new List<SyncUnit>();
            Fmmus = new List<Fmmu>().AsReadOnly();
        }

        /// <summary>
        /// Creates the PDO configuration of a slave.
        /// </summary>
        /// <param name="slave">the slave</param>
        /// <returns>a new PDO configuration</returns>
        public static EcSlaveCfgPdo Create(EcSlave slave)
        {
            // AssertArgument returns true when the check fails; the caller then gets null instead
            // of a configuration.
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Msg_Argument_null()))
                return null;

            EcSlaveCfgPdo slavePdos = new EcSlaveCfgPdo(slave);

            // Without an ENI slave, SyncManagers and Fmmus keep the empty lists set in the
            // constructor.
            if (slave.GetEniSlave() != null)
            {
                List<SyncManager> syncManagers = new List<SyncManager>();
                foreach (EcEniEngine.EcEniSlavePdo.SyncManager smItem in slave.GetEniSlave().PdosData.SyncManagers)
                {
                    // The SyncManager type is cast numerically, so the ENI enum and
                    // ESyncManagerType must keep the same value order.
                    SyncManager sm = new SyncManager
                                         {
                                             Type = (ESyncManagerType) smItem.Type,
                                             DefaultSize = smItem.DefaultSize,
                                             MinSize = smItem.MinSize,
                                             MaxSize = smItem.MaxSize
                                         };
                    syncManagers.Add(sm);
                }
                // SyncManagers and FMMUs are read only once, at creation. Read refreshes only PDOs
                // and SyncUnits.
                slavePdos.SyncManagers = syncManagers.AsReadOnly();

                List<Fmmu> fmmus = new List<Fmmu>();
                foreach (EcEniEngine.EcEniSlavePdo.Fmmu fmmuItem in slave.GetEniSlave().PdosData.Fmmus)
                {
                    // This is a numeric cast between the ENI enum and EFmmuType, so their value
                    // orders must match.
                    Fmmu fmmu = new Fmmu {Type = (EFmmuType) fmmuItem.Type, Sm = fmmuItem.Sm, Su = fmmuItem.Su};
                    fmmus.Add(fmmu);
                }
                slavePdos.Fmmus = fmmus.AsReadOnly();
            }

            slavePdos.Read();

            return slavePdos;
        }

        /// <summary>
        /// Reads the current PDO configuration of a given slave.
        /// </summary>
        /// <remarks>
        /// This function can be used to update empty or reset PDO configuration entries of
        /// EcSlavePdos objects after <see cref="EcDevice.RescanBus"/> (which currently does <strong>not</strong> re-read
        /// slaves' PDO configurations).
        /// </remarks>
        public void Read()
        {
            // Read rebuilds everything from the ENI data, with inputs first and outputs second.
            // Pdos and SyncUnits are replaced by new lists, so lists obtained earlier are not
            // refreshed.
            List<Pdo> newPdos =  new List<Pdo>();
           
            // First set the InputPdos
            List<Pdo> inputPdos = new List<Pdo>();
            AddPdosOfDirection(false, inputPdos);
            newPdos.AddRange(inputPdos);

            // Then set the OutputPdos
            List<Pdo> outputPdos = new List<Pdo>();
            AddPdosOfDirection(true, outputPdos);
            newPdos.AddRange(outputPdos);

            Pdos = newPdos;

            // Read SyncUnits
            List<SyncUnit> newSyncUnits = new List<SyncUnit>();
            foreach (EcEniSlavePdo.SyncUnit suItem in _slave.GetEniSlave().PdosData.SyncUnits)
            {
                SyncUnit su = new SyncUnit
                                  {
                                      Idx = _slave.GetEniSlave().PdosData.SyncUnits.IndexOf(suItem),
                                      Content = suItem.Content,
                                      CyclicTaskIdx = suItem.CyclicTaskIdx,
                                  };
                newSyncUnits.Add(su);
            }
            SyncUnits = newSyncUnits;

            // Copy the values to the list
            EcListHelper.Update(_pdoHandler, new EcEniSlavePdo.ItemListPdo(_slave.GetEniSlave().PdosData.Pdos), new PdoItemList(Pdos));
            EcListHelper.Update(_syncUnitHandler, new EcEniSlavePdo.ItemListSyncUnit(_slave.GetEniSlave().PdosData.SyncUnits),
                                new SyncUnitItemList(SyncUnits));
        }

        /// <summary>
        /// Gets the indices of the applicable SyncManagers to the PDO.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <returns>A list of applicable SyncManagers.</returns>
        public List<uint> GetSyncManagersOfPdo(Pdo pdo)
        {
            // The index counts every SyncManager, including null entries and those of other types,
            // so it always equals the position in the list. For example, outputs at positions 2
            // and 4 give {2, 4} unless one of them is in ExcludedSm.
            ESyncManagerType smType = pdo.IsOutput ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs;
            uint syncManagerIdx = 0;
            List<uint> doneSyncManagers = new List<uint>();
            foreach (SyncManager sm in _slave.PdosData.SyncManagers)
            {
                if (sm != null && sm.Type == smType)
                {
                    // A SyncManager is kept only if its index is absent from the PDO's ExcludedSm.
                    if (pdo.ExcludedSm.All(usedSyncManager => syncManagerIdx != usedSyncManager))
                        doneSyncManagers.Add(syncManagerIdx);
                }
                syncManagerIdx++;
            }

            return doneSyncManagers;
        }

        /// <summary>
        /// Gets the indices of the applicable SyncManagers for input or output direction.
        /// </summary>
        /// <param name="forOutput">True if output, false otherwise.</param>
        /// <returns>A list of applicable SyncManagers.</returns>
        public List<uint> GetSyncManagers(bool forOutput)
        {
            ESyncManagerType smType = forOutput ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs;
            uint syncManagerIdx = 0;
            List<uint> doneSyncManagers = new List<uint>();
            // This is the same counting as in GetSyncManagersOfPdo, but without any exclusions.
            foreach (SyncManager sm in _slave.PdosData.SyncManagers)
            {
                if (sm != null && sm.Type == smType)
                    doneSyncManagers.Add(syncManagerIdx);
                syncManagerIdx++;
            }

            return doneSyncManagers;
        }

        /// <summary>
        /// Adds the PDO configuration of a given direction to a list.
        /// </summary>
        /// <param name="outputs">If true, get the output PDO configuration, else get the input PDO configuration.</param>
        /// <param name="pdos">The list of PDOs.</param>
        private void AddPdosOfDirection(bool outputs, List<Pdo> pdos)
        {
            // Without an ENI slave or a PDO list for the direction, the target list is left
            // unchanged.
            if (_slave.GetEniSlave() == null)
                return;

            ReadOnlyCollection<EcEniSlavePdo.Pdo> eniPdos = outputs ? _slave.GetEniSlave().PdosData.OutputPdos : _slave.GetEniSlave().PdosData.InputPdos;
            if (eniPdos == null)
                return;

            // Iterate over all ENI-PDOs
            foreach (EcEniSlavePdo.Pdo eniPdo in eniPdos)
            {
                // The exclusion lists are copied with ToList, so edits to the API PDO do not
                // change the ENI PDO's lists.
                Pdo pdo = new Pdo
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
                                  MdpGenerated = eniPdo.MdpGenerated
                              };

                // Iterate over all ENI-PDO entries
                List<PdoEntry> pdoEntries = new List<PdoEntry>();
                foreach (EcEniSlavePdo.PdoEntry eniPdoEntry in eniPdo.PdoEntries)
                {     
                    PdoEntry pdoEntry = new PdoEntry
                                            {
                                                Name = eniPdoEntry.Name,
                                                CustomProcessVariableName = eniPdoEntry.CustomProcessVariableName,
                                                Index = eniPdoEntry.Index,
                                                Subindex = eniPdoEntry.Subindex,
                                                BitLen = eniPdoEntry.BitLen,
                                                Comment = eniPdoEntry.Comment,
                                                Datatype = eniPdoEntry.Datatype,
                                                SwapData = (ESwapDataType) eniPdoEntry.SwapData,
                                                RootVarName = eniPdoEntry.RootVarName,
                                                SortingOrder = eniPdoEntry.SortingOrder
                                            };
                    pdoEntries.Add(pdoEntry);
                }

                pdo.PdoEntries = pdoEntries;

                pdos.Add(pdo);
            }
        }

        /// <summary>
        /// Adds a PDO.
        /// </summary>
        /// <remarks>
        /// If you use this function you must also reconfigure the slave in order to apply the modified PDO configuration.
        /// </remarks>
        /// <param name="pdo">the PDO to add</param>
        /// <param name="excluded">All PDOs, that are not allowed in combination with the new PDO (normally the nth PDO of the opposite dir, opt.)</param>
        /// <param name="pdoEntries">The new PDO entries (opt.)</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        public bool Add(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
        {
            if (excluded != null)
                pdo.Excluded = excluded;
            if (pdoEntries != null)
                pdo.PdoEntries = pdoEntries;
            // The PDO stays in Pdos even if the write afterwards fails.
            Pdos.Add(pdo);

            return WritePdos(Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Deletes a PDO.
        /// </summary>
        /// <remarks>
        /// If you use this function you must also reconfigure the slave in order to apply the modified PDO configuration.
        /// </remarks>
        /// <param name="pdo">the PDO to delete</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        public bool Delete(Pdo pdo, bool skipUpdateDependencies = false)
        {
            // Unknown PDOs (by reference) return false without writing.
            if (!Pdos.Contains(pdo))
                return false;

            Pdos.Remove(pdo);

            return WritePdos(Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Deletes all PDOs.
        /// </summary>
        /// <remarks>
        /// If you use this function you must also reconfigure the slave in order to apply the modified PDO configuration.
        /// </remarks>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        public void Clear(bool skipUpdateDependencies = false)
        {
            Pdos.Clear();
            // The write result is ignored, and the list is already empty either way.
            WritePdos(Pdos,skipUpdateDependencies);
        }
        #endregion [api]

        #region [internal]
        /// <summary>
        /// Transform ENI PDO into API PDO.
        /// </summary>
        /// <param name="eniPdo">The ENI PDO.</param>
        /// <returns>The API PDO.</returns>
        internal static Pdo PdoFromEni(EcEniSlavePdo.Pdo eniPdo)
        {
            // An assertion failure returns null instead of a PDO.
            if (Logger.InternalError.AssertArgument(eniPdo != null, AppStrings.ResourceStrings.Msg_Argument_eni_pdo_null()))
                return null;

            Pdo pdo = new Pdo
                          {
                              PdoEntries = PdoEntrysFromEni(eniPdo.PdoEntries.ToList()),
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
                              MdpGenerated = eniPdo.MdpGenerated
                          };
            return pdo;
        }

        /// <summary>
        /// Transform list of ENI PDO entry into list of API PDO entry.
        /// </summary>
        /// <param name="eniPdoEntries">The list of ENI PDO entries.</param>
        /// <returns>The list of API PDO entries - or <code>null</code> in case of an error.</returns>
        internal static List<PdoEntry> PdoEntrysFromEni(List<EcEniSlavePdo.PdoEntry> eniPdoEntries)
        {
            if (Logger.InternalError.AssertArgument(eniPdoEntries != null, AppStrings.ResourceStrings.Msg_Argument_pdo_entries_null()))
                return null;

            List<PdoEntry> pdoEntries = new List<PdoEntry>();
            foreach (EcEniSlavePdo.PdoEntry eniPdoEntry in eniPdoEntries)
            {
                // Null entries are skipped, so the result can be shorter than the input.
                if (eniPdoEntry == null)
                    continue;
                PdoEntry pdoEntry = new PdoEntry
                                        {
                                            Name = eniPdoEntry.Name,
                                            CustomProcessVariableName = eniPdoEntry.CustomProcessVariableName,
                                            Index = eniPdoEntry.Index,
                                            Subindex = eniPdoEntry.Subindex,
                                            BitLen = eniPdoEntry.BitLen,
                                            Comment = eniPdoEntry.Comment,
                                            Datatype = eniPdoEntry.Datatype,
                                            SwapData = (ESwapDataType) eniPdoEntry.SwapData,
                                            RootVarName = eniPdoEntry.RootVarName,
                                            SortingOrder = eniPdoEntry.SortingOrder
                                        };
                pdoEntries.Add(pdoEntry);
            }

            return pdoEntries;
        }

        /// <summary>
        /// Transform API PDO into ENI PDO.
        /// </summary>
        /// <param name="pdo">The API PDO.</param>
        /// <returns>The ENI PDO.</returns>
        internal static EcEniSlavePdo.Pdo PdoToEni(Pdo pdo)
        {
            if (Logger.InternalError.AssertArgument(pdo != null, AppStrings.ResourceStrings.Msg_Argument_pdo_null()))
                return null;

            // Only the scalar fields are copied; the entries and both exclusion lists are not set
            // on the new ENI PDO.
            EcEniSlavePdo.Pdo eniPdo = new EcEniSlavePdo.Pdo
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
                                               MdpGenerated = pdo.MdpGenerated
                                           };
            return eniPdo;
        }

        /// <summary>
        /// Transform list of API PDO entry into list of ENI PDO entry.
        /// </summary>
        /// <param name="pdoEntries">The list of API PDO entries.</param>
        /// <returns>The list of ENI PDO entries - or <code>null</code> in case of an error.</returns>
        internal static List<EcEniSlavePdo.PdoEntry> PdoEntriesToEni(List<PdoEntry> pdoEntries)
        {
            if (Logger.InternalError.AssertArgument(pdoEntries != null, AppStrings.ResourceStrings.Msg_Argument_pdo_entries_null()))
                return null;

            List<EcEniSlavePdo.PdoEntry> eniPdoEntries = new List<EcEniSlavePdo.PdoEntry>();
            foreach (PdoEntry pdoEntry in pdoEntries)
            {
                // Null entries are skipped, so positions can shift compared with the input list.
                if (pdoEntry == null)
                    continue;
                EcEniSlavePdo.PdoEntry eniPdoEntry = new EcEniSlavePdo.PdoEntry
                                                         {
                                                             Name = pdoEntry.Name,
                                                             CustomProcessVariableName = pdoEntry.CustomProcessVariableName,
                                                             Index = pdoEntry.Index,
                                                             Subindex = pdoEntry.Subindex,
                                                             BitLen = pdoEntry.BitLen,
                                                             Comment = pdoEntry.Comment,
                                                             Datatype = pdoEntry.Datatype,
                                                             SwapData = (EcEniSlavePdo.ESwapDataType) pdoEntry.SwapData,
                                                             RootVarName = pdoEntry.RootVarName,
                                                             SortingOrder = pdoEntry.SortingOrder
                                                         };
                eniPdoEntries.Add(eniPdoEntry);
            }
            return eniPdoEntries;
        }
        #endregion [internal]

        #region [cfgPdos]
        /// <summary>
        /// Set the PDO configuration of a slave.
        /// </summary>
        /// <remarks>
        /// If you use this function you must also reconfigure the slave in order to apply the modified PDO configuration.
        /// </remarks>
        /// <param name="pdos">The new PDO configuration.</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        public bool WritePdos(List<Pdo> pdos, bool skipUpdateDependencies = false)
        {
            // The given list replaces Pdos by reference, so the caller's list becomes the live PDO
            // list.
            Pdos = pdos;

            // Update and track changes
            bool hasChanges;
            // This pushes the API list into the ENI data and reports through hasChanges whether
            // anything differed. A failed update returns false before any notification is sent.
            if (!EcListHelper.Update(_pdoHandler, new PdoItemList(Pdos), new EcEniSlavePdo.ItemListPdo(_slave.GetEniSlave().PdosData.Pdos), out hasChanges))
                return false;

            // The PDO assignment is recomputed only when something changed and the caller did not
            // ask to skip dependencies.
            if (hasChanges && !skipUpdateDependencies)
            {
                // Update PDO assignment and copy the values to the list
                _slave.GetEniSlave().GetEniDocument().UpdatePdoAssain(false);
                // The ENI list, changed by the assignment update, is copied back into Pdos.
                EcListHelper.Update(_pdoHandler, new EcEniSlavePdo.ItemListPdo(_slave.GetEniSlave().PdosData.Pdos), new PdoItemList(Pdos));
            }

            // Listeners and slave dependencies are touched only when the update found a
            // difference. An unchanged write returns true silently.
            if (hasChanges)
            {
                // Notify listeners of changes
                _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnEditPdo, _slave);
                _slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }
            return true;
        }

        /// <summary>
        /// Sets a given PDO with (optional) new entries.
        /// </summary>
        /// <param name="pdo">The PDO to set.</param>
        /// <param name="excluded">All PDOs, that are not allowed in combination with the new PDO (normally the nth PDO of the opposite dir, opt.)</param>
        /// <param name="pdoEntries">The new PDO entries (opt.)</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
        {
            // Membership is checked with List.Contains. Pdo does not override Equals, so this is a
            // reference check against an object from Pdos.
            if (!Pdos.Contains(pdo))
                return false;

            if (excluded != null)
                pdo.Excluded = excluded;

            if (pdoEntries != null)
            {
                pdo.PdoEntries = pdoEntries;
                // Virtual is recomputed only when it already has a value; a null stays null. An
                // empty entry list makes it true, one or more entries make it false.
                if (pdo.Virtual != null)
                    pdo.Virtual = pdo.PdoEntries.Count == 0;
            }

            // Listeners are told here even when nothing changed. WritePdos notifies a second time
            // if it finds changes.
            _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnEditPdo, _slave);
            return WritePdos(Pdos, skipUpdateDependencies);
        }

        /// <summary>
        /// Assign a couple of PDOs to a SyncManager.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="isAssigned">True if setting up an assignment, false otherwise.</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns>True when changes are applied.</returns>
        public bool ChangeAssignment(Pdo pdo, bool isAssigned, bool skipUpdateDependencies = false)
        {
            // Assigning requires an unassigned PDO, and unassigning requires an assigned one.
            // Otherwise false is returned and nothing is written.
            if (isAssigned)
            {
                if (pdo.Sm != null)
                    return false;

                // The first SyncManager whose type matches the PDO's direction is taken: EOutputs
                // for an output PDO, EInputs for an input PDO.
                SyncManager sm = SyncManagers.FirstOrDefault(smItem => (int) smItem.Type == (pdo.IsOutput ? (int) ESyncManagerType.EOutputs : (int) ESyncManagerType.EInputs));
                if (sm == null)
                    return false;
                // Sm stores the position in SyncManagers. IndexOf cannot be -1 here because sm was
                // found in that same list.
                pdo.Sm = (uint) SyncManagers.IndexOf(sm);
            }
            else
            {
                if (pdo.Sm == null)
                    return false;
                pdo.Sm = null;
            }

            return WritePdos(Pdos,skipUpdateDependencies);
        }

        /// <summary>
        /// Checks if a PDO can be moved within PDO order.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="step">The movement in steps, positive for down, negative for up movements.</param>
        /// <returns>True when movement is possible, false otherwise.</returns>
        public bool CanMovePdo(Pdo pdo, int step)
        {
            return MovePdoIntern(pdo, step, true);
        }

        /// <summary>
        /// Moves a PDO within the PDO order.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="step">The movement in steps, positive for down, negative for up movements.</param>
        public void MovePdo2(Pdo pdo, int step)
        {
            // A failed move is only reported through the assertion, and the PDO list stays
            // unchanged.
            Logger.InternalError.Assert(MovePdoIntern(pdo, step, false),
                                        string.Format(AppStrings.ResourceStrings.Msg_Can_not_move_pdo(), pdo.Index, step));
        }

        /// <summary>
        /// DEPRECATED. Please use EcSlavecfgPdo.MovePdo2 instead.
        /// </summary>
        [Obsolete("MovePdo is deprecated, please use MovePdo2 instead.")]
        public bool MovePdo(Pdo pdo, int step, bool tryOnly = false)
        {
            return MovePdoIntern(pdo, step, tryOnly);
        }

        /// <summary>
        /// Moves a PDO within the PDO order.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="step">The movement in steps, positive for down, negative for up movements.</param>
        /// <param name="tryOnly">When true the PDO is not moved.</param>
        /// <returns>True when PDO was moved, false otherwise.</returns>
        private bool MovePdoIntern(Pdo pdo, int step, bool tryOnly = false)
        {
            // Only move this kind of PDOs
            List<Pdo> orderedPdos = pdo.IsOutput ? OutputPdos.ToList() : InputPdos.ToList();

            // A dry run also refuses the move when any PDO involved in the shift was generated
            // through the MDP option.
            if (tryOnly)
            {
                List<Pdo> involvedPdos = new List<Pdo>();
                if (!EcListHelper.CanMoveItem(orderedPdos, pdo, step, involvedPdos))
                    return false;
                if (involvedPdos.Any(generatedPdo => generatedPdo.MdpGenerated))
                    return false;
                return true;
            }

            // The real move does not repeat the MDP-generated check made in the dry run.
            if (!EcListHelper.MoveItem(orderedPdos, pdo, step))
                return false;

            // Merge back other PDOs
            if (pdo.IsOutput)
                orderedPdos.AddRange(InputPdos);
            else
                orderedPdos.AddRange(OutputPdos);

            // This is written without skipping dependencies, so the assignment is always
            // recomputed when the order changed.
            return WritePdos(orderedPdos);
        }

        /// <summary>
        /// Checks if a given PDO entry can be moved within the PDO entry order of a given PDO.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="pdoEntry">The PDO entry.</param>
        /// <param name="step">The movement in boxes, positive for down, negative for up movements.</param>
        /// <returns>True when PDO entry can be moved, false otherwise.</returns>
        public bool CanMovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step)
        {
            return MovePdoEntryIntern(pdo, pdoEntry, step, true);
        }

        /// <summary>
        /// Moves a given PDO entry within the PDO entry order of a given PDO.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="pdoEntry">The PDO entry.</param>
        /// <param name="step">The movement in boxes, positive for down, negative for up movements.</param>
        public void MovePdoEntry2(Pdo pdo, PdoEntry pdoEntry, int step)
        {
            Logger.InternalError.Assert(MovePdoEntryIntern(pdo, pdoEntry, step, false),
                                                           string.Format(AppStrings.ResourceStrings.Msg_Can_not_move_pdo_entry(), pdo.Index,
                                                                         pdoEntry.Index, pdoEntry.Subindex, step));
        }

        /// <summary>
        /// DEPRECATED. Please use EcSlaveCfgPdo.MovePdoEntry2 instead.
        /// </summary>
        [Obsolete("MoveEntryPdo is deprecated, please use MoveEntryPdo2 instead.")]
        public bool MoveEntryPdo(Pdo pdo, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            return MovePdoEntryIntern(pdo, pdoEntry, step, tryOnly);
        }

        /// <summary>
        /// Checks if a given PDO entry can be moved within the PDO entry order of a given PDO.
        /// </summary>
        /// <param name="pdo">The PDO.</param>
        /// <param name="pdoEntry">The PDO entry.</param>
        /// <param name="step">The movement in boxes, positive for down, negative for up movements.</param>
        /// <returns><c>true</c> or <c>false</c>.</returns>
        private bool MovePdoEntryIntern(Pdo pdo, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            // The move works on a copy of the entry list, and the copy is written back only when
            // the move succeeds.
            List<PdoEntry> orderedPdoEntries = pdo.PdoEntries.ToList();
            bool canMoveItem = EcSlaveCfgPdo.MoveItemIntern(orderedPdoEntries, pdoEntry, step, tryOnly);
            if (canMoveItem && !tryOnly)
            {
                // Write replaces the entries and sends notifications, with dependencies always
                // updated.
                return Write(pdo, null, orderedPdoEntries, false);
            }
            return canMoveItem;
        }
        #endregion [cfgPdos]

        #region [cfgPdoEntries]
        /// <summary>
        /// Checks if a given PDO entry can be moved within a list of PDO entries.
        /// </summary>
        /// <param name="pdoEntries">The list of PDO entries.</param>
        /// <param name="pdoEntry">The current PDO entry.</param>
        /// <param name="step">The movement in boxes, positive for down, negative for up movements.</param>
        /// <returns>True when PDO entry can be moved, false otherwise.</returns>
        public bool MovePdoEntry(List<PdoEntry> pdoEntries, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            return MoveItemIntern(pdoEntries, pdoEntry, step, tryOnly);
        }

        /// <summary>
        /// Moves a given item within the given list of items.
        /// </summary>
        /// <param name="list">The list of items.</param>
        /// <param name="item">The current item.</param>
        /// <param name="step">The movement in boxes, positive for down, negative for up movements.</param>
        /// <param name="tryOnly">True to check movement, false to do the movement.</param>
        /// <returns>True when item can be moved, false otherwise.</returns>
        private static bool MoveItemIntern(IList list, object item, int step, bool tryOnly = false)
        {
            // With tryOnly no list is passed for involved items, so a dry run here does not apply
            // the MDP-generated check used for PDO moves.
            if (!tryOnly)
                return EcListHelper.MoveItem(list, item, step);
            else
                return EcListHelper.CanMoveItem(list, item, step, null);
        }
        #endregion [cfgPdoEntries]

        #region [cfgSyncUnits]
        /// <summary>
        /// Updates a SyncUnit with a new comment.
        /// </summary>
        /// <param name="suIdx">The SyncUnit index</param>
        /// <param name="su">The SyncUnit.</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns>True when SyncUnit is updated, false otherwise.</returns>
        public bool UpdateSyncUnit(int suIdx, SyncUnit su, bool skipUpdateDependencies = false)
        {
            // Negative or out-of-range indices return false without any write.
            if (suIdx < 0 || SyncUnits.Count <= suIdx)
                return false;

            // The SyncUnit is replaced in place, and WriteSyncUnits then compares the whole list
            // against the ENI data.
            SyncUnits[suIdx] = su;

            return WriteSyncUnits(SyncUnits, skipUpdateDependencies);
        }

        /// <summary>
        /// Sets the SyncUnit comments to a given list.
        /// </summary>
        /// <param name="syncUnits">The list of SyncUnit comments.</param>
        /// <param name="skipUpdateDependencies">If set to false the UpdateDependencies is called.</param>
        /// <returns>True when comments are set, false otherwise.</returns>
        public bool WriteSyncUnits(List<SyncUnit> syncUnits, bool skipUpdateDependencies = false)
        {
            // The given list replaces SyncUnits by reference.
            SyncUnits = syncUnits;

            // Update and track changes
            bool hasChanges;
            if (!EcListHelper.Update(_syncUnitHandler, new SyncUnitItemList(SyncUnits),
                                     new EcEniSlavePdo.ItemListSyncUnit(_slave.GetEniSlave().PdosData.SyncUnits), out hasChanges))
                return false;

            if (hasChanges)
            {
                // The notification carries no slave and is sent only when a difference was found.
                _slave.Device.GetEventNotifier().Notify(NotificationCode.EOnCyclicTasksTabChanged, null);
                _slave.UpdateSlaveDependencies(skipUpdateDependencies);
            }

            return true;
        }
        #endregion [cfgSyncUnits]

        #region [items_internal]
        /// <summary>
        /// Access to the API PDOs.
        /// </summary>
        internal class PdoItemList : EcListHelper.IItemList
        {
            private readonly List<Pdo> _data;

            /// <summary>
            /// Constructs a new instance for the given PDO list.
            /// </summary>
            /// <param name="data">The PDO list.</param>
            public PdoItemList(List<Pdo> data)
            {
                // The AssertListArgument check is worded around an empty list, but a failure is
                // raised as ArgumentNullException.
                if (Logger.InternalError.AssertListArgument(data, AppStrings.ResourceStrings.Msg_Argument_list_empty()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Msg_Argument_list_null());
                _data = data;
            }

            /// <summary>
            /// Returns the specified PDO in the list.
            /// </summary>
            /// <param name="index">zero based index of the PDO</param>
            /// <returns>PDO at specified index</returns>
            public EcListHelper.IItem Get(int index)
            {
                return _data[index];
            }

            /// <summary>
            /// Returns the size of the PDO list. It may not be a copy its the real list.
            /// </summary>
            /// <returns>size of PDO list</returns>
            public int Size()
            {
                return _data.Count;
            }

            /// <summary>
            /// Remove all list items.
            /// </summary>
            public void ClearItems()
            {
               _data.Clear();
            }

            /// <summary>
            /// Add the specified PDO item to the list
            /// </summary>
            /// <param name="pdo">The PDO.</param>
            public void AddItem(Pdo pdo)
            {
                _data.Add(pdo);
            }

            /// <summary>
            /// Add the specified PDO items to the list
            /// </summary>
            /// <param name="pdos">The PDOs.</param>
            public void AddItems(IEnumerable<Pdo> pdos)
            {
                _data.AddRange(pdos);
            }

            /// <summary>
            /// Removes a single pdo from the list.
            /// </summary>
            /// <param name="pdo">The PDO.</param>
            public void RemoveItem(Pdo pdo)
            {
                _data.Remove(pdo);
            }
        }

        /// <summary>
        /// Access to the API PDO entries.
        /// </summary>
        internal class PdoEntryItemList : EcListHelper.IItemList
        {
            private readonly List<PdoEntry> _data;

            /// <summary>
            /// Constructs a new instance for the given PDO entries list.
            /// </summary>
            /// <param name="data">The PDO entries list.</param>
            public PdoEntryItemList(List<PdoEntry> data)
            {
                if (Logger.InternalError.AssertListArgument(data, AppStrings.ResourceStrings.Msg_Argument_pdo_entry_list_empty()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Msg_Argument_list_null());
                _data = data;
            }

            /// <summary>
            /// Returns the specified PDO entry in the list.
            /// </summary>
            /// <param name="index">zero based index of the PDO entry</param>
            /// <returns>PDO entry at specified index</returns>
            public EcListHelper.IItem Get(int index)
            {
                return _data[index];
            }

            /// <summary>
            /// Returns the size of the PDO entry list. It may not be a copy its the real list.
            /// </summary>
            /// <returns>size of PDO entry list</returns>
            public int Size()
            {
                return _data.Count;
            }
        }

        /// <summary>
        /// Access to the API SyncUnits.
        /// </summary>
        internal class SyncUnitItemList : EcListHelper.IItemList
        {
            private readonly List<SyncUnit> _data;

            /// <summary>
            /// Constructs a new instance for the given SyncUnit list.
            /// </summary>
            /// <param name="data">The SyncUnit list.</param>
            public SyncUnitItemList(List<SyncUnit> data)
            {
                if (Logger.InternalError.AssertListArgument(data, AppStrings.ResourceStrings.Msg_Argument_sync_unit_list_empty()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Msg_Argument_list_null());
                _data = data;
            }

            /// <summary>
            /// Returns the specified sync item in the list or <code>null</code> if not exists.
            /// </summary>
            /// <param name="index">zero based index of sync unit item</param>
            /// <returns>sync unit at specified index</returns>
            public EcListHelper.IItem Get(int index)
            {
                return _data[index];
            }

            /// <summary>
            /// Returns the size of the sync unit list. It may not be a copy its the real list.
            /// </summary>
            /// <returns>size of sync unit list</returns>
            public int Size()
            {
                return _data.Count;
            }

            /// <summary>
            /// Remove all list items.
            /// </summary>
            public void ClearItems()
            {
                _data.Clear();
            }

            /// <summary>
            /// Add a single sync unit item to the list.
            /// </summary>
            /// <param name="syncUnit">The SyncUnit.</param>
            public void AddItem(SyncUnit syncUnit)
            {
                _data.Add(syncUnit);
            }

            /// <summary>
            /// Add a list of sync unit items to the sync unit list.
            /// </summary>
            /// <param name="syncUnits">Sync unit items to add.</param>
            public void AddItems(IEnumerable<SyncUnit> syncUnits)
            {
                _data.AddRange(syncUnits);
            }

            /// <summary>
            /// Removes a single sync unit from the list.
            /// </summary>
            /// <param name="su">The SyncUnit.</param>
            public void RemoveItem(SyncUnit su)
            {
                _data.Remove(su);
            }
        }
        #endregion [items_internal]

        #region [helper_core]
        /// <summary>
        /// Handles PDO list modifications.
        /// </summary>
        internal class PdoListModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave _slave;
            private readonly EcEniEngine.EcEniSlave _eniSlave;

            /// <summary>
            /// Construct instance to handle list modifications.
            /// </summary>
            /// <param name="slave"></param>
            /// <param name="eniSlave"></param>
            public PdoListModifier(EcSlave slave, EcEniEngine.EcEniSlave eniSlave)
            {
                if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Msg_Argument_slave_null()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Error_Argument_null());
                if (Logger.InternalError.AssertArgument(eniSlave != null, AppStrings.ResourceStrings.Msg_Argument_eni_slave_null()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Error_Argument_eni_slave_null());

                _slave = slave;
                _eniSlave = eniSlave;
            }


            /// <summary>
            /// Add a new list item to the given list.
            /// </summary>
            /// <param name="list">The list to add the object to.</param>
            /// <param name="item">The object to add.</param>
            /// <returns><code>true</code> if the list contents was modified by this call, <code>false</code> otherwise.</returns>
            public bool AddListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                // An API PDO is added to the ENI data; the target list argument is not used on
                // this path. The result of the ENI Add decides whether the list counts as
                // modified.
                if (item is Pdo)
                {
                    Pdo pdo = item as Pdo;
                    EcEniSlavePdo.Pdo eniPdo = new EcEniSlavePdo.Pdo
                                                   {
                                                       PdoEntries = PdoEntriesToEni(pdo.PdoEntries),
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
                                                       MdpGenerated = pdo.MdpGenerated
                                                   };
                    return _eniSlave.PdosData.Add(eniPdo, eniPdo.Excluded, eniPdo.PdoEntries, eniPdo.IsOutput, false);
                }

                // An ENI PDO is added to the API list as a freshly built Pdo, so later edits to
                // the API copy do not touch the ENI object's lists.
                if (list is PdoItemList && item is EcEniSlavePdo.Pdo)
                {
                    PdoItemList l = list as PdoItemList;
                    EcEniSlavePdo.Pdo ePdo = item as EcEniSlavePdo.Pdo;

                    Pdo pdo = new Pdo
                                  {
                                      PdoEntries = PdoEntrysFromEni(ePdo.PdoEntries.ToList()),
                                      ExcludedSm = ePdo.ExcludedSm.ToList(),
                                      Mandatory = ePdo.Mandatory,
                                      Virtual = ePdo.Virtual,
                                      Fixed = ePdo.Fixed,
                                      Sm = ePdo.Sm,
                                      Su = ePdo.Su,
                                      Index = ePdo.Index,
                                      Name = ePdo.Name,
                                      Excluded = ePdo.Excluded.ToList(),
                                      BitLen = ePdo.BitLen,
                                      IsOutput = ePdo.IsOutput,
                                      MdpGenerated = ePdo.MdpGenerated
                                  };
                    l.AddItem(pdo);
                    return true;
                }

                // Any other pairing of list and item type is reported as unmodified.
                return false;
            }


            /// <summary>
            /// Edit an existing list item.
            /// </summary>
            /// <param name="item">The object to be edited.</param>
            /// <param name="newItem">The new content of the object.</param>
            /// <returns><code>true</code> if the item exists and could be edited, <code>false</code> otherwise.</returns>
            public bool EditListItem(EcListHelper.IItem item, EcListHelper.IItem newItem)
            {
                if (item is Pdo && newItem is EcEniSlavePdo.Pdo)
                {
                    Pdo ePdo = item as Pdo;
                    EcEniSlavePdo.Pdo eniPdo = newItem as EcEniSlavePdo.Pdo;

                    // Entry-by-entry merging is done only when every ENI entry already carries an
                    // EcPdoEntryObject. Otherwise the unnamed entries on both sides are counted to
                    // decide whether only the assignment is handled.
                    if (eniPdo.PdoEntries.Count(entry => entry.EcPdoEntryObject != null) != eniPdo.PdoEntries.Count)
                    {
                        // This counts the entries with a null Name on the API PDO (ePdo); the next
                        // line counts those on the ENI PDO. More than one such entry on either
                        // side skips the entry copy below.
                        int assignedNew = ePdo.PdoEntries.Count(entry => entry.Name == null);
                        int assignedCur = eniPdo.PdoEntries.Count(entry => entry.Name == null);
                        if ((assignedNew > 1 || assignedCur > 1))
                        {
                            // We also have to compare the SM to check if an assignment change is needed
                            string smNew = ePdo.Sm == null ? AppStrings.ResourceStrings.FormatEmpty() : ePdo.Sm.ToString();
                            string smCur = eniPdo.Sm == null ? AppStrings.ResourceStrings.FormatEmpty() : eniPdo.Sm.ToString();
                            return smNew.Equals(smCur) || _eniSlave.PdosData.ChangeAssignment(eniPdo, ePdo.Sm, false);
                        }
                    }

                    IEnumerable<EcEniSlavePdo.PdoEntry> eniPdoEntries = PdoEntriesToEni(ePdo.PdoEntries);
                    // Entries are paired by position up to the shorter list. With 5 current and 3
                    // new entries, only positions 0 to 2 are compared, and the extra current
                    // entries are dropped when the list is replaced below.
                    for (int i = 0; i < Math.Min(eniPdo.PdoEntries.Count, eniPdoEntries.Count()); i++)
                    {
                        EcEniSlavePdo.PdoEntry newEntry = eniPdoEntries.ElementAt(i);
                        EcEniSlavePdo.PdoEntry curEntry = eniPdo.PdoEntries.ElementAt(i);

                        // A pair counts as the same object entry when Index matches and Subindex
                        // matches, with a null Subindex treated as 0. So a null Subindex and a
                        // Subindex of 0 pair up.
                        if (newEntry.Index == curEntry.Index && (newEntry.Subindex ?? 0) == (curEntry.Subindex ?? 0))
                        {
                            // For two unnamed entries the current BitLen is kept as well as the
                            // linked object. For every other matching pair only the linked object
                            // is carried over to the new entry.
                            if (newEntry.Name == null && curEntry.Name == null)
                            {
                                newEntry.BitLen = curEntry.BitLen;
                                newEntry.EcPdoEntryObject = curEntry.EcPdoEntryObject;
                            }
                            else
                            {
                                newEntry.EcPdoEntryObject = curEntry.EcPdoEntryObject;
                            }
                        }

                    }

                    // The loop edits the entry objects in eniPdoEntries, so the list must be
                    // stored after the loop for the carried BitLen and object links to reach the
                    // ENI PDO.
                    eniPdo.PdoEntries = eniPdoEntries.ToList();
                    eniPdo.ExcludedSm = ePdo.ExcludedSm.ToList();
                    eniPdo.Mandatory = ePdo.Mandatory;
                    eniPdo.Virtual = ePdo.Virtual;
                    eniPdo.Fixed = ePdo.Fixed;
                    eniPdo.Sm = ePdo.Sm;
                    eniPdo.Su = ePdo.Su;
                    eniPdo.Index = ePdo.Index;
                    eniPdo.Name = ePdo.Name;
                    eniPdo.Excluded = ePdo.Excluded.ToList();
                    eniPdo.BitLen = ePdo.BitLen;
                    eniPdo.IsOutput = ePdo.IsOutput;
                    eniPdo.MdpGenerated = ePdo.MdpGenerated;

                    // The ENI PDO is edited in place first and then written back, passing its own
                    // Excluded list and entries.
                    return _eniSlave.PdosData.Write(eniPdo, eniPdo.Excluded, eniPdo.PdoEntries, false);
                }

                // This is the reverse direction: the API PDO is overwritten in place from the ENI
                // PDO, and entries and exclusion lists are rebuilt as new lists.
                if (item is EcEniSlavePdo.Pdo && newItem is Pdo)
                {
                    EcEniSlavePdo.Pdo eniPdo = item as EcEniSlavePdo.Pdo;
                    (newItem as Pdo).PdoEntries = EcSlaveCfgPdo.PdoEntrysFromEni(eniPdo.PdoEntries.ToList());
                    (newItem as Pdo).ExcludedSm = eniPdo.ExcludedSm.ToList();
                    (newItem as Pdo).Mandatory = eniPdo.Mandatory;
                    (newItem as Pdo).Virtual = eniPdo.Virtual;
                    (newItem as Pdo).Fixed = eniPdo.Fixed;
                    (newItem as Pdo).Sm = eniPdo.Sm;
                    (newItem as Pdo).Su = eniPdo.Su;
                    (newItem as Pdo).Index = eniPdo.Index;
                    (newItem as Pdo).Name = eniPdo.Name;
                    (newItem as Pdo).Excluded = eniPdo.Excluded.ToList();
                    (newItem as Pdo).BitLen = eniPdo.BitLen;
                    (newItem as Pdo).IsOutput = eniPdo.IsOutput;
                    (newItem as Pdo).MdpGenerated = eniPdo.MdpGenerated;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Remove an existing list item.
            /// </summary>
            /// <param name="list">The object to remove.</param>
            /// <param name="item">The content of the object to remove.</param>
            /// <returns><code>true</code> if the contents of the list has been modified by the call, <code>false</code> otherwise.</returns>
            public bool RemoveListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                // An ENI PDO is removed through the ENI data, whatever list is passed. An API PDO
                // is removed only from a PdoItemList.
                if (item is EcEniSlavePdo.Pdo)
                {
                    EcEniSlavePdo.Pdo pdo = item as EcEniSlavePdo.Pdo;
                    return _eniSlave.PdosData.Delete(pdo);
                }

                if (list is PdoItemList && item is Pdo)
                {
                    PdoItemList l = list as PdoItemList;
                    Pdo pdo = item as Pdo;
                    l.RemoveItem(pdo);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Check if a to check is present in a reference list.
            /// </summary>
            /// <param name="item">The object to find.</param>
            /// <param name="itemToCheck">The content of the object to find.</param>
            /// <returns><code>true</code> if a matching object is present, <code>false</code> otherwise.</returns>
            public bool EqualsListItem(EcListHelper.IItem item, EcListHelper.IItem itemToCheck)
            {
                // Equality is decided property by property, leaving out the properties named in
                // the PdoCompareIgnoredProperties resource.
                return EcListHelper.PropertiesEquals(item, itemToCheck, AppStrings.ResourceStrings.PdoCompareIgnoredProperties());
            }

            /// <summary>
            /// Update the list items with the content of another list.
            /// </summary>
            /// <param name="items">The update list.</param>
            /// <param name="list">The internal list.</param>
            /// <returns><code>true</code> if the list was updated, <code>false</code> otherwise.</returns>
            public bool UpdateListItems(EcListHelper.IItem[] items, EcListHelper.IItemList list)
            {
                // For the ENI side the items are not copied. The ENI PDOs are reordered instead,
                // outputs first and then inputs, each within its own direction.
                if (list is EcEniSlavePdo.ItemListPdo)
                {
                    // Each item is cast with "as", so any item that is not an ENI PDO becomes null
                    // in this list.
                    List<EcEniSlavePdo.Pdo> pdos = items.Select(item => item as EcEniSlavePdo.Pdo).ToList();

                    _eniSlave.PdosData.MovePdos(pdos.Where(pdo => pdo.IsOutput), true);
                    _eniSlave.PdosData.MovePdos(pdos.Where(pdo => !pdo.IsOutput), false);
                    return true;
                }


                // The API list is emptied and refilled in the given order, so the caller's list
                // object keeps its identity but gets new contents.
                if (list is PdoItemList)
                {
                    PdoItemList l = list as PdoItemList;
                    l.ClearItems();
                    l.AddItems(items.Select(item => item as Pdo));
                    return true;
                }


                return false;
            }
        }

        /// <summary>
        /// Handles sync item list modifications.
        /// </summary>
        internal class SyncUnitListModifier : EcListHelper.IItemListModifier
        {
            private readonly EcSlave _slave;
            private readonly EcEniEngine.EcEniSlave _eniSlave;

            /// <summary>
            /// Construct instance to handle list modifications.
            /// </summary>
            /// <param name="slave"></param>
            /// <param name="eniSlave"></param>
            public SyncUnitListModifier(EcSlave slave, EcEniEngine.EcEniSlave eniSlave)
            {
                if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Msg_Argument_sync_slave_null()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Error_Argument_null());
                if (
                    Logger.InternalError.AssertArgument(eniSlave != null,
                                                        AppStrings.ResourceStrings.Msg_Argument_sync_eni_slave_null()))
                    throw new ArgumentNullException(AppStrings.ResourceStrings.Error_Argument_eni_slave_null());

                _slave = slave;
                _eniSlave = eniSlave;
            }


            /// <summary>
            /// Add a new list item to the given list.
            /// </summary>
            /// <param name="list">The list to add the object to.</param>
            /// <param name="item">The object to add.</param>
            /// <returns><code>true</code> if the list contents was modified by this call, <code>false</code> otherwise.</returns>
            public bool AddListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                if (item is SyncUnit)
                {
                    SyncUnit su = item as SyncUnit;
                    // A SyncUnit whose Idx is beyond the ENI list is rejected. Only CyclicTaskIdx
                    // is copied onto the existing ENI SyncUnit; Content is left as it is there.
                    if (su.Idx >= _eniSlave.PdosData.SyncUnits.Count)
                        return false;
                    EcEniSlavePdo.SyncUnit eniSu = _eniSlave.PdosData.SyncUnits[su.Idx];
                    eniSu.CyclicTaskIdx = su.CyclicTaskIdx;
                    return _eniSlave.PdosData.UpdateSyncUnit(eniSu, false);
                }
                
                // An ENI SyncUnit is added to the API list as a new SyncUnit object.
                if (list is SyncUnitItemList && item is EcEniSlavePdo.SyncUnit)
                {
                    SyncUnitItemList l = list as SyncUnitItemList;
                    EcEniSlavePdo.SyncUnit su = item as EcEniSlavePdo.SyncUnit;
                    SyncUnit eniSu = new SyncUnit
                                         {
                                             Idx = su.Idx,
                                             Content = su.Content,
                                             CyclicTaskIdx = su.CyclicTaskIdx
                                         };
                    l.AddItem(eniSu);
                    return true;
                }

                return false;
            }


            /// <summary>
            /// Edit an existing list item.
            /// </summary>
            /// <param name="item">The object to be edited.</param>
            /// <param name="newItem">The new content of the object.</param>
            /// <returns><code>true</code> if the item exists and could be edited, <code>false</code> otherwise.</returns>
            public bool EditListItem(EcListHelper.IItem item, EcListHelper.IItem newItem)
            {
                // The API values Idx, Content and CyclicTaskIdx are copied onto the ENI SyncUnit,
                // which is then stored through UpdateSyncUnit.
                if (item is SyncUnit && newItem is EcEniSlavePdo.SyncUnit)
                {
                    SyncUnit su = item as SyncUnit;
                    EcEniSlavePdo.SyncUnit eniSu = (EcEniSlavePdo.SyncUnit) newItem;
                    eniSu.Idx = su.Idx;
                    eniSu.Content = su.Content;
                    eniSu.CyclicTaskIdx = su.CyclicTaskIdx;
                    return _eniSlave.PdosData.UpdateSyncUnit(eniSu, false);
                }

                if (item is EcEniSlavePdo.SyncUnit && newItem is SyncUnit)
                {
                    EcEniSlavePdo.SyncUnit su = (EcEniSlavePdo.SyncUnit) item;
                    ((SyncUnit) newItem).Idx = su.Idx;
                    ((SyncUnit) newItem).Content = su.Content;
                    ((SyncUnit) newItem).CyclicTaskIdx = su.CyclicTaskIdx;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Remove an existing list item.
            /// </summary>
            /// <param name="list">The object to remove.</param>
            /// <param name="item">The content of the object to remove.</param>
            /// <returns><code>true</code> if the contents of the list has been modified by the call, <code>false</code> otherwise.</returns>
            public bool RemoveListItem(EcListHelper.IItemList list, EcListHelper.IItem item)
            {
                // Only PDO item types are matched here, so a SyncUnit item falls through and
                // returns false.
                if (list is EcEniSlavePdo.ItemListPdo && item is EcEniSlavePdo.Pdo)
                {
                    EcEniSlavePdo.Pdo pdo = item as EcEniSlavePdo.Pdo;
                    return _eniSlave.PdosData.Delete(pdo);
                }

                if (list is PdoItemList && item is Pdo)
                {
                    PdoItemList l = list as PdoItemList;
                    Pdo pdo = item as Pdo;
                    l.RemoveItem(pdo);
                    return true;
                }
                
                return false;
            }

            /// <summary>
            /// Check if a to check is present in a reference list.
            /// </summary>
            /// <param name="item">The object to find.</param>
            /// <param name="itemToCheck">The content of the object to find.</param>
            /// <returns><code>true</code> if a matching object is present, <code>false</code> otherwise.</returns>
            public bool EqualsListItem(EcListHelper.IItem item, EcListHelper.IItem itemToCheck)
            {
                // A null ignore list means every property takes part in the comparison.
                return EcListHelper.PropertiesEquals(item, itemToCheck, null);
            }

            /// <summary>
            /// Update the list items with the content of another list.
            /// </summary>
            /// <param name="items">The update list.</param>
            /// <param name="list">The internal list.</param>
            /// <returns><code>true</code> if the list was updated, <code>false</code> otherwise.</returns>
            public bool UpdateListItems(EcListHelper.IItem[] items, EcListHelper.IItemList list)
            {
                // The ENI SyncUnit list is never reordered here; the call always reports false for
                // it.
                if (list is EcEniSlavePdo.ItemListSyncUnit)
                    return false;

                // The API SyncUnit list is emptied and refilled in the given order.
                if (list is SyncUnitItemList)
                {
                    SyncUnitItemList l = list as SyncUnitItemList;
                    l.ClearItems();
                    l.AddItems(items.Select(item => item as SyncUnit));
                    return true;
                }

                return false;
            }
        }
        #endregion [helper_core]

        #region [resource]
        /// <summary>
        /// Defines a PDO.
        /// </summary>
        public class Pdo : EcListHelper.IItem
        {
            /// <summary>
            /// Holds all contained entries.
            /// </summary>
            private List<PdoEntry> _pdoEntries;

            /// <summary>
            /// Holds all excluded syncmanager ids.
            /// </summary>
            private List<uint> _excludedSm;
            /// <summary>
            /// true if the PDO is fixed and cannot be removed, false otherwise.
            /// </summary>
            private bool _fixed;
            /// <summary>
            /// true if the PDO must not be removed.
            /// </summary>
            private bool? _mandatory;
            /// <summary>
            /// false if the PDO has at least on PDO entry.
            /// </summary>
            private bool? _virtual;
            /// <summary>
            /// The assigned syncmanager. Null when PDO is not assigned.
            /// </summary>
            private uint? _sm;
            /// <summary>
            /// The PDO index, can only be used when PDO is assigned to a SyncManager.
            /// </summary>
            private uint? _su;
            /// <summary>
            /// The index of this PDO.
            /// </summary>
            private uint _index;
            /// <summary>
            /// The name of this PDO.
            /// </summary>
            private string _name;
            /// <summary>
            /// Holds all excluded PDO indices.
            /// </summary>
            private List<uint> _excluded;
            /// <summary>
            /// The total size of the PDO entries.
            /// </summary>
            private uint _bitLen;
            /// <summary>
            /// The direction of this PDO, may be output or input.
            /// </summary>
            private bool _isOutput;
            /// <summary>
            /// true if PDO was defined through functional option "StartupPdoConf self-configuring devices" of MD.
            /// </summary>
            private bool _mdpGenerated;

            /// <summary>
            /// Get or set all PDO entries.
            /// </summary>
            public List<PdoEntry> PdoEntries
            {
                get { return _pdoEntries; }
                set { _pdoEntries = value; }
            }

            /// <summary>
            /// Get or set excluded syncmanager ids.
            /// </summary>
            public List<uint> ExcludedSm
            {
                get { return _excludedSm; }
                set { _excludedSm = value; }
            }

            /// <summary>
            /// Get or set if the PDO is fixed and cannot be removed.
            /// </summary>
            public bool Fixed
            {
                get { return _fixed; }
                set { _fixed = value; }
            }

            /// <summary>
            /// Returns true if the PDO must not be removed.
            /// </summary>
            public bool? Mandatory
            {
                get { return _mandatory; }
                set { _mandatory = value; }
            }

            /// <summary>
            /// Returns false if the PDO has at least on PDO entry.
            /// </summary>
            public bool? Virtual
            {
                get { return _virtual; }
                set { _virtual = value; }
            }

            /// <summary>
            /// Get or set the assigned syncmanager. Null when PDO is not assigned.
            /// </summary>
            public uint? Sm
            {
                get { return _sm; }
                set { _sm = value; }
            }

            /// <summary>
            /// Get or set the PDO index, can only be used when PDO is assigned to a SyncManager.
            /// </summary>
            public uint? Su
            {
                get { return _su; }
                set { _su = value; }
            }

            /// <summary>
            /// Get or set the index of this PDO.
            /// </summary>
            public uint Index
            {
                get { return _index; }
                set { _index = value; }
            }

            /// <summary>
            /// Get or set the name of this PDO.
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// Get or set the excluded indices.
            /// </summary>
            public List<uint> Excluded
            {
                get { return _excluded; }
                set { _excluded = value; }
            }

            /// <summary>
            /// Get or set the total size of the PDO entries.
            /// </summary>
            public uint BitLen
            {
                get { return _bitLen; }
                set { _bitLen = value; }
            }

            /// <summary>
            /// Get or set the direction of this PDO, may be output or input.
            /// </summary>
            public bool IsOutput
            {
                get { return _isOutput; }
                set { _isOutput = value; }
            }

            /// <summary>
            /// True if PDO was defined through functional option "StartupPdoConf self-configuring devices" of MD.
            /// </summary>
            public bool MdpGenerated
            {
                get { return _mdpGenerated; }
                set { _mdpGenerated = value; }
            }


            /// <summary>
            /// Construct a new PDO.
            /// </summary>
            public Pdo()
            {
                PdoEntries = new List<PdoEntry>();
                Excluded = new List<uint>();
                ExcludedSm = new List<uint>();
            }

            /// <summary>
            /// Creates a deep copy of the original PDO. 
            /// </summary>
            /// <returns>Cloned PDO.</returns>
            public Pdo Clone()
            {
                // MemberwiseClone copies all fields shallowly. The entries are then cloned and
                // Excluded is copied, while ExcludedSm still shares its list with the original.
                Pdo clonedPdo = (Pdo) MemberwiseClone();
                clonedPdo.PdoEntries = PdoEntries.Select(pdoEntry => pdoEntry.Clone()).ToList();
                clonedPdo.Excluded = Excluded.ToList();
                return clonedPdo;
            }

            /// <summary>
            /// String representation of this object used in combo box lists, also used for compare during list update.
            /// The caption of a combo box is a single line of text.
            /// </summary>
            /// <returns>the string representation in form '[Index]iii(Name)'</returns>
            public string ToListItem()
            {
                // IsOutput selects the RxPdo postfix, and an input PDO gets the TxPdo postfix.
                return string.Format(AppStrings.ResourceStrings.PdoFormatToListItem(), Index, IsOutput ? AppStrings.ResourceStrings.ListItempostfixRxPdo() : AppStrings.ResourceStrings.ListItempostfixTxPdo());
            }

            /// <summary>
            /// Fills a hash value representing this object. The hash value is used to check if an object item has been
            /// modified. This function need to combine all properties of an item that can be modified.
            /// </summary>
            /// <returns>hash value</returns>
            public int ToHashItem()
            {
                // The hash covers every editable property joined into one string. List values are
                // appended without separators, so Excluded {1, 23} and {12, 3} both contribute
                // "123".
                return (AppStrings.ResourceStrings.FormatEmpty() + PdoEntries.Aggregate(AppStrings.ResourceStrings.FormatEmpty(), (current, entry) => current + entry.ToHashItem()) +
                       (ExcludedSm == null ? AppStrings.ResourceStrings.FormatEmpty() : ExcludedSm.Aggregate(AppStrings.ResourceStrings.FormatEmpty(), (current, entry) => current + entry)) +
                       (Fixed).ToString() +
                       (Mandatory == null ? AppStrings.ResourceStrings.FormatEmpty() : Mandatory.ToString()) +
                       (Virtual == null ? AppStrings.ResourceStrings.FormatEmpty() : Virtual.ToString()) +
                       (Sm == null ? AppStrings.ResourceStrings.FormatEmpty() : Sm.ToString()) +
                       (Su == null ? AppStrings.ResourceStrings.FormatEmpty() : Su.ToString()) +
                       (Index) +
                       (string.IsNullOrEmpty(Name) ? AppStrings.ResourceStrings.FormatEmpty() : Name) +
                       (Excluded == null ? AppStrings.ResourceStrings.FormatEmpty() : (Excluded.Aggregate(AppStrings.ResourceStrings.FormatEmpty(), (current, entry) => current + entry))) +
                       (BitLen) +
                       (IsOutput).ToString() +
                       (MdpGenerated).ToString()
                       ).GetHashCode();
            }

            /// <summary>
            /// String representation of this object used in view controls, diagnostics and log messages.
            /// </summary>
            /// <returns>the string representation in form '[Index]name'</returns>
            public override string ToString()
            {
                return string.Format(AppStrings.ResourceStrings.PdoFormatToString(), Index, Name ?? AppStrings.ResourceStrings.FormatNoName());
            }
        }

        /// <summary>
        /// Defines a PDO entry.
        /// </summary>
        public class PdoEntry : EcListHelper.IItem
        {
            /// <summary>
            /// Holds the name of the current PDO entry.
            /// </summary>
            private string _name;
            /// <summary>
            /// Holds the custom process variable name of the current PDO entry.
            /// </summary>
            private string _customProcessVariableName;
            /// <summary>
            /// Holds the index of the current PDO entry.
            /// </summary>
            private uint _index;
            /// <summary>
            /// Holds the subidex of the current PDO entry.
            /// </summary>
            private uint? _subindex;
            /// <summary>
            /// Holds the total size of the current PDO entry.
            /// </summary>
            private uint _bitLen;
            /// <summary>
            /// Holds the comment of the current PDO entry.
            /// </summary>
            private string _comment;
            /// <summary>
            /// Holds the data type of the current PDO entry.
            /// </summary>
            private string _datatype;
            /// <summary>
            /// Holds the data swap type of the current PDO entry.
            /// </summary>
            private ESwapDataType _swapData;
            /// <summary>
            /// Holds the variable buffer for process data value in EC Engine Studio.
            /// </summary>
            private string _rootVarName;
            /// <summary>
            /// Holds the sorting order for PDOs with the same link ID (allows to swap automatically).
            /// </summary>
            private uint _sortingOrder;

            /// <summary>
            /// Get or set the name of the current PDO entry.
            /// </summary>
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            /// <summary>
            /// Get or set the custom process variable name of the current PDO entry.
            /// </summary>
            public string CustomProcessVariableName
            {
                get { return _customProcessVariableName; }
                set { _customProcessVariableName = value; }
            }

            /// <summary>
            /// Get or set the index of the current PDO entry.
            /// </summary>
            public uint Index
            {
                get { return _index; }
                set { _index = value; }
            }

            /// <summary>
            /// Get or set the subidex of the current PDO entry.
            /// </summary>
            public uint? Subindex
            {
                get { return _subindex; }
                set { _subindex = value; }
            }

            /// <summary>
            /// Get or set the total size of the current PDO entry.
            /// </summary>
            public uint BitLen
            {
                get { return _bitLen; }
                set { _bitLen = value; }
            }

            /// <summary>
            /// Get or set the comment of the current PDO entry.
            /// </summary>
            public string Comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            /// <summary>
            /// Get or set the data type of the current PDO entry.
            /// </summary>
            public string Datatype
            {
                get { return _datatype; }
                set { _datatype = value; }
            }

            /// <summary>
            /// Get or set the data swap type of the current PDO entry.
            /// </summary>
            public ESwapDataType SwapData
            {
                get { return _swapData; }
                set { _swapData = value; }
            }

            /// <summary>
            /// Get or set the variable buffer for process data value in EC Engine Studio.
            /// </summary>
            public string RootVarName
            {
                get { return _rootVarName; }
                set { _rootVarName = value; }
            }

            /// <summary>
            /// Get or set the sorting order for PDOs with the same link ID (allows to swap automatically).
            /// </summary>
            public uint SortingOrder
            {
                get { return _sortingOrder; }
                set { _sortingOrder = value; }
            }

            /// <summary>
            /// Creates a deep copy of the original PDO entry. 
            /// </summary>
            /// <returns>Cloned PDO entry.</returns>
            public PdoEntry Clone()
            {
                // All fields are strings, numbers or an enum, so a memberwise copy is enough for a
                // full copy.
                return (PdoEntry)MemberwiseClone();
            }

            /// <summary>
            /// String representation of this object used in combo box lists, also used for compare during list update.
            /// The caption of a combo box is a single line of text.
            /// </summary>
            /// <returns>the string representation in form '[Index:Subindex]iii'</returns>
            public string ToListItem()
            {
                return string.Format(AppStrings.ResourceStrings.PdoEntryFormatToListItem(), Index, Subindex ?? 0);
            }

            /// <summary>
            /// Fills a hash value representing this object. The hash value is used to check if an object item has been
            /// modified. This function need to combine all properties of an item that can be modified.
            /// </summary>
            /// <returns>hash value</returns>
            public int ToHashItem()
            {
                // A null Subindex hashes as uint.MaxValue, so it stays distinct from 0 here, while
                // ToListItem and ToString show a null Subindex as 0.
                return (AppStrings.ResourceStrings.FormatEmpty() + (string.IsNullOrEmpty(Name) ? AppStrings.ResourceStrings.FormatEmpty() : Name) + (string.IsNullOrEmpty(CustomProcessVariableName) ? AppStrings.ResourceStrings.FormatEmpty() : CustomProcessVariableName) +
                       (Index) + (Subindex ?? uint.MaxValue) + (BitLen) + (string.IsNullOrEmpty(Comment) ? AppStrings.ResourceStrings.FormatEmpty() : Comment) +
                       (Datatype) + (SwapData) + (string.IsNullOrEmpty(RootVarName) ? AppStrings.ResourceStrings.FormatEmpty() : RootVarName) + (SortingOrder)).GetHashCode();
            }

            /// <summary>
            /// String representation of this object used in view controls, diagnostics and log messages.
            /// </summary>
            /// <returns>the string representation in form '[Index:Subindex]name'</returns>
            public override string ToString()
            {
                return string.Format(AppStrings.ResourceStrings.PdoEntryFormatToString(), Index, Subindex ?? 0, Name ?? AppStrings.ResourceStrings.FormatNoName());
            }
        }

        /// <summary>
        /// SyncManager configuration of a slave.
        /// </summary>
        public class SyncManager
        {
            /// <summary>
            /// Holds the type of the current SyncManager.
            /// </summary>
            private ESyncManagerType _type;
            /// <summary>
            /// Holds the default size of the current SyncManager.
            /// </summary>
            private uint? _defaultSize;
            /// <summary>
            /// Holds the minimum size of the current SyncManager.
            /// </summary>
            private uint? _minSize;
            /// <summary>
            /// Holds the maximum size of the current SyncManager.
            /// </summary>
            private uint? _maxSize;

            /// <summary>
            /// Get or set the type of the current SyncManager.
            /// </summary>
            public ESyncManagerType Type
            {
                get { return _type; }
                set { _type = value; }
            }

            /// <summary>
            /// Get or set the default size of the current SyncManager.
            /// </summary>
            public uint? DefaultSize
            {
                get { return _defaultSize; }
                set { _defaultSize = value; }
            }

            /// <summary>
            /// Get or set the minimum size of the current SyncManager.
            /// </summary>
            public uint? MinSize
            {
                get { return _minSize; }
                set { _minSize = value; }
            }

            /// <summary>
            /// Get or set the maximum size of the current SyncManager.
            /// </summary>
            public uint? MaxSize
            {
                get { return _maxSize; }
                set { _maxSize = value; }
            }
        }

        /// <summary>
        /// Defines a cyclic task with I/O assignment.
        /// </summary>
        public class SyncUnit : EcListHelper.IItem
        {
            /// <summary>
            /// Holds the index of the current SyncUnit.
            /// </summary>
            private int _idx;
            /// <summary>
            /// Holds the comment of the current SyncUnit.
            /// </summary>
            private string _content;
            /// <summary>
            /// Holds the index of the associated cyclic task the current SyncUnit.
            /// </summary>
            private uint _cyclicTaskIdx;

            /// <summary>
            /// Get or set the index of the current SyncUnit.
            /// </summary>
            public int Idx
            {
                get { return _idx; }
                set { _idx = value; }
            }

            /// <summary>
            /// Get or set the comment of the current SyncUnit.
            /// </summary>
            public string Content
            {
                get { return _content; }
                set { _content = value; }
            }

            /// <summary>
            /// Get or set the index of the associated cyclic task the current SyncUnit.
            /// </summary>
            public uint CyclicTaskIdx
            {
                get { return _cyclicTaskIdx; }
                set { _cyclicTaskIdx = value; }
            }

            /// <summary>
            /// String representation of this object used in combo box lists, also used for compare during list update.
            /// The caption of a combo box is a single line of text.
            /// </summary>
            /// <returns>the string representation in form '[Idx]'</returns>
            public string ToListItem()
            {
                return string.Format(AppStrings.ResourceStrings.SyncUnitFormatToListItem(), Idx);
            }

            /// <summary>
            /// Fills a hash value representing this object. The hash value is used to check if an object item has been
            /// modified. This function need to combine all properties of an item that can be modified.
            /// </summary>
            /// <returns>hash value</returns>
            public int ToHashItem()
            {
                // Idx and CyclicTaskIdx are joined without a separator, so Idx 1 with task 23 and
                // Idx 12 with task 3 give the same text.
                return (AppStrings.ResourceStrings.FormatEmpty() + (Idx) + (CyclicTaskIdx) + (string.IsNullOrEmpty(Content) ? AppStrings.ResourceStrings.FormatEmpty() : (Content))).GetHashCode();
            }
        }

        /// <summary>
        /// FMMU configuration of a slave.
        /// </summary>
        public class Fmmu
        {
            /// <summary>
            /// Holds the type of the current FMMU.
            /// </summary>
            private EFmmuType _type;
            /// <summary>
            /// Holds the syncmanager id of the current FMMU.
            /// </summary>
            private uint? _sm;
            /// <summary>
            /// Holds the pdo id of the current FMMU.
            /// </summary>
            private uint? _su;

            /// <summary>
            /// Get or set the type of the current FMMU.
            /// </summary>
            public EFmmuType Type
            {
                get { return _type; }
                set { _type = value; }
            }

            /// <summary>
            /// Get or set the syncmanager id of the current FMMU.
            /// </summary>
            public uint? Sm
            {
                get { return _sm; }
                set { _sm = value; }
            }

            /// <summary>
            /// Get or set the pdo id of the current FMMU.
            /// </summary>
            public uint? Su
            {
                get { return _su; }
                set { _su = value; }
            }
        }


        /// <summary>
        /// All data swap type definitions in EC-Engineer.
        /// </summary>
        public enum ESwapDataType
        {
            /// <summary>
            /// Do not swap data.
            /// </summary>
            ENoSwap,
            /// <summary>
            /// Swap high byte with low byte.
            /// </summary>
            ESwapHbLb,
            /// <summary>
            /// Swap high word with low word.
            /// </summary>
            ESwapHwLw,
            /// <summary>
            /// Swap both.
            /// </summary>
            ESwapBoth,
        }

        /// <summary>
        /// Available SyncManager types.
        /// </summary>
        public enum ESyncManagerType
        {
            /// <summary>
            /// Undefined
            /// </summary>
            EUndefined,
            /// <summary>
            /// MBoxOut
            /// </summary>
            EMboxOut,
            /// <summary>
            /// MBoxIn
            /// </summary>
            EMboxIn,
            /// <summary>
            /// Outputs
            /// </summary>
            EOutputs,
            /// <summary>
            /// Inputs
            /// </summary>
            EInputs
        }

        /// <summary>
        /// All fmmu type definitions in EC-Engineer.
        /// </summary>
        public enum EFmmuType
        {
            /// <summary>
            /// Undefined
            /// </summary>
            EUndefined,
            /// <summary>
            /// Outputs
            /// </summary>
            EOutputs,
            /// <summary>
            /// Inputs
            /// </summary>
            EInputs,
            /// <summary>
            /// MBoxstate
            /// </summary>
            EMboxstate
        }
        #endregion [resource];
    }
}
