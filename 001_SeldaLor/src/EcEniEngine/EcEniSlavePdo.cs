/*
 * Connects a slave's PDO configuration to the editor. Create wraps the slave's groups and section
 * rules as SyncManager and Fmmu objects, and Read wraps its process-variable definitions and
 * templates as Pdo, PdoEntry and SyncUnit objects. Create must run before Read, because Read fills
 * the PDO and sync-unit snapshots that lookups, moves and assignment changes rely on. Add, Delete,
 * Write, the move methods and ChangeAssignment change the slave's definition lists directly, not
 * those snapshots. Most of them then ask the ENI document to update its dependencies unless the
 * caller skips that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using App.Engine.Codec;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
   /// <summary>Specific methods for the EcEniSlavePdo representation in editor.</summary>
   public partial class EcEniSlavePdo
   {
      /// <summary>
      /// The slave whose context supplies every list this class reads or changes; it is set once in
      /// the constructor.
      /// </summary>
      private EcEniSlave _slave;

      /// <summary>Property Slave.</summary>
      public EcEniSlave Slave
      {
         get { return _slave; }
         private set { _slave = value; }
      }

      /// <summary>Read-only list of OutputPdos and InputPdos.</summary>
      public ReadOnlyCollection<Pdo> Pdos
      {
         // Builds a new list on each call, inputs first and then outputs, so the result reflects
         // the snapshots taken by the last Read or setter call rather than the live definition
         // lists.
         get
         {
            var pl = new List<Pdo>();
            pl.AddRange(InputPdos);
            pl.AddRange(OutputPdos);

            return pl.AsReadOnly();
         }
      }

      ReadOnlyCollection<Pdo> _inputPdos;
      /// <summary>Read-only list of all InputPdos.</summary>
      public ReadOnlyCollection<Pdo> InputPdos
      {
         get => _inputPdos;
         set => _inputPdos = value;
      }

      ReadOnlyCollection<Pdo> _outputPdos;
      /// <summary>Read-only list of all OutputPdos.</summary>
      public ReadOnlyCollection<Pdo> OutputPdos
      {
         get => _outputPdos;
         set => _outputPdos = value;
      }

      ReadOnlyCollection<SyncManager> _syncManagers;
      /// <summary>Read access to SyncManagers</summary>
      public ReadOnlyCollection<SyncManager> SyncManagers
      {
         get => _syncManagers;
         set => _syncManagers = value;
      }

      ReadOnlyCollection<SyncUnit> _syncUnits;
      /// <summary>Read access to SyncUnits</summary>
      public ReadOnlyCollection<SyncUnit> SyncUnits
      {
         get => _syncUnits;
         set => _syncUnits = value;
      }

      ReadOnlyCollection<Fmmu> _fmmus;
      /// <summary>Read access to Fmmus</summary>
      public ReadOnlyCollection<Fmmu> Fmmus
      {
         get => _fmmus;
         set => _fmmus = value;
      }

      /// <summary>Constructor.</summary>
      private EcEniSlavePdo(EcEniSlave slave)
      {
         Slave = slave;

         // Both snapshots wrap the same empty list, so until Read replaces them every lookup finds
         // nothing and no exception is raised.
         var pdoList = new List<Pdo>();
         _inputPdos = pdoList.AsReadOnly();
         _outputPdos = pdoList.AsReadOnly();

         // Empty collections rather than null let callers enumerate these before Create or Read
         // has filled them.
         _syncManagers = new List<SyncManager>().AsReadOnly();
         _syncUnits = new List<SyncUnit>().AsReadOnly();
         _fmmus = new List<Fmmu>().AsReadOnly();
      }

      /// <summary>return an instance of EcEniSlavePdo for this slave</summary>
      public static EcEniSlavePdo Create(EcEniSlave slave)
      {
         // When the assertion call returns true, no instance is built and null is returned.
         if (Logger.InternalError.AssertArgument(slave != null, "invalid slave")) return null;

         var pdo = new EcEniSlavePdo(slave);

         // One SyncManager is built per group, in order, so a position in SyncManagers is the same
         // number that GetSyncManagersOfPdo returns and GetFmmuType looks up.
         if (slave.GetSlaveContext().EsiInfo.Groups != null)
         {
            var syncManagers = new List<SyncManager>();
            foreach (var _syncManagers in slave.GetSlaveContext().EsiInfo.Groups)
            {
               var syncManager = new SyncManager()
               {
                  Type = (ESyncManagerType)_syncManagers.Usage,
                  DefaultSize = _syncManagers.Length,
                  MinSize = _syncManagers.PhysicalStartAddress,
                  MaxSize = _syncManagers.LogicalStartAddress,
                  Virtual = _syncManagers.IsFixed,
                  StartAddress = _syncManagers.Size
               };
               syncManagers.Add(syncManager);
            }
            pdo.SyncManagers = syncManagers.AsReadOnly();
         }

         // One Fmmu is built per section rule; a null section list leaves Fmmus empty.
         if (slave.GetSlaveContext().EsiInfo.Sections != null)
         {
            var fmmus = new List<Fmmu>();
            foreach (var _fmmus in slave.GetSlaveContext().EsiInfo.Sections)
            {
               var fmmu = new Fmmu()
               {
                  Type = GetFmmuType(slave.GetSlaveContext().EsiInfo, _fmmus),
                  Sm = _fmmus.TargetId,
                  Su = _fmmus.Limit
               };
               fmmus.Add(fmmu);
            }
            pdo.Fmmus = fmmus.AsReadOnly();
         }

         return pdo;
      }

      /// <summary>
      /// The type of an FMMU, from the sync manager it maps: the output and input sync managers
      /// give outputs and inputs, the mailbox-in sync manager the mailbox state.
      /// </summary>
      private static EFmmuType GetFmmuType(EsiSlaveInfo esiInfo, SectionRule fmmu)
      {
         // Yields EUndefined when the rule has no target, the slave has no groups, or the target
         // is past the end. For example, a target of 3 with three groups falls outside the range.
         if (!fmmu.TargetId.HasValue || esiInfo.Groups == null || fmmu.TargetId.Value >= (uint)esiInfo.Groups.Count)
            return EFmmuType.EUndefined;

         // Example: target 2 whose group Usage is 3 casts to EOutputs and gives an EFmmuType of
         // EOutputs. An EMboxOut group falls to the default case.
         switch ((ESyncManagerType)esiInfo.Groups[(int)fmmu.TargetId.Value].Usage)
         {
            case ESyncManagerType.EOutputs:
               return EFmmuType.EOutputs;
            case ESyncManagerType.EInputs:
               return EFmmuType.EInputs;
            case ESyncManagerType.EMboxIn:
               return EFmmuType.EMboxstate;
            default:
               return EFmmuType.EUndefined;
         }
      }

      /// <summary>Read Input- and OutputPdos.</summary>
      public void Read()
      {
         // Output PDOs come from the configuration's RxPdos and input PDOs from its TxPdos (see
         // GetPdos).
         InputPdos = GetPdos(false);
         OutputPdos = GetPdos(true);

         if (Slave.GetSlaveContext().EsiInfo.Templates != null)
         {
            var syncUnits = new List<SyncUnit>();
            // Idx comes from IndexOf, which finds the first equal entry, so a template listed
            // twice gets the index of its first occurrence for both units.
            foreach (var _syncUnits in Slave.GetSlaveContext().EsiInfo.Templates)
            {
               var syncUnit = new SyncUnit()
               {
                  Idx = Slave.GetSlaveContext().EsiInfo.Templates.IndexOf(_syncUnits)
               };
               syncUnit.SetEcSyncUnitObject(_syncUnits);
               syncUnit.Content = _syncUnits.Value;
               syncUnit.CyclicTaskIdx = _syncUnits.BitLength;
               syncUnits.Add(syncUnit);
            }
            SyncUnits = syncUnits.AsReadOnly();
         }
      }

      /// <summary>Find pdo by index.</summary>
      public Pdo FindPdo(uint pdoIndex, bool isOutput)
      {
         // Searches only the snapshot from the last Read; the first PDO with a matching index
         // wins.
         return (isOutput ? OutputPdos : InputPdos).FirstOrDefault(pdo => pdo.Index == pdoIndex);
      }

      /// <summary>
      /// Matches by reference to the underlying definition object, not by index.
      /// </summary>
      internal Pdo FindPdoByObject(ProcessVariable pdoObject, bool isOutput)
      {
         return (isOutput ? OutputPdos : InputPdos).FirstOrDefault(pdo => pdo.GetEcPdoObject() == pdoObject);
      }

      /// <summary>
      /// A reference match on the entry object is tried first. If none is found, the first entry
      /// with the same index and subindex is used, so a rebuilt VariableElement with the same
      /// address still resolves.
      /// </summary>
      internal PdoEntry FindPdoEntryByObject(ProcessVariable pdoObject, VariableElement pdoEntryObject, bool isOutput)
      {
         var pdo = FindPdoByObject(pdoObject, isOutput);
         if (pdo == null) return null;

         foreach (var entry in pdo.PdoEntries)
         {
            if (entry.GetEcPdoEntryObject() == pdoEntryObject)
               return entry;
         }

         foreach (var entry in pdo.PdoEntries)
         {
            if (entry.Index == pdoEntryObject.Index && entry.Subindex == pdoEntryObject.SubIndex)
               return entry;
         }

         return null;
      }

      /// <summary>Check if selected PDO is of type output.</summary>
      public bool IsOutputPdo(Pdo pdo)
      {
         // With a definition object, the answer comes from its Kind (Second means output). Without
         // one, it is true only if this exact Pdo instance is in the output snapshot.
         if (pdo.GetEcPdoObject() != null)
         {
            return pdo.GetEcPdoObject().Kind == Region.Second;
         }
         else
         {
            foreach (var op in OutputPdos)
            {
               if (op == pdo)
                  return true;
            }
         }
         return false;
      }

      /// <summary>Check if selected PDO may use sync managers.</summary>
      public List<uint> GetSyncManagersOfPdo(Pdo pdo)
      {
         // sma counts the position in SyncManagers and is read by the Used closure, so Used(ex) is
         // true while ex differs from the current position.
         uint sma = 0;
         bool Used(uint ex) => sma != ex;
         // Example: groups typed MboxOut, MboxIn, Outputs, Inputs and an output PDO with
         // ExcludedSm empty give [2]. With ExcludedSm [2] the result is empty.
         var smType = IsOutputPdo(pdo) ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs;
         var syncManagerIdx = new List<uint>();
         foreach (var smi in SyncManagers)
         {
            //check usable
            if (smi != null && smi.Type == smType)
            {
               // All is true for an empty exclusion list, so with no exclusions every matching
               // position is returned.
               if (pdo.ExcludedSm.All(Used)) //check not excluded
               {
                  syncManagerIdx.Add(sma);
               }
            }
            //check used
            sma++;
         }

         return syncManagerIdx;
      }

      private ReadOnlyCollection<Pdo> GetPdos(bool isOutput)
      {
         var pdos = new List<Pdo>();

         // A null definition list yields an empty snapshot, not null.
         var pdoObjects = isOutput ? Slave.GetSlaveContext().Configuration.RxPdos : Slave.GetSlaveContext().Configuration.TxPdos;
         if (pdoObjects == null)
            return pdos.AsReadOnly();

         foreach (var pdoObject in pdoObjects)
         {
            var pdo = EcEniSlavePdo.CreatePdo(pdoObject, isOutput);
            pdos.Add(pdo);
         }

         return pdos.AsReadOnly();
      }

      /// <summary>Add new PDO.</summary>
      public bool Add(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool isOutput, bool skipUpdateDependencies = false)
      {
         // Region Second marks an output definition and First an input, which is what IsOutputPdo
         // and CreatePdo read back.
         var pdoObject = new ProcessVariable(isOutput ? Region.Second : Region.First);

         if (pdo.Sm != null && Slave.GetSlaveContext().EsiInfo.Sections != null)
         {
            // When the slave has section rules and the PDO names a sync manager, the limit found
            // for that index is stored as MaxCount. A null result leaves MaxCount unset.
            var smIndex = Slave.GetSlaveContext().EsiInfo.FindRuleLimit(pdo.Sm.Value);
            if (smIndex != null)
               pdoObject.MaxCount = (int?)smIndex;
         }

         pdo.EcPdoObject = pdoObject;

         var pdoList = isOutput ? Slave.GetSlaveContext().Configuration.RxPdos : Slave.GetSlaveContext().Configuration.TxPdos;

         // When the configuration is in use or the slave supports EMdp, the new definition goes to
         // the ESI Shapes or Markers list instead of the configuration's Rx or Tx list.
         if (Slave.GetSlaveContext().Configuration.IsUsed() || Slave.IsSupported(EcEniSlave.EFeature.EMdp))
         {
            pdoList = isOutput ? Slave.GetSlaveContext().EsiInfo.Shapes : Slave.GetSlaveContext().EsiInfo.Markers;
         }

         pdoList.Add(pdo.GetEcPdoObject());

         // The remaining fields, exclusions and entries are copied by Write, whose result is
         // returned. The definition stays in the list even when Write returns false.
         if (Write(pdo, excluded, pdoEntries, skipUpdateDependencies))
            return true;

         return false;
      }

      /// <summary>Delete pdo.</summary>
      public bool Delete(Pdo pdo)
      {
         // The target list is chosen the same way as in Add, so a PDO is deleted from the list Add
         // would have put it in.
         var pdoList = IsOutputPdo(pdo) ? Slave.GetSlaveContext().Configuration.RxPdos : Slave.GetSlaveContext().Configuration.TxPdos;

         if (Slave.GetSlaveContext().Configuration.IsUsed() || Slave.IsSupported(EcEniSlave.EFeature.EMdp))
         {
            pdoList = IsOutputPdo(pdo) ? Slave.GetSlaveContext().EsiInfo.Shapes : Slave.GetSlaveContext().EsiInfo.Markers;
         }

         // Matches on Sequence against the PDO index, and only the first match is removed. If
         // nothing matches, false is returned and dependencies are not updated.
         var pdoObject = pdoList.FirstOrDefault(item => item.Sequence == pdo.Index);
         if (pdoObject == null)
            return false;

         pdoList.Remove(pdoObject);

         Slave.GetEniDocument().UpdateDependencies();
         return true;
      }

      /// <summary>Write changed pdo.</summary>
      public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
      {
         // A PDO never bound to a definition object cannot be written and returns false before
         // anything changes.
         if (pdo.GetEcPdoObject() == null)
            return false;

         var pdoObject = pdo.GetEcPdoObject();

         pdoObject.IsEnabled = pdo.Fixed;
         pdoObject.RequiredFlag = pdo.Mandatory;
         pdoObject.ProhibitedFlag = pdo.Virtual;
         pdoObject.Sequence = pdo.Index;
         pdoObject.Text = pdo.Name;
         pdoObject.MinValue = pdo.Sm;
         pdoObject.MaxValue = pdo.Su;

         // A null exclusion list leaves the stored children as they are. An empty list clears
         // them.
         if (excluded != null && pdoObject.Children != null)
         {
            pdoObject.Children.Clear();
            foreach (var ex in excluded)
            {
               var obj = new Point();
               obj.Value = ex;
               pdoObject.Children.Add(obj);
            }
         }

         if (pdoObject.Items != null && pdoEntries != null)
         {
            // Entries replace the stored items completely and in the given order. An existing
            // element is reused, so its fields not assigned below (such as slot dependencies) keep
            // their values.
            pdoObject.Items.Clear();
            foreach (var pe in pdoEntries)
            {
               var obj = pe.GetEcPdoEntryObject() == null ? new VariableElement() : pe.GetEcPdoEntryObject();

               obj.Name = pe.Name;
               obj.CustomProcessVariableName = pe.CustomProcessVariableName;
               obj.Index = pe.Index;
               // Example: an element with no subindex and an entry subindex of 0 stays null when
               // the entry has no data type, but becomes 0 when a data type is set.
               if (obj.SubIndex == null && pe.Subindex == 0)
               {
                  obj.SubIndex = pe.Datatype == null ? null : pe.Subindex; // take care because currently the subindex must be <nil> for DataType
               }
               else
               {
                  obj.SubIndex = pe.Subindex;
               }
               obj.BitLength = pe.BitLen;
               obj.DataType = pe.Datatype;
               // The swap value is cast straight across, so ESwapDataType and Alignment must share
               // numeric values.
               obj.SwapData = (Alignment)pe.SwapData;
               obj.Comment = string.IsNullOrEmpty(pe.Comment) ? null : pe.Comment;
               obj.RootVarName = pe.RootVarName;
               obj.SortingOrder = pe.SortingOrder;
               obj.Fixed = pe.Fixed;
               obj.EnabledForExport = pe.EnabledForExport;
               obj.IsInWatchlist = pe.IsInWatchlist;
               pdoObject.Items.Add(obj);
            }

            // Compared against the entries the Pdo still holds, so only a change in entry count
            // touches this. Going to zero entries sets ProhibitedFlag unless ProhibitedFlag is
            // already true. Going to a non-zero count clears it when it was true.
            if (pdo.PdoEntries.Count != pdoEntries.Count)
            {
               if (pdoEntries.Count == 0)
               {
                  if ((pdoObject.ProhibitedFlag == null) || !pdoObject.ProhibitedFlag.Value) // workaround for an eni with explicit empty pdos
                     pdoObject.ProhibitedFlag = true;
               }
               else if ((pdoObject.ProhibitedFlag != null) && pdoObject.ProhibitedFlag.Value)
               {
                  pdoObject.ProhibitedFlag = (bool?)null;
               }
            }
         }

         // The weight must be recomputed first, because RefreshSmPdoAssignment skips a definition
         // whose weight is 0.
         pdoObject.RecomputeWeight();
         RefreshSmPdoAssignment(pdoObject);

         if (!skipUpdateDependencies)
            Slave.GetEniDocument().UpdateDependencies();

         return true;
      }

      /// <summary>Write multiple pdos.</summary>
      public bool WritePdos(List<Pdo> pdoList, Dictionary<Pdo, List<uint>> pdoExcluded, Dictionary<Pdo, List<PdoEntry>> pdoEntries, bool isOutput)
      {
         // PDOs without a definition object are new and go through Add. PDOs that already have one
         // are updated in place through Write.
         var mappingPdos = pdoList.Where(pdo => pdo.GetEcPdoObject() == null).ToList(); // keep manually added pdos
         var readIoMapPdos = pdoList.Where(pdo => pdo.GetEcPdoObject() != null).ToList(); // write read-only pdos

         // remove all existing pdos if not reused
         foreach (var oldPdo in isOutput ? OutputPdos : InputPdos)
         {
            // An old PDO is deleted when a new PDO takes its index or when nothing in pdoList
            // matches it. A match requires the same IsOutput on both sides. The loop walks the snapshot
            // from the last Read, so removals from the definition list do not alter it.
            if (mappingPdos.Any(pdo => pdo.Index == oldPdo.Index && pdo.IsOutput == oldPdo.IsOutput)
                || !pdoList.Any(pdo => pdo.Index == oldPdo.Index && pdo.IsOutput == oldPdo.IsOutput))
            {
               if (!Delete(oldPdo))
                  return false;
            }
         }
         // A notification follows each of the three phases (delete, add, write) so views can
         // refresh in between.
         Slave.GetEniDocument().SendSlaveUpdateNotification(false);

         foreach (var mPdo in mappingPdos)
         {
            // Pdos is built from the snapshot of the last Read, so PDOs added earlier in this loop
            // are not seen. The check only rejects a new PDO when both it and the existing one are
            // outputs.
            if (Pdos.Any(pdo => pdo.Index == mPdo.Index && pdo.IsOutput && mPdo.IsOutput))
            {
               return false; // cannot add multiple pdos with the same index
            }

            List<uint> excluded = null;
            if (pdoExcluded != null && pdoExcluded.ContainsKey(mPdo))
            {
               excluded = pdoExcluded[mPdo];
            }

            List<PdoEntry> entries = null;
            if (pdoEntries != null && pdoEntries.ContainsKey(mPdo))
            {
               entries = pdoEntries[mPdo];
            }

            // Any failed add stops the whole batch with false, leaving earlier deletions and
            // additions in place.
            if (!Add(mPdo, excluded, entries, isOutput))
            {
               return false;
            }
         }
         Slave.GetEniDocument().SendSlaveUpdateNotification(false);

         foreach (var rPdo in readIoMapPdos)
         {
            List<uint> excluded = null;
            if (pdoExcluded != null && pdoExcluded.ContainsKey(rPdo))
            {
               excluded = pdoExcluded[rPdo];
            }

            List<PdoEntry> entries = null;
            if (pdoEntries != null && pdoEntries.ContainsKey(rPdo))
            {
               entries = pdoEntries[rPdo];
            }

            // Dependencies are updated on every write here, unlike the batch's add phase, which
            // uses Add's default.
            if (!Write(rPdo, excluded, entries, false))
            {
               return false;
            }
         }
         Slave.GetEniDocument().SendSlaveUpdateNotification(false);

         return true;
      }

      /// <summary>Clear all pdos.</summary>
      public void ClearPdos(bool isOutput, bool skipUpdateDependencies = false)
      {
         // Always clears the ESI Shapes or Markers list, whatever list Add would have chosen.
         var pdoList = isOutput ? Slave.GetSlaveContext().EsiInfo.Shapes : Slave.GetSlaveContext().EsiInfo.Markers;

         pdoList.Clear();

         if (!skipUpdateDependencies)
            Slave.GetEniDocument().UpdateDependencies();
      }

      /// <summary>Try assignment of pdo or change assignment of pdo.</summary>
      public bool ChangeAssignment(Pdo pdo, uint? syncManager, bool tryOnly = false)
      {
         // A trial answers whether a real call would change anything. With a target, it is true
         // unless that target is already assigned. Without one, it is true only when some
         // assignment exists.
         if (tryOnly)
         {
            if (syncManager != null)
            {
               if (pdo.GetEcPdoObject().MinValue != null && pdo.GetEcPdoObject().MinValue == syncManager)
                  return false;

               return true;
            }
            else
            {
               if (pdo.GetEcPdoObject().MinValue != null)
                  return true;
            }

            return false;
         }

         if (syncManager != null)
         {
            // Assigning the sync manager that is already set succeeds without touching anything or
            // updating dependencies.
            if (pdo.GetEcPdoObject().MinValue != null && pdo.GetEcPdoObject().MinValue == syncManager)
               return true;

            var isOutput = IsOutputPdo(pdo);

            // remove assignment from other pdos
            pdo.GetEcPdoObject().MinValue = syncManager.Value;
            // Each excluded PDO found in the snapshot is unassigned through the bool overload,
            // which calls back here with a null target. That recursion clears its MinValue and
            // stops one level deep.
            foreach (var ex in pdo.Excluded)
            {
               var exPdo = (isOutput ? OutputPdos : InputPdos).FirstOrDefault(item => item.Index == ex);
               if (exPdo != null)
                  ChangeAssignment(exPdo, false);
            }
            Slave.GetEniDocument().UpdateDependencies();
            return true;
         }

         // Unassigning a PDO that has no assignment succeeds without updating dependencies.
         if (pdo.GetEcPdoObject().MinValue == null)
            return true;

         // remove assignment
         pdo.GetEcPdoObject().MinValue = (uint?)null;
         Slave.GetEniDocument().UpdateDependencies();
         return true;
      }

      /// <summary>Assign or unassign current Pdo to appropriate sync manager.</summary>
      public bool ChangeAssignment(Pdo pdo, bool isAssigned, bool tryOnly = false)
      {
         uint? smIdx = null;
         if (isAssigned)
         {
            // The check uses the snapshot's Sm, not the definition object's current MinValue, so
            // an assignment made since the last Read is not seen here.
            if (pdo.Sm != null) // already assigned
               return false;

            var isOutput = IsOutputPdo(pdo);
            var syncManagers = Slave.GetSlaveContext().EsiInfo.Groups;
            if (syncManagers == null)
               return false;

            // search compatible sync manager
            var smIndex = IndexAllocator.IndexOfUsage(syncManagers, isOutput ? SourceKind.Source3 : SourceKind.Source4);
            // A result of zero or less fails the call, so this path never assigns sync manager 0.
            if (smIndex <= 0)
               return false;

            smIdx = (uint)smIndex;
         }

         // For isAssigned false, smIdx stays null and the call becomes an unassignment.
         return ChangeAssignment(pdo, smIdx, tryOnly);
      }

      /// <summary>Helper function to check pdo's and pdo entry's candidates for moving.</summary>
      public bool MovePdos(IEnumerable<Pdo> pdos, bool isOutput)
      {
         var pdoList = isOutput ? Slave.GetSlaveContext().EsiInfo.Shapes : Slave.GetSlaveContext().EsiInfo.Markers;
         var newList = new List<ProcessVariable>();

         foreach (var pdo in pdos)
         {
            // The list is rebuilt in the order of pdos. Definitions not named in pdos are dropped,
            // and names with no definition are skipped. Example: stored 10, 11, 12 and pdos 12, 10
            // leave 12, 10.
            var pdoObj = pdoList.FirstOrDefault(item => item.Sequence == pdo.Index);
            if (pdoObj != null)
               newList.Add(pdoObj);
         }

         pdoList.Clear();
         pdoList.AddRange(newList);

         // Copying the sync-manager PDO definitions after the reorder keeps that copy in the new
         // order before dependencies are updated.
         Slave.GetSlaveContext().CopySmPdoDefs();
         Slave.GetEniDocument().UpdateDependencies();

         return true;
      }

      /// <summary>Move PDO.</summary>
      public bool MovePdo(Pdo pdo, int step, bool tryOnly = false)
      {
         var list = IsOutputPdo(pdo) ? Slave.GetSlaveContext().EsiInfo.Shapes : Slave.GetSlaveContext().EsiInfo.Markers;
         // A failed or trial move returns before the copy and dependency update, so a trial never
         // changes state.
         if (!MoveItem(list, pdo.GetEcPdoObject(), step, tryOnly))
            return false;

         if (!tryOnly)
         {
            Slave.GetSlaveContext().CopySmPdoDefs();
            Slave.GetEniDocument().UpdateDependencies();
         }

         return true;
      }

      /// <summary>Move PDO Entry.</summary>
      public bool MovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step, bool tryOnly = false)
      {
         // Works on a copy of the entries. The real move is stored through Write with no exclusion
         // list, which keeps the stored children. A trial stops after the move check.
         var pdoEntries = pdo.PdoEntries.ToList();
         return MoveItem(pdoEntries, pdoEntry, step, tryOnly) && (tryOnly || Write(pdo, null, pdoEntries, false));
      }

      /// <summary>
      /// Moves within the caller's list only; nothing is written to the definition.
      /// </summary>
      public bool MovePdoEntry(List<PdoEntry> pdoEntries, PdoEntry pdoEntry, int step, bool tryOnly = false)
      {
         return MoveItem(pdoEntries, pdoEntry, step, tryOnly);
      }

      /// <summary>General implementation of Move method for PDO and PDOEntry.</summary>
      public static bool MoveItem(System.Collections.IList items, object item, int step, bool tryOnly = false)
      {
         // CanMoveItem is given null as its last argument. MoveItem performs the move and reports
         // success.
         if (tryOnly)
         {
            return EcListHelper.CanMoveItem(items, item, step, null);
         }
         else
         {
            return EcListHelper.MoveItem(items, item, step);
         }
      }

      /// <summary>The synchronization unit within the ENI file.</summary>
      public bool UpdateSyncUnit(SyncUnit su, bool skipUpdateDependencies = false)
      {
         // Only the task index is written back, into the template's BitLength. Content is not
         // stored.
         su.GetEcSyncUnitObject().BitLength = su.CyclicTaskIdx;

         if (!skipUpdateDependencies)
            Slave.GetEniDocument().UpdateDependencies();

         return true;
      }

      /// <summary>Helper function to sort PDOs by index.</summary>
      private static int SortPdoByIndex(ProcessVariable pdo1, ProcessVariable pdo2)
      {
         // Orders ascending by Sequence. Example: 12 against 10 gives 1, so 10 sorts first.
         if (pdo1.Sequence > pdo2.Sequence)
            return 1;
         else if (pdo1.Sequence < pdo2.Sequence)
            return -1;
         else
            return 0;
      }

      /// <summary>Sort pdo list.</summary>
      public void Sort(bool isOutput)
      {
         // Sorts the configuration's Rx or Tx list, not the ESI lists that Add may use.
         var pdoList = isOutput ? Slave.GetSlaveContext().Configuration.RxPdos : Slave.GetSlaveContext().Configuration.TxPdos;
         pdoList.Sort(SortPdoByIndex);
      }

      public void EnableUsedSyncManager(Pdo pdo)
      {
         // A PDO without a definition object has nothing to enable and is ignored.
         if (pdo.GetEcPdoObject() == null) return;

         RefreshSmPdoAssignment(pdo.GetEcPdoObject());
      }

      private void RefreshSmPdoAssignment(ProcessVariable pdoObject)
      {
         // Nothing is done for slaves that support EMdp, or that lack the ECoePdoAssign feature.
         if (Slave.IsSupported(EcEniSlave.EFeature.EMdp))
            return;

         if (!Slave.IsSupported(EcEniSlave.EFeature.ECoePdoAssign))
            return;

         // Only an assigned definition with a non-zero weight can enable a sync manager.
         if (pdoObject.Weight == 0 || pdoObject.MinValue == null)
            return;

         int smIdx = (int)pdoObject.MinValue.Value;
         var syncManagers = Slave.GetSlaveContext().EsiInfo.Groups;
         // An index past the group list is ignored. Only a group explicitly disabled is switched
         // on; a null IsEnabled is left as is, and dependencies are updated only on that change.
         if (smIdx < syncManagers.Count) // sync manager exists
         {
            if (syncManagers[smIdx].IsEnabled != null && !syncManagers[smIdx].IsEnabled.Value)
            {
               syncManagers[smIdx].IsEnabled = true;
               Slave.GetEniDocument().UpdateDependencies();
            }
         }
      }

      /// <summary>Helper function to convert PdoDef objects before writing them to ENI file.</summary>
      internal static Pdo CreatePdo(ProcessVariable pdoObject, bool? isOutput = null)
      {
         var pdo = new Pdo()
         {
            EcPdoObject = pdoObject,
            ExcludedSm = pdoObject.Codes,
            Fixed = pdoObject.IsEnabled,
            Mandatory = pdoObject.RequiredFlag,
            Virtual = pdoObject.ProhibitedFlag,
            Sm = pdoObject.MinValue,
            Su = pdoObject.MaxValue,
            Index = pdoObject.Sequence,
            Name = pdoObject.Text
         };

         pdo.Excluded = pdoObject.Children.Select(item => item.Value).ToList();
         pdo.BitLen = pdoObject.Weight;
         // An explicit direction from the caller wins; otherwise the definition's Kind decides,
         // with Second meaning output.
         pdo.IsOutput = isOutput ?? (pdoObject.Kind == Region.Second);
         pdo.MdpGenerated = pdoObject.IsActive;
         pdo.DependOnSlot = pdoObject.IsNegated;
         pdo.DependOnSlotGroup = pdoObject.IsExact;
         // Oversampling is true only when both MinCount and MaxCount are set. Add sets MaxCount
         // alone.
         pdo.Oversampling = pdoObject.MinCount != null && pdoObject.MaxCount != null;

         var pdoEntryList = new List<PdoEntry>();
         // Each element becomes a PdoEntry that keeps a reference to it, so Write can update the
         // same element later and FindPdoEntryByObject can match it.
         foreach (var entryObject in pdoObject.Items)
         {
            var entry = new PdoEntry()
            {
               EcPdoEntryObject = entryObject,
               Name = entryObject.Name,
               CustomProcessVariableName = entryObject.CustomProcessVariableName,
               Index = entryObject.Index,
               Subindex = entryObject.SubIndex,
               BitLen = entryObject.BitLength,
               Comment = entryObject.Comment,
               Datatype = entryObject.DataType,
               RootVarName = entryObject.RootVarName,
               SwapData = (ESwapDataType)entryObject.SwapData,
               SortingOrder = entryObject.SortingOrder,
               DependOnSlot = entryObject.DependOnSlot,
               DependOnSlotGroup = entryObject.DependOnSlotGroup,
               Fixed = entryObject.Fixed,
               EnabledForExport = entryObject.EnabledForExport,
               IsInWatchlist = entryObject.IsInWatchlist
            };
            pdoEntryList.Add(entry);
         }
         pdo.PdoEntries = pdoEntryList;

         return pdo;
      }
   }
}
