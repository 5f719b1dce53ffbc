/*
 * Holds one slave's process data object (PDO) configuration as copies of its description data, and
 * records edits as change-log entries on the slave's device. Create copies the description slave's
 * sync managers into a read-only list; the input and output PDO lists and the sync units stay
 * empty until Read copies them in. The editing methods do not change these lists. Each one logs a
 * change-log entry tagged with the slave's UniqueSlaveId and then, unless told to skip, calls
 * Device.UpdateDependencies(false). Static converters map PDOs and entries between the nested
 * types and EcEniSlavePdo types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
  public class EcSlaveCfgPdo
  {
    /// <summary>
    /// Slave whose description data is read and whose device receives change-log entries; set once
    /// in the constructor.
    /// </summary>
    private readonly EcSlave m_Slave;

    private EcSlaveCfgPdo(EcSlave slave)
    {
      m_Slave = slave;

      // Both PDO properties start as read-only views of one empty list, so every collection
      // property is non-null before Read runs.
      var emptyPdoList = new List<Pdo>();
      InputPdos = emptyPdoList.AsReadOnly();
      OutputPdos = emptyPdoList.AsReadOnly();
      SyncManagers = new List<SyncManager>().AsReadOnly();
      SyncUnits = new List<SyncUnit>().AsReadOnly();
    }

    public static EcSlaveCfgPdo Create(EcSlave slave)
    {
      // If AssertArgument reports a failure for a null slave, Create returns null instead of an
      // instance.
      if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Jj()))
        return null;

      var slaveCfgPdo = new EcSlaveCfgPdo(slave);

      // Without a description slave, SyncManagers keeps the empty list set by the constructor.
      if (slave.GetEniSlave() != null)
      {
        var sms = new List<SyncManager>();
        foreach (var sm in slave.GetEniSlave().PdosData.SyncManagers)
        {
          SyncManager syncManager;
          // The description type is converted to ESyncManagerType by number, so the numeric values
          // of the two enums must match.
          sms.Add(syncManager = new SyncManager {Type = (ESyncManagerType) sm.Type, DefaultSize = sm.DefaultSize, MinSize = sm.MinSize, MaxSize = sm.MaxSize});
        }
        slaveCfgPdo.SyncManagers = sms.AsReadOnly();
      }

      return slaveCfgPdo;
    }

    public void Read()
    {
      // Each list is filled completely before it is published, so the properties never expose a
      // half-filled list.
      var inPdoList = new List<Pdo>();
      Read(false, inPdoList);
      InputPdos = inPdoList.AsReadOnly();

      var outPdoList = new List<Pdo>();
      Read(true, outPdoList);
      OutputPdos = outPdoList.AsReadOnly();

      var sus = new List<SyncUnit>();
      // Like the object lists this leaves the list empty for a missing description slave.
      if (m_Slave.GetEniSlave() != null)
      foreach (var su in m_Slave.GetEniSlave().PdosData.SyncUnits)
      {
        SyncUnit syncUnit;
        sus.Add(syncUnit = new SyncUnit {Content = su.Content, CyclicTaskIdx = su.CyclicTaskIdx});
      }
      SyncUnits = sus.AsReadOnly();
    }

    public ReadOnlyCollection<Pdo> Pdos
    {
      get
      {
        // Builds a new snapshot on every get, with inputs first and then outputs. A later Read
        // does not change a list already returned.
        var track = new List<Pdo>();
        track.AddRange(InputPdos);
        track.AddRange(OutputPdos);
        return track.AsReadOnly();
      }
    }

    public ReadOnlyCollection<Pdo> InputPdos { get; set; }
    public ReadOnlyCollection<Pdo> OutputPdos { get; set; }
    public ReadOnlyCollection<SyncManager> SyncManagers { get; set; }
    public ReadOnlyCollection<SyncUnit> SyncUnits { get; set; }

    /// <summary>
    /// Returns positions in PdosData.SyncManagers whose type matches the PDO's direction, minus the
    /// positions in ExcludedSm. The counter also advances over null slots, so results stay absolute
    /// positions. Example: types [MboxOut, MboxIn, Outputs, Inputs] and an output PDO with empty
    /// ExcludedSm give [2]; with ExcludedSm [2] the result is empty.
    /// </summary>
    public List<uint> GetSyncManagersOfPdo(Pdo pdo)
    {
      var desiredSm = pdo.IsOutput ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs;
      uint idx = 0;
      var ret = new List<uint>();
      foreach (var sm in m_Slave.PdosData.SyncManagers)
      {
        if (sm != null && sm.Type == desiredSm && pdo.ExcludedSm.All(v => v != idx))
          ret.Add(idx);
        idx++;
      }
      return ret;
    }

    /// <summary>
    /// Same scan as GetSyncManagersOfPdo, but without a PDO's exclusions; null slots are skipped
    /// but still counted.
    /// </summary>
    public List<uint> GetSyncManagers(bool forOutput)
    {
      var desiredSm = forOutput ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs;
      uint idx = 0;
      var ret = new List<uint>();
      foreach (var sm in m_Slave.PdosData.SyncManagers)
      {
        if (sm != null && sm.Type == desiredSm)
          ret.Add(idx);
        idx++;
      }
      return ret;
    }

    /// <summary>
    /// Copies each description PDO and its entries into new objects, and Excluded and ExcludedSm
    /// into new lists. Editing the result does not touch the description data. A missing
    /// description slave or a null list leaves the list empty.
    /// </summary>
    private void Read(bool forOutput, List<Pdo> pdos)
    {
      if (m_Slave.GetEniSlave() == null)
        return;
      var eniPdos = forOutput?m_Slave.GetEniSlave().PdosData.OutputPdos:m_Slave.GetEniSlave().PdosData.InputPdos;
      if (eniPdos == null)
        return;

      foreach (var eniPdo in eniPdos)
      {
        Pdo pdoEntry;
        var pdo = pdoEntry = new Pdo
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
          IsOutput = eniPdo.IsOutput
        };
        var pdos_1 = new List<PdoEntry>();
        foreach (var eniPdoEntry in eniPdo.PdoEntries)
        {
          PdoEntry pdoEntry_1;
          pdos_1.Add(pdoEntry_1 = new PdoEntry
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
          });
        }
        pdo.PdoEntries = pdos_1;
        pdos.Add(pdoEntry);
      }
    }

    /// <summary>
    /// Add Pdo
    /// </summary>
    /// <param name="pdo">Pdo</param>
    /// <param name="excluded">Excluded Pdos</param>
    /// <param name="pdoEntries">Pdo entries</param>
    /// <param name="skipUpdateDependencies">Internal use only</param>
    public bool Add(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
    {
      // A null argument keeps the PDO's current list; a non-null one replaces it by reference, so
      // the caller's list becomes the PDO's.
      if (pdoEntries != null)
        pdo.PdoEntries = pdoEntries;
      if (excluded != null)
        pdo.Excluded = excluded;
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code106, new object[] { m_Slave.UniqueSlaveId, pdo });
      // A second record, shaped like the one ChangeAssignment writes, logs the new PDO as assigned
      // (true).
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code110, new object[] { m_Slave.UniqueSlaveId, pdo.Index, pdo.IsOutput, true });
      if (!skipUpdateDependencies)
        m_Slave.Device.UpdateDependencies(false);
      // Always returns true.
      return true;
    }

    public bool Delete(Pdo pdo, bool skipUpdateDependencies = false)
    {
      // Only logs the deletion. InputPdos and OutputPdos keep the PDO until Read is called again.
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code108, new object[] { m_Slave.UniqueSlaveId, pdo });
      if (!skipUpdateDependencies)
        m_Slave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Delete all PDOs
    /// </summary>
    public void Clear(bool skipUpdateDependencies = false)
    {
      // The record carries only the slave id, with no PDO.
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code109, new object[] { m_Slave.UniqueSlaveId });
      if (!skipUpdateDependencies)
        m_Slave.Device.UpdateDependencies(false);
    }

    internal static Pdo FromEniPdo(EcEniSlavePdo.Pdo oldEniPdo)
    {
      if (EcResources.Logger.InternalError.AssertArgument(oldEniPdo != null, AppStrings.ResourceStrings.JK()))
        return null;

     // Entries are converted through FromEniPdoEntries, which drops null entries; Excluded and
     // ExcludedSm become new lists.
     return new Pdo
      {
        PdoEntries = FromEniPdoEntries(oldEniPdo.PdoEntries.ToList()),
        ExcludedSm = oldEniPdo.ExcludedSm.ToList(),
        Mandatory = oldEniPdo.Mandatory,
        Virtual = oldEniPdo.Virtual,
        Fixed = oldEniPdo.Fixed,
        Sm = oldEniPdo.Sm,
        Su = oldEniPdo.Su,
        Index = oldEniPdo.Index,
        Name = oldEniPdo.Name,
        Excluded = oldEniPdo.Excluded.ToList(),
        BitLen = oldEniPdo.BitLen,
        IsOutput = oldEniPdo.IsOutput
      };
    }

    internal static List<PdoEntry> FromEniPdoEntries(List<EcEniSlavePdo.PdoEntry> oldEniEntries)
    {
      if (EcResources.Logger.InternalError.AssertArgument(oldEniEntries != null, AppStrings.ResourceStrings.Jk()))
        return null;

     var ret = new List<PdoEntry>();

      foreach (var eniPdoEntry in oldEniEntries)
      {
        // Null entries are skipped, so the result can be shorter than the input.
        if (eniPdoEntry != null)
          ret.Add(new PdoEntry {Name = eniPdoEntry.Name, CustomProcessVariableName = eniPdoEntry.CustomProcessVariableName, Index = eniPdoEntry.Index, Subindex = eniPdoEntry.Subindex, BitLen = eniPdoEntry.BitLen, Comment = eniPdoEntry.Comment, Datatype = eniPdoEntry.Datatype, SwapData = (ESwapDataType) eniPdoEntry.SwapData, RootVarName = eniPdoEntry.RootVarName, SortingOrder = eniPdoEntry.SortingOrder});
      }
      return ret;
    }

    internal static EcEniSlavePdo.Pdo ToEniPdo(Pdo pdo)
    {
      if (EcResources.Logger.InternalError.AssertArgument(pdo != null, AppStrings.ResourceStrings.JL()))
        return null;

      // Copies scalar fields only; PdoEntries, Excluded and ExcludedSm are not set here, and
      // ToEniPdoEntry converts the entries separately.
      return new EcEniSlavePdo.Pdo
      {
        Mandatory = pdo.Mandatory,
        Virtual = pdo.Virtual,
        Fixed = pdo.Fixed,
        Sm = pdo.Sm,
        Su = pdo.Su,
        Index = pdo.Index,
        Name = pdo.Name,
        BitLen = pdo.BitLen,
        IsOutput = pdo.IsOutput
      };
    }

    internal static List<EcEniSlavePdo.PdoEntry> ToEniPdoEntry(List<PdoEntry> pdoEntries)
    {
      if (EcResources.Logger.InternalError.AssertArgument(pdoEntries != null, AppStrings.ResourceStrings.Jk()))
        return null;

      var ret = new List<EcEniSlavePdo.PdoEntry>();
      foreach (var pdoEntry in pdoEntries)
      {
        if (pdoEntry != null)
          ret.Add(new EcEniSlavePdo.PdoEntry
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
          });
      }
      return ret;
    }

    public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
    {
      // Same argument handling as Add, but it writes one modify record and no assignment record.
      if (pdoEntries != null)
        pdo.PdoEntries = pdoEntries;
      if (excluded != null)
        pdo.Excluded = excluded;
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code107, new object[] { m_Slave.UniqueSlaveId, pdo });
      if (!skipUpdateDependencies)
        m_Slave.Device.UpdateDependencies(false);
      return true;
    }

    public bool ChangeAssignment(Pdo pdo, bool isAssigned, bool skipUpdateDependencies = false)
    {
      // The lookup goes through the description slave. The description layer performs the change
      // itself before anything is logged.
      var eniPdo = GetPdo(pdo);
      // Returns true whether or not the assignment changed; only an actual change is logged and
      // updates dependencies.
      if (!m_Slave.GetEniSlave().PdosData.ChangeAssignment(eniPdo, isAssigned, true))
        return true;
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code110, new object[] { m_Slave.UniqueSlaveId, pdo.Index, pdo.IsOutput, isAssigned });
      if (!skipUpdateDependencies)
        m_Slave.Device.UpdateDependencies(false);
      return true;
    }
    /// <summary>
    /// Get the PDO.
    /// </summary>
    private EcEniSlavePdo.Pdo GetPdo(Pdo pdo)
    {
      return GetPdo(pdo.Index);
    }

    private EcEniSlavePdo.Pdo GetPdo(uint pdoIndex)
    {
      // Matches on Index only, across the description's PDO collection, and returns the first hit
      // or null when none matches.
      return m_Slave.GetEniSlave().PdosData.Pdos.FirstOrDefault(eniPdo => eniPdo.Index == pdoIndex);
    }

    public bool MovePdo(Pdo pdo, int step, bool tryOnly = false)
    {
      var eniPdo = GetPdo(pdo);
      if (eniPdo == null)
        return false;

      // In try mode the description layer's answer is returned with nothing logged.
      if (tryOnly)
        return m_Slave.GetEniSlave().PdosData.MovePdo(eniPdo, step, true);
      if (!m_Slave.GetEniSlave().PdosData.MovePdo(eniPdo, step, true))
        return false;
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code111, new object[] { m_Slave.UniqueSlaveId, pdo.Index, pdo.IsOutput, step });
      // Unlike the other editors, MovePdo has no skip parameter, so a completed move always
      // updates dependencies.
      m_Slave.Device.UpdateDependencies(false);
      return true;
    }
    /// <summary>
    /// Moves a PDO entry within the PDO list either up or down (e.g. step = +1/-1)
    /// </summary>
    /// <returns>True if move allowed/successful, otherwise false.</returns>
    public bool MovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step, bool tryOnly = false)
    {
      // Works on a copy of the entries. In try mode the copy is discarded and the PDO is
      // unchanged. Otherwise a successful move is stored and logged through Write, which also
      // updates dependencies.
      var entries = pdo.PdoEntries.ToList();
      return MovePdoEntry(entries, pdoEntry, step, tryOnly) && (tryOnly || Write(pdo, null, entries));
    }

    public bool MovePdoEntry(List<PdoEntry> pdoEntries, PdoEntry pdoEntry, int step, bool tryOnly = false)
    {
      // Reorders the caller's list in place and logs nothing.
      return MoveOnList(pdoEntries, pdoEntry, step, tryOnly);
    }

    private bool MoveOnList(System.Collections.IList list, Object obj, int step, bool dryRun = false)
    {
      // PdoEntry does not override Equals, so the entry must be the same instance as the one in
      // the list.
      var idx = list.IndexOf(obj);
      if (idx == -1)
        return false;

      if (dryRun)
      {
        if ((idx + step >= 0 && (idx + step) < list.Count))
          // move without error
          return true;
        // move will throw, i.e. not allowed
        return false;
      }

      // Dry runs and real moves use the same bounds check, so a true dry-run result means the real
      // move will succeed.
      if (idx + step < 0 || idx + step >= list.Count)
        return false;

      // perform an in place swap of the two elements   
      var temp = list[idx];
      list[idx] = list[idx + step];
      list[idx + step] = temp;
      return true;
    }

    public bool UpdateSyncUnit(int suIdx, SyncUnit su, bool skipUpdateDependencies = false)
    {
      // Logs the index and the unit; SyncUnits itself is not changed.
      m_Slave.Device.GetChangeLog().AddValues(Topology.ChangeLog.ChangeKind.Code112, new object[] { m_Slave.UniqueSlaveId, suIdx, su });
      if (!skipUpdateDependencies)
        m_Slave.Device.UpdateDependencies(false);
      return true;
    }

    public class Pdo
    {
      public Pdo()
      {
        // All three lists start empty, so code reading a new Pdo need not check them for null.
        PdoEntries = new List<PdoEntry>();
        Excluded = new List<uint>();
        ExcludedSm = new List<uint>();
      }
      /// <summary>
      /// Copies the PDO information including the PDO entry information
      /// </summary>
      public Pdo Clone()
      {
        // MemberwiseClone copies references. Entries and Excluded are then replaced with copies.
        // ExcludedSm is not replaced, so the clone and the original share that list.
        var clone = (Pdo) MemberwiseClone();
        clone.PdoEntries = PdoEntries.Select(p => p.Clone()).ToList();
        clone.Excluded = Excluded.ToList();

        return clone;
      }

      public List<PdoEntry> PdoEntries { get; set; }

      public List<uint> ExcludedSm { get; set; }

      public bool Fixed { get; set; }
      public bool? Mandatory { get; set; }
      public bool? Virtual { get; set; }
      /// <summary>
      /// Sm and Su stay null when the description gives no value; they are copied as they are, in
      /// both directions.
      /// </summary>
      public uint? Sm { get; set; }
      public uint? Su { get; set; }
      public uint Index { get; set; }
      public string Name { get; set; }
      public List<uint> Excluded { get; set; }
      public uint BitLen { get; set; }
      public bool IsOutput { get; set; }
    }

    public class PdoEntry
    {
      public string Name { get; set; }
      public string CustomProcessVariableName { get; set; }
      public uint Index { get; set; }
      public uint? Subindex { get; set; }
      public uint BitLen { get; set; }
      public string Comment { get; set; }
      public string Datatype { get; set; }
      public ESwapDataType SwapData { get; set; }
      public string RootVarName { get; set; }
      public uint SortingOrder { get; set; }
      /// <summary>
      /// Copies the PDO entry information
      /// </summary>
      public PdoEntry Clone()
      {
        // All fields are strings, numbers or an enum, so a shallow copy gives an independent
        // entry.
        var clone = (PdoEntry) MemberwiseClone();
        return clone;
      }
    }

    /// <summary>
    /// Cast by number to and from EcEniSlavePdo.ESwapDataType, so these values must keep matching
    /// that enum.
    /// </summary>
    public enum ESwapDataType
    {
      ENoSwap = 0,
      ESwapHbLb = 1,
      ESwapHwLw = 2,
      ESwapBoth = 3
    }

    public class SyncManager
    {
      public ESyncManagerType Type { get; set; }
      /// <summary>
      /// Sizes are null when the description gives none.
      /// </summary>
      public uint? DefaultSize { get; set; }
      public uint? MinSize { get; set; }
      public uint? MaxSize { get; set; }
    }

    /// <summary>
    /// Values are filled by a numeric cast in Create, and GetSyncManagers compares against EOutputs
    /// and EInputs.
    /// </summary>
    public enum ESyncManagerType
    {
      EUndefined = 0,
      EMboxOut = 1,
      EMboxIn = 2,
      EOutputs = 3,
      EInputs = 4
    }

    public class SyncUnit
    {
      public string Content { get; set; }
      public uint CyclicTaskIdx { get; set; }
    }
  }
}
