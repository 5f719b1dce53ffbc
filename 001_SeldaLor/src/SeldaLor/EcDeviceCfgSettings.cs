/*
 * Holds a device's master configuration in a plain DeviceSettings object and moves it between the
 * device's EMI property groups and its network-description settings. Create seeds a new object
 * from the EMI master, params, DC and local-system groups. Read then overwrites the fields it
 * shares with the network-description settings. Write stores a caller's object and pushes it back,
 * then queues change notifications. The paired ConvertSettings and ConvertCyclicTask overloads
 * copy the same field set in opposite directions, so the adapter, mode, capture, pcap, link-layer
 * and simulator fields travel through neither of them.
 */
using System.Collections.Generic;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor
{
  public class EcDeviceCfgSettings
  {
    #region Local types


    /// <summary>
    /// Name/value pair that Create fills from the EMI params group and that ConvertSettings copies
    /// into and out of the network-description master properties.
    /// </summary>
    public class MasterProperty
    {
      public string Name;
      public string Value;
    }

    /// <summary>
    /// Both timing values are nullable, so an unset cycle time or frequency survives conversion as
    /// null rather than becoming zero.
    /// </summary>
    public class CyclicTask
    {
      #region Properties

      public string Comment { get; set; }
      public uint? CycleTime { get; set; }
      public uint? CycleFrequency { get; set; }
      public string TaskId { get; set; }
      #endregion
    }


    #region Device settings

    /// <summary>
    /// Only the Mode property uses this enum, and nothing in this class reads or sets it.
    /// </summary>
    public enum MasterMode
    {
      EOffline,
      ERemote,
      ELocal,
      ESimulator,
      ECaptureFile,
      EPcapFile
    }

    /// <summary>
    /// Create sets this from the EMI DC mode number: 1 gives MasterShift and 2 gives BusShift.
    /// Create never selects ExternalSync; only a DcMode copied in by Read can carry it.
    /// </summary>
    public enum SettingsDcMode
    {
      EDcModeMasterShift,
      EDcModeBusShift,
      EDcModeExternalSync
    }

    public class DeviceSettings
    {
      #region Properties

      public int SelectedNetworkAdapter { get; set; }
      public bool EoeUseEndPointDriver { get; set; }
      public string EoeConnectionName { get; set; }
      public uint CycleTimeUs { get; set; }
      public uint DiagCycleTimeUs { get; set; }
      public string RequestedMasterState { get; set; }
      public string DiagDcmMode { get; set; }
      public uint? CycleFrequency { get; set; }
      public MasterMode Mode { get; set; }
      public uint InitCmdsRetries { get; set; }
      public string LocalEniFile { get; set; }
      public List<CyclicTask> CyclicTasks { get; set; }
      public SettingsDcMode DcMode { get; set; }
      public uint? ManualRefClock { get; set; }
      public bool ContinuousRunTimeMeasuring { get; set; }
      public bool SyncWindowMonitoring { get; set; }
      public bool SystemTime64Bit { get; set; }
      public uint ExternalSyncSlaveAddress { get; set; }
      public byte[] SourceMacAddress { get; set; }
      public List<MasterProperty> MasterProperties { get; set; }
      public string CaptureFile { get; set; }
      public uint CaptureFileIdx { get; set; }
      public string PcapFile { get; set; }
      public uint PcapFileIdx { get; set; }
      public bool ReadMultipleFiles { get; set; }
      public string LinkLayer { get; set; }
      public uint SelectedLayerInstance { get; set; }
      public uint? LinkedSimulatorUnit { get; set; }
      public ushort SimulatorRasPort { get; set; }
      public string SimulatorLicenseKey { get; set; }
      public byte[] SimulatorEniFile { get; set; }
      public string TapType{ get; set; }
      #endregion Properties

      #region Construction

      /// <summary>
      /// These defaults are what Create keeps whenever the matching EMI value is empty. For
      /// example, an empty diagnostic cycle time leaves DiagCycleTimeUs at 2000. Both lists start
      /// non-null, so the conversions can clear and fill them without null checks.
      /// </summary>
      public DeviceSettings()
      {
        MasterProperties = new List<MasterProperty>();
        CyclicTasks = new List<CyclicTask>();
        DcMode = SettingsDcMode.EDcModeBusShift;
        SelectedLayerInstance = 1;
        TapType = RefDefaultValues.TapDeviceString;
        DiagCycleTimeUs = 2000;
        RequestedMasterState = RefEmi.MasterGrpObjSetState.EvOpUserState;
        DiagDcmMode = RefEmi.MasterGrpObjDiagDcmMode.EvOpUserState;
      }

      #endregion Construction
    }

    #endregion Device settings


    #endregion

    #region ObjConstructionProperties

    /// <summary>
    /// The device supplies the EMI groups read by Create, the network-description device used by
    /// Read and Write, the notifier, and the dependency update.
    /// </summary>
    private readonly EcDevice m_Device;
    private DeviceSettings m_Device_Settings;

    public DeviceSettings Settings
    {
      get { return m_Device_Settings; }
      set { m_Device_Settings = value; }
    }

    /// <summary>
    /// The result is whatever CycleTimeInfo derives from the stored microsecond value and the
    /// optional frequency; no conversion happens in this class.
    /// </summary>
    public uint CycleTimeUs
    {
      get
      {
        var cycle_time_info = new EcEniDevice.CycleTimeInfo(Settings.CycleTimeUs, Settings.CycleFrequency);
        return cycle_time_info.CycleTimeUs;
      }
    }

    #endregion

    #region Construction

    /// <summary>
    /// The constructor is private, so instances come only from Create, which attaches the device
    /// and then overlays EMI values on the defaults.
    /// </summary>
    private EcDeviceCfgSettings(EcDevice device)
    {
      m_Device = device;
      Settings = new DeviceSettings();
    }

    public static EcDeviceCfgSettings Create(EcDevice device)
    {
      // When the device check fails, the failure is reported through the internal-error logger and
      // Create returns null instead of an object.
      if (Logger.InternalError.AssertArgument(device != null, @"EcDeviceCfgSettings::Create(device=NULL)"))
      {
        return null;
      }

      var result = new EcDeviceCfgSettings(device);

      // Each EMI value is applied only when its string is non-empty; otherwise the constructor
      // default stays.
      if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxCycleTimeUs].Value))
        result.Settings.CycleTimeUs = device.Emi.MasterGrp[RefEmi.MasterGrpIdxCycleTimeUs].GetAsUint32(EcEmiProperty.EObject.EValue);

      if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxDiagCycleTimeUs].Value))
        result.Settings.DiagCycleTimeUs = device.Emi.MasterGrp[RefEmi.MasterGrpIdxDiagCycleTimeUs].GetAsUint32(EcEmiProperty.EObject.EValue);

      // The frequency is read only when the cycle-time type value is 1. For example, type 0 with a
      // stored frequency of 1000 still leaves CycleFrequency null.
      if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxCycleTimeType].Value))
        if (device.Emi.MasterGrp[RefEmi.MasterGrpIdxCycleTimeType].GetAsUint32(EcEmiProperty.EObject.EValue) == 1)
          if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxCycleFrequency].Value))
            result.Settings.CycleFrequency = device.Emi.MasterGrp[RefEmi.MasterGrpIdxCycleFrequency].GetAsUint32(EcEmiProperty.EObject.EValue);

      if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxEniState].Value))
        result.Settings.RequestedMasterState = device.Emi.MasterGrp[RefEmi.MasterGrpIdxEniState].Value;

      if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxDiagDcmMode].Value))
        result.Settings.DiagDcmMode = device.Emi.MasterGrp[RefEmi.MasterGrpIdxDiagDcmMode].Value;

      if (!string.IsNullOrEmpty(device.Emi.MasterGrp[RefEmi.MasterGrpIdxInitCmdsRetries].Value))
        result.Settings.InitCmdsRetries = device.Emi.MasterGrp[RefEmi.MasterGrpIdxInitCmdsRetries].GetAsUint32(EcEmiProperty.EObject.EValue);

      // The list is replaced only when the params group exists and has entries. Otherwise the
      // empty list from the constructor remains.
      if ((device.Emi.ParamsGrp != null) && (device.Emi.ParamsGrp.Properties.Count > 0))
      {
        result.Settings.MasterProperties.Clear();
        foreach (var iter in device.Emi.ParamsGrp.Properties)
        {
          var prop = iter.Value;
          result.Settings.MasterProperties.Add(new MasterProperty()
          {
            Name = prop.Name,
            Value = prop.Value
          });
        }
      }

      // A value of 0, or any value other than 1 or 2, leaves the constructor default BusShift. For
      // example, 3 keeps BusShift.
      if (device.Emi.DcGrp[RefEmi.DcGrpIdxDCMode].GetAsUint32(EcEmiProperty.EObject.EValue) != 0)
      {
        if (device.Emi.DcGrp[RefEmi.DcGrpIdxDCMode].GetAsUint32(EcEmiProperty.EObject.EValue) == 1)
          result.Settings.DcMode = SettingsDcMode.EDcModeMasterShift;
        else if (device.Emi.DcGrp[RefEmi.DcGrpIdxDCMode].GetAsUint32(EcEmiProperty.EObject.EValue) == 2)
          result.Settings.DcMode = SettingsDcMode.EDcModeBusShift;
      }

      // Only a true value is copied. A false value leaves the default, which is also false, so
      // these three DC flags end up equal to their EMI values.
      if (device.Emi.DcGrp[RefEmi.DcGrpIdxContRuntimeMeasurements].GetAsBoolean(EcEmiProperty.EObject.EValue))
        result.Settings.ContinuousRunTimeMeasuring =
          device.Emi.DcGrp[RefEmi.DcGrpIdxContRuntimeMeasurements].GetAsBoolean(EcEmiProperty.EObject.EValue);

      if (device.Emi.DcGrp[RefEmi.DcGrpIdxSyncWindowMonitoring].GetAsBoolean(EcEmiProperty.EObject.EValue))
        result.Settings.SyncWindowMonitoring =
          device.Emi.DcGrp[RefEmi.DcGrpIdxSyncWindowMonitoring].GetAsBoolean(EcEmiProperty.EObject.EValue);

      if (device.Emi.DcGrp[RefEmi.DcGrpIdx64BitSystemTime].GetAsBoolean(EcEmiProperty.EObject.EValue))
        result.Settings.SystemTime64Bit =
          device.Emi.DcGrp[RefEmi.DcGrpIdx64BitSystemTime].GetAsBoolean(EcEmiProperty.EObject.EValue);

      // int.Parse runs on any non-empty string, so a non-numeric adapter value throws a
      // FormatException out of Create.
      if (!string.IsNullOrEmpty(
          device.Emi.LocalSystemGrp[RefEmi.LocalSystemGrpIdxSelectedNetworkAdapter].Value))
        result.Settings.SelectedNetworkAdapter =
          int.Parse(device.Emi.LocalSystemGrp[RefEmi.LocalSystemGrpIdxSelectedNetworkAdapter].Value);

      return result;
    }

    #endregion

    #region Operations

    /// <summary>
    /// Read copies into the existing Settings object rather than replacing it, so fields outside
    /// the conversion set keep their earlier values. Without a network-description device, Read
    /// does nothing.
    /// </summary>
    public void Read()
    {
      //load local eni settings into Settings
      if (m_Device.EniDevice == null)
        return;

      ConvertSettings(m_Device.EniDevice.SettingsData2.Settings, Settings);
    }

    /// <summary>
    /// Replaces Settings with the given object itself, not a copy, and then writes it into the
    /// network-description settings. Afterwards it queues the settings and DC change notifications
    /// and updates dependencies. skipUpdateDependencies is not consulted. The method returns false,
    /// changing nothing, when the device has no network-description device, and true otherwise.
    /// </summary>
    public bool Write(DeviceSettings settings, bool skipUpdateDependencies = false)
    {
      if (m_Device.EniDevice == null)
        return (false);

      //update local settings
      Settings = settings;

      var ni_dev = m_Device.EniDevice;
      var settings_data = ni_dev.SettingsData2.Settings;

      // The live settings object taken from SettingsData2 is modified in place and then handed
      // back to SettingsData2.Write.
      ConvertSettings(settings, settings_data);

      ni_dev.SettingsData2.Write(settings_data, false);

      //update EMI properties for notification/read purposes
      m_Device.Notifier.Add(NotificationCode.EOnSettingsTabChanged, null);
      // Both notifications are queued whatever changed, because one settings object covers both
      // the settings and DC areas.
      m_Device.Notifier.Add(NotificationCode.EOnDcTabChanged, null);

      // The dependency update runs after the settings are written, so it works from the new
      // values.
      m_Device.UpdateDependencies(false);

      return (true);
    }

    /// <summary>
    /// Copies the local settings onto a network-description settings object. Scalar fields are
    /// assigned directly. Both lists are emptied and then rebuilt from new element objects, so the
    /// target ends up with exactly the source's entries in the same order.
    /// </summary>
    public static void ConvertSettings(DeviceSettings settings,
      EcEniDeviceSettings.DeviceSettings eniSettings)
    {
      // A null argument is logged and ends the method before anything is assigned, so the target
      // stays unchanged.
      if (Logger.InternalError.AssertArgument(settings != null, "ConvertSettings::settings=null"))
      {
        return;
      }

      if (Logger.InternalError.AssertArgument(eniSettings != null, "ConvertSettings::eniSettings=null"))
      {
        return;
      }

      eniSettings.CycleTimeUs = settings.CycleTimeUs;
      eniSettings.CycleFrequency = settings.CycleFrequency;
      eniSettings.InitCmdsRetries = settings.InitCmdsRetries;
      eniSettings.LocalEniFile = settings.LocalEniFile;
      eniSettings.DcMode = settings.DcMode;
      eniSettings.ManualRefClock = settings.ManualRefClock;
      eniSettings.ContinuousRunTimeMeasuring = settings.ContinuousRunTimeMeasuring;
      eniSettings.SyncWindowMonitoring = settings.SyncWindowMonitoring;
      eniSettings.SystemTime64Bit = settings.SystemTime64Bit;
      eniSettings.ExternalSyncSlaveAddress = settings.ExternalSyncSlaveAddress;
      eniSettings.SourceMacAddress = settings.SourceMacAddress;

      // Clearing first keeps repeated writes from piling up duplicates. Two writes of two
      // properties leave two entries, not four.
      eniSettings.MasterProperties.Clear();
      foreach (var masterProp in settings.MasterProperties)
      {
        eniSettings.MasterProperties.Add(
          new EcEniDeviceSettings.MasterProperty()
          {
            Name = masterProp.Name,
            Value = masterProp.Value
          });
      }

      eniSettings.CyclicTasks.Clear();
      foreach (var cTask in settings.CyclicTasks)
      {
        eniSettings.CyclicTasks.Add(ConvertCyclicTask(cTask));
      }
    }

    /// <summary>
    /// Mirror of the overload above. Despite its name, eniSettings here is the local DeviceSettings
    /// being filled from the network-description object.
    /// </summary>
    public static void ConvertSettings(EcEniDeviceSettings.DeviceSettings settings,
      DeviceSettings eniSettings)
    {
      if (Logger.InternalError.AssertArgument(settings != null, "ConvertSettings::settings=null"))
      {
        return;
      }

      if (Logger.InternalError.AssertArgument(eniSettings != null, "ConvertSettings::eniSettings=null"))
      {
        return;
      }

      eniSettings.CycleTimeUs = settings.CycleTimeUs;
      eniSettings.CycleFrequency = settings.CycleFrequency;
      eniSettings.InitCmdsRetries = settings.InitCmdsRetries;
      eniSettings.LocalEniFile = settings.LocalEniFile;
      eniSettings.DcMode = settings.DcMode;
      eniSettings.ManualRefClock = settings.ManualRefClock;
      eniSettings.ContinuousRunTimeMeasuring = settings.ContinuousRunTimeMeasuring;
      eniSettings.SyncWindowMonitoring = settings.SyncWindowMonitoring;
      eniSettings.SystemTime64Bit = settings.SystemTime64Bit;
      eniSettings.ExternalSyncSlaveAddress = settings.ExternalSyncSlaveAddress;
      eniSettings.SourceMacAddress = settings.SourceMacAddress;

      eniSettings.MasterProperties.Clear();
      foreach (var masterProp in settings.MasterProperties)
      {
        eniSettings.MasterProperties.Add(
          new MasterProperty()
          {
            Name = masterProp.Name,
            Value = masterProp.Value
          });
      }

      eniSettings.CyclicTasks.Clear();
      foreach (var cTask in settings.CyclicTasks)
      {
        eniSettings.CyclicTasks.Add(ConvertCyclicTask(cTask));
      }
    }

    /// <summary>
    /// Builds a new local task that carries the four fields over unchanged, including null timing
    /// values. A null input is logged, and the method returns null.
    /// </summary>
    public static CyclicTask ConvertCyclicTask(EcEniDeviceSettings.CyclicTask ecCyclicTask)
    {
      if (Logger.InternalError.AssertArgument(ecCyclicTask != null,
        @"EcDeviceCfgSettings::ConvertCyclicTask(ecCyclicTask=NULL)"))
      {
        return (null);
      }

      var chtask = new CyclicTask
      {
        Comment = ecCyclicTask.Comment,
        CycleTime = ecCyclicTask.CycleTime,
        CycleFrequency = ecCyclicTask.CycleFrequency,
        TaskId = ecCyclicTask.TaskId
      };

      return (chtask);
    }

    /// <summary>
    /// Reverse of the overload above: builds a network-description task from a local one, with the
    /// same field mapping and the same null handling.
    /// </summary>
    public static EcEniDeviceSettings.CyclicTask ConvertCyclicTask(CyclicTask ecCyclicTask)
    {
      if (Logger.InternalError.AssertArgument(ecCyclicTask != null,
        @"EcDeviceCfgSettings::ConvertCyclicTask(ecCyclicTask=NULL)"))
      {
        return (null);
      }

      var chtask = new EcEniDeviceSettings.CyclicTask
      {
        Comment = ecCyclicTask.Comment,
        CycleTime = ecCyclicTask.CycleTime,
        CycleFrequency = ecCyclicTask.CycleFrequency,
        TaskId = ecCyclicTask.TaskId
      };

      return (chtask);
    }

    #endregion
  }
}
