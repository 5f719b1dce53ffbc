/*
 * Builds a read-only list of per-slave diagnostic variables from the master unit's
 * available-device entries, and drives the master's watch and trigger settings from that list.
 * Read must run, directly or through CreateVariables, before the watch-list and trigger methods,
 * because they act only on variables already in Variables and match them by FullName. Watch lists
 * are text with one name per line. Saving writes the variables flagged IsInWatchlist. Loading
 * calls SetOutput for every variable, then SetDeviceState for each variable whose FullName equals
 * a line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Logger = EcResources.Logger;
using EtherCatMaster;

namespace SeldaLor
{
  public class EcDeviceDiagVariables
  {
    private readonly EcDevice m_device;

    public ReadOnlyCollection<EcSlaveCfgVariables.Variable> Variables { get; set; }

    private EcDeviceDiagVariables(EcDevice device)
    {
      m_device = device;

      Variables = new List<EcSlaveCfgVariables.Variable>().AsReadOnly();
    }

    public static ReadOnlyCollection<EcSlaveCfgVariables.Variable> CreateVariables(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "Device"))
        return null;

      EcDeviceDiagVariables diagVariables = new EcDeviceDiagVariables(device);
      diagVariables.Read();

      return diagVariables.Variables;
    }

    public static EcDeviceDiagVariables Create(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "Device"))
        return null;

      return new EcDeviceDiagVariables(device);
    }

    public bool Read()
    {
      List<EcSlaveCfgVariables.Variable> vars = new List<EcSlaveCfgVariables.Variable>();

      Master.ExtendedOdEntry[] stringVars;
      if (m_device.GetMasterUnit() == null || !m_device.GetMasterUnit().GetAvailableDevices(out stringVars))
      {
        return false;
      }

      if (stringVars != null && stringVars.Length > 0)
      {
        EcSlave rootSlace = m_device.GetRootSlave();

        foreach (Master.ExtendedOdEntry stringVar in stringVars)
        {
          if (stringVar == null)
            continue;
          // The entry's Size field holds the slave address; an entry with no matching slave is
          // attached to the root slave.
          var slave = m_device.Slaves.FirstOrDefault(s => s.Address == stringVar.Size);
          if (slave == null)
            slave = rootSlace;

          // Fields are re-mapped: Index to Offset, SubIndex to Size and to the bit length in the
          // type name, BitLength to PdoIndex, Flags to PdoEntryIndex, Offset to PdoEntrySubIndex,
          // IsPdo to IsForced and IsMapped to IsInWatchlist.
          EcSlaveCfgVariables.Variable evar = new EcSlaveCfgVariables.Variable(slave)
          {
            Name = stringVar.Name,
            CustomName = stringVar.Name,
            Offset = (uint) stringVar.Index,
            Size = (uint) stringVar.SubIndex,
            DataType =
              EcEniEngine.EcEniCoeOdDataTypeHelper.GetNameWithBitLen(stringVar.DataType, (uint)stringVar.SubIndex),
            IsInput = stringVar.IsReadable,
            PdoIndex = stringVar.BitLength,
            PdoEntryIndex = stringVar.Flags,
            PdoEntrySubIndex = stringVar.Offset,
            IsForced = stringVar.IsPdo,
            IsInWatchlist = stringVar.IsMapped
          };
          vars.Add(evar);
        }
      }

      Variables = vars.AsReadOnly();

      return true;
    }

    public void ReleaseAllItems()
    {
      // Does nothing when the device has no master unit.
      if (m_device.GetMasterUnit() != null)
        m_device.GetMasterUnit().RunCycle();
    }

    public bool LoadWatchList(string fileName)
    {
      if (Logger.InternalError.AssertArgument(fileName != null, "File name"))
        return false;

      Stream stream = null;
      // Any exception while opening or reading is logged and turns into false; the stream is
      // closed in either case.
      try
      {
        stream = File.OpenRead(fileName);
        return LoadWatchList(stream);
      }
      catch (Exception e)
      {
        Logger.LogManager.GlobalLogger.LogExceptionInDebug("Load WatchList from " + fileName + " failed.", e);
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }

      return false;
    }

    public bool LoadWatchList(Stream stream)
    {
      if (Logger.InternalError.AssertStreamArgument(stream, false, "stream"))
        return false;

      foreach (var variable in Variables)
      {
        // Runs before the file is read, so every known variable gets SetOutput, including those
        // the file does not name.
        m_device.GetMasterUnit().SetOutput(variable.Slave.Address, !variable.IsInput, variable.Offset, variable.Size);
      }

      using (StreamReader sr = new StreamReader(stream))
      {
        while (sr.Peek() >= 0)
        {
          string line = sr.ReadLine();

          foreach (var variable in Variables)
          {
            // The comparison is exact and case-sensitive; a name listed twice is applied twice and
            // unknown lines are ignored.
            if (line == variable.FullName)
            {
              m_device.GetMasterUnit().SetDeviceState(variable.Slave.Address, !variable.IsInput, variable.Offset, variable.Size);
            }
          }
        }
      }
      return true;
    }

    public bool LoadTriggerList(List<EcDeviceCfgTrigger.VariableTrigger> triggerList)
    {
      if (Logger.InternalError.AssertArgument(triggerList != null, "Property list"))
        return false;

      // Every slave is put into operational mode before any trigger is applied.
      foreach (EcSlave slave in m_device.Slaves)
      {
        m_device.GetMasterUnit().SetOperationalMode(slave.Address);
      }

      foreach (EcDeviceCfgTrigger.VariableTrigger trigger in triggerList)
      {
        foreach (var variable in Variables)
        {
          // Triggers whose LeftVariable matches no FullName are skipped, and the method still
          // returns true.
          if (variable.FullName == trigger.LeftVariable)
            m_device.GetMasterUnit().SetVariableTrigger(variable.Slave.Address, !variable.IsInput, variable.Offset, variable.Size, trigger);
        }
      }
      
      return true;
    }

    public bool EditTrigger(EcDeviceCfgTrigger.VariableTrigger trigger)
    {
      foreach (var variable in Variables)
      {
        // Only the slave address and the trigger go to SetTrigger, so each match on the same slave
        // repeats the call.
        if (variable.FullName == trigger.LeftVariable)
          m_device.GetMasterUnit().SetTrigger(variable.Slave.Address, trigger);
      }

      return true;
    }

    public bool SaveWatchList(string fileName)
    {
      if (Logger.InternalError.AssertArgument(fileName != null, "File name"))
        return false;

      Stream stream = null;
      try
      {
        // File.Create replaces any existing file, so a failed save can leave it empty or partly
        // written.
        stream = File.Create(fileName);
        return SaveWatchList(stream);
      }
      catch (Exception e)
      {
        Logger.LogManager.GlobalLogger.LogExceptionInDebug("Save WatchList to " + fileName + " failed.", e);
        return false;
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }
    }

    public bool SaveWatchList(Stream stream)
    {
      if (Logger.InternalError.AssertStreamArgument(stream, true, "stream"))
        return false;

      using (StreamWriter sw = new StreamWriter(stream))
      {
        // When the Global group's value is true, the custom name is written, or Path plus Name if
        // it is empty: Path "A." and Name "X" give "A.X"; otherwise the plain Name is written.
        bool useTextualID =
          m_device.Emi.MasterGrp["Global"].GetAsBoolean(EcEmiProperty.EObject.EValue);

        foreach (var variable in Variables)
        {
          if (!variable.IsInWatchlist)
            continue;

          string name = useTextualID ? 
            (string.IsNullOrEmpty(variable.CustomName) ? (variable.Path + variable.Name) : variable.CustomName) : variable.Name;

          sw.WriteLine(name);
        }

      }
      return true;
    }
  }
}
