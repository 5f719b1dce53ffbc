/*
 * Holds a device's master configuration as a DeviceSettings record that is filled from two
 * sources. Create seeds cycle time, init command retries, master parameters, DC mode, the DC flags
 * and the adapter index from the device's Emi property groups. Read then overwrites the record
 * reached through mDevice.SettingsData with values from the engine slave locator's settings. Write
 * stores nothing itself: it logs the settings to the change log and calls
 * UpdateDependencies(false). ToCyclicTask and ToEniTask convert task records field by field
 * between the engine type and CyclicTask.
 */
using System.Collections.Generic;
using App.Outline;
using EcEniEngine;
using SeldaLor.UpgradeV30;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
  public class EcDeviceCfgSettings
  {
    /// <summary>
    /// Device whose Emi groups, slave locator and change log this class reads and writes through.
    /// </summary>
    private readonly EcDevice mDevice;
    public DeviceSettings Settings { get; set; }

    #region Public classes

    public class MasterProperty
    {
      public string Name;
      public string Value;
    }

    public class CyclicTask
    {
      public string Comment { get; set; }
      public uint? CycleTime { get; set; }
      public string TaskId { get; set; }
      public uint InputPdoSize { get; set; }
      public uint OutputPdoSize { get; set; }
      public uint EthernetSize { get; set; }
    }

    public class DeviceSettings
    {
      public DeviceSettings()
      {
        MasterProperties = new List<MasterProperty>();
        CyclicTasks = new List<CyclicTask>();
        // Bus shift is the default, and Create changes it only when REF_CLK is 1.
        DcMode = SettingsDcMode.EDcModeBusShift;
      }

      public int SelectedNetworkAdapter { get; set; }
      public bool EoeUseEndPointDriver { get; set; }
      public string EoeConnectionName { get; set; }

      public uint CycleTimeUs { get; set; }
      public MasterMode Mode { get; set; }
      public uint InitCmdsRetries { get; set; }
      public string LocalEniFile { get; set; }
      public List<CyclicTask> CyclicTasks { get; set; }

      public uint ReferenceClock { get; set; }
      public SettingsDcMode DcMode { get; set; }
      public bool ContinuousRunTimeMeasuring { get; set; }
      public bool SyncWindowMonitoring { get; set; }
      public bool SystemTime64Bit { get; set; }
      public uint ExternalSyncSlaveAddress { get; set; }
      public byte[] SourceMacAddress { get; set; }
      
      public List<MasterProperty> MasterProperties { get; set; }
    }

    /// <summary>
    /// Values are fixed from 0, and Read casts the engine's DC mode number straight into this enum,
    /// so the member order carries meaning.
    /// </summary>
    public enum SettingsDcMode
    {
      EDcModeMasterShift = 0,
      EDcModeBusShift,
      EDcModeExternalSync
    }

    public enum MasterMode
    {
      EOffline = 0,
      ERemote,
      ELocal
    }

    #endregion

    #region Private functions

    private EcDeviceCfgSettings(EcDevice device)
    {
      mDevice = device;
      Settings = new DeviceSettings();
    }

    #endregion

    #region Public functions

    public static EcDeviceCfgSettings Create(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "SeldaLor.UpgradeV15.EcDeviceCfgSettings.Create.Device has invalid value: device is null"))
      {
        return null;
      }

      EcDeviceCfgSettings settings = new EcDeviceCfgSettings(device);
      // Each Emi value is converted only when its text is non-empty; otherwise the default 0
      // stays.
      if (!(string.IsNullOrEmpty(device.Emi.MasterGrp[EniMaster.CI].Value)))
      {
        settings.Settings.CycleTimeUs = device.Emi.MasterGrp[EniMaster.CI].GetAsUint32(EcEmiProperty.EObject.EValue);
      }
      if (!(string.IsNullOrEmpty(device.Emi.MasterGrp[EniMaster.INIT_CMD_RETRIES].Value)))
      {
        settings.Settings.InitCmdsRetries = device.Emi.MasterGrp[EniMaster.INIT_CMD_RETRIES].GetAsUint32(EcEmiProperty.EObject.EValue);
      }
      // The parameter list is replaced only when the group exists and has entries, in the
      // dictionary's enumeration order.
      if (device.Emi.ParamsGrp != null && device.Emi.ParamsGrp.Properties.Count > 0)
      {
        settings.Settings.MasterProperties.Clear();
        foreach (KeyValuePair<string, EcEmiProperty> emiProperty in device.Emi.ParamsGrp.Properties)
        {
          EcEmiProperty param = emiProperty.Value;

          settings.Settings.MasterProperties.Add(new MasterProperty { Name = param.Name, Value = param.Value });
        }
      }
      // REF_CLK 0 keeps the default, 1 selects master shift, and 2 or any other non-zero value
      // leaves bus shift; external sync is never chosen here.
      if (device.Emi.DcGrp[DCGrp.REF_CLK].GetAsUint32(EcEmiProperty.EObject.EValue) != 0)
      {
        if (device.Emi.DcGrp[DCGrp.REF_CLK].GetAsUint32(EcEmiProperty.EObject.EValue) == 1)
        {
          settings.Settings.DcMode = SettingsDcMode.EDcModeMasterShift;
        }
        if (device.Emi.DcGrp[DCGrp.REF_CLK].GetAsUint32(EcEmiProperty.EObject.EValue) == 2)
        {
          settings.Settings.DcMode = SettingsDcMode.EDcModeBusShift;
        }
      }
      // Only a true value is copied; false already matches the default, so the result equals the
      // stored flag.
      if (device.Emi.DcGrp[DCGrp.CONTINUOUS_RUNTIME].GetAsBoolean(EcEmiProperty.EObject.EValue) == true)
      {
        settings.Settings.ContinuousRunTimeMeasuring = device.Emi.DcGrp[DCGrp.CONTINUOUS_RUNTIME].GetAsBoolean(EcEmiProperty.EObject.EValue);
      }
      if (device.Emi.DcGrp[DCGrp.SYNC_WINDOW].GetAsBoolean(EcEmiProperty.EObject.EValue) == true)
      {
        settings.Settings.SyncWindowMonitoring = device.Emi.DcGrp[DCGrp.SYNC_WINDOW].GetAsBoolean(EcEmiProperty.EObject.EValue);
      }

      // int.Parse throws FormatException for non-numeric adapter text; empty text keeps adapter 0.
      if (!(string.IsNullOrEmpty(device.Emi.LocalSystemGrp[LocalSystem.EC_ADAPTER].Value)))
        settings.Settings.SelectedNetworkAdapter = int.Parse(device.Emi.LocalSystemGrp[LocalSystem.EC_ADAPTER].Value);

      return settings;
    }

    public void Read()
    {
      if (mDevice.GetEniSlaveLocator() == null)
      {
        return;
      }

      // Writes into the existing record held by the device's SettingsData in place, not into a new
      // DeviceSettings.
      DeviceSettings settings = mDevice.SettingsData.Settings;

      settings.CycleTimeUs = mDevice.GetEniSlaveLocator().GetSettings().GetCycleTimeUs();
      settings.InitCmdsRetries = mDevice.GetEniSlaveLocator().GetSettings().GetInitCmdRetries();
      settings.LocalEniFile = mDevice.GetEniSlaveLocator().GetSettings().GetLocalEniFile();
      // Stores the reference clock's Address when one is set and 0 when the engine returns none.
      settings.ReferenceClock = (uint)(mDevice.GetEniSlaveLocator().GetSettings().GetReferenceClock() == null ? 0 : mDevice.GetEniSlaveLocator().GetSettings().GetReferenceClock().Address);
      settings.DcMode = (SettingsDcMode)mDevice.GetEniSlaveLocator().GetSettings().GetDcMode();
      settings.ContinuousRunTimeMeasuring = mDevice.GetEniSlaveLocator().GetSettings().GetContinuousRunTimeMeasuring();
      settings.SyncWindowMonitoring = mDevice.GetEniSlaveLocator().GetSettings().GetSyncWindowMonitoring();
      settings.SystemTime64Bit = mDevice.GetEniSlaveLocator().GetSettings().GetSystemTime64Bit();
      settings.ExternalSyncSlaveAddress = mDevice.GetEniSlaveLocator().GetSettings().GetExternalSyncSlaveAddress();
      settings.SourceMacAddress = mDevice.GetEniSlaveLocator().GetSettings().GetSourceMacAddress();

      // Both lists are cleared before refilling, so repeated Reads replace their entries instead
      // of appending.
      settings.MasterProperties.Clear();
      foreach (ConfigHandle.EniSettings.EniMasterProp masterProperty in mDevice.GetEniSlaveLocator().GetSettings().GetMasterProperties())
      {
        settings.MasterProperties.Add(new MasterProperty { Name = masterProperty.Name, Value = masterProperty.Value });
      }

      settings.CyclicTasks.Clear();
      foreach (ConfigHandle.EniSettings.EniCfgTask cfgTask in mDevice.GetEniSlaveLocator().GetSettings().GetCyclicTasks())
      {
        settings.CyclicTasks.Add(ToCyclicTask(cfgTask));
      }
    }

    /// <summary>
    /// Logs the settings under kind Code22 and refreshes dependencies; Settings is not changed
    /// here, and the method always returns true.
    /// </summary>
    public bool Write(DeviceSettings settings, bool skipUpdateDependencies = false)
    {
      mDevice.GetChangeLog().AddValue(ChangeLog.ChangeKind.Code22, settings);

      mDevice.UpdateDependencies(false);

      return true;
    }

    /// <summary>
    /// A null task is logged and yields null; otherwise all six fields are copied, including the
    /// nullable cycle time.
    /// </summary>
    internal static CyclicTask ToCyclicTask(ConfigHandle.EniSettings.EniCfgTask task)
    {
      if (Logger.InternalError.AssertArgument(task != null, "EcDeviceCfgSettings.ReadCyclicTask.Has invalid value: task is null"))
      {
        return null;
      }

      return new CyclicTask
      {
        Comment = task.GetComment(),
        CycleTime = task.GetCycleTime(),
        TaskId = task.GetTaskId(),
        InputPdoSize = task.GetInputPdoSize(),
        OutputPdoSize = task.GetOutputPdoSize(),
        EthernetSize = task.GetEthernetSize()
      };
    }
    
    /// <summary>
    /// Inverse of ToCyclicTask: copies the same six fields into a new engine task through its
    /// setters, so a round trip keeps every field.
    /// </summary>
    internal static ConfigHandle.EniSettings.EniCfgTask ToEniTask(CyclicTask cyclicTask)
    {
      if (Logger.InternalError.AssertArgument(cyclicTask != null, "EcDeviceCfgSettings.ReadCyclicTask.Has invalid value: task is null"))
      {
        return null;
      }

      ConfigHandle.EniSettings.EniCfgTask eniCfgTask = new ConfigHandle.EniSettings.EniCfgTask();
      eniCfgTask.SetComment(cyclicTask.Comment);
      eniCfgTask.SetCycleTime(cyclicTask.CycleTime);
      eniCfgTask.SetTaskId(cyclicTask.TaskId);
      eniCfgTask.SetInputPdoSize(cyclicTask.InputPdoSize);
      eniCfgTask.SetOutputPdoSize(cyclicTask.OutputPdoSize);
      eniCfgTask.SetEthernetSize(cyclicTask.EthernetSize);
      return eniCfgTask;
    }

    #endregion
  }
}
