using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using App.Outline;
using EcEniEngine;

namespace SeldaLor.UpgradeV30.SeldaLor
{
  public class EcSlaveCfgDc
  {
    /// <summary>
    /// The slave whose DC configuration is handled.
    /// </summary>
    private readonly EcSlave pSlave;

    /// <summary>
    /// Same as <see cref="OpModes2"/>.
    /// </summary>
    public ReadOnlyCollection<OpModeEntry> OpModes
    {
      get { return pOpModes; }
      set 
      {
        pOpModes = value;
      }
    }
    private ReadOnlyCollection<OpModeEntry> pOpModes;

    /// <summary>
    /// All possible operation modes for the current slave.
    /// </summary>
    public ReadOnlyCollection<OpModeEntry2> OpModes2
    {
      get { return pOpModes2; }
      set
      {
        pOpModes2 = value;
      }
    }
    private ReadOnlyCollection<OpModeEntry2> pOpModes2;

    /// <summary>
    /// The cyclic time used by the current master.
    /// </summary>
    public uint CycleTimeNs
    {
      get { return pCycleTimeNs; }
      private set
      {
        pCycleTimeNs = value;
      }
    }
    private uint pCycleTimeNs;

    /// <summary>
    /// The cycle time of the master from the Xml configuration
    /// Attention: The return value is always in nano seconds. 
    /// </summary>	
    public uint MasterCycleTimeNs
    {
      get
      {
        // The device-wide cycle settings are the default. They are replaced when the slave is
        // assigned to a DC master task that appears in CyclicTasks.
        ConfigHandle.CycleTimeCalculator time = new ConfigHandle.CycleTimeCalculator(pSlave.Device.SettingsData.Settings.CycleTimeUs, pSlave.Device.SettingsData.Settings.CycleFrequency);
        // A task id of 0 means no task is assigned, so the device-wide cycle is used.
        uint taskId = pSlave.Device.GetTaskIdForSlave(pSlave);
        if (taskId != 0)
        {
          var cyclicTask = pSlave.Device.SettingsData.Settings.CyclicTasks.FirstOrDefault(t => t.TaskId.Equals(taskId.ToString()));
          if (cyclicTask != null)
          {
            time.Set(cyclicTask.CycleTime, cyclicTask.CycleFrequency);
          }
        }
        return time.ToUInt();
      }
    }

    /// <summary>
    /// All DC settings.
    /// </summary>
    public DcSettings Settings
    {
      get { return pSettings; }
      set 
      {
        pSettings = value;
      }
    }
    private DcSettings pSettings;

    /// <summary>
    /// All DC settings.
    /// </summary>
    public DcSettings2 Settings2
    {
      get { return pSettings2; }
      set
      {
        pSettings2 = value;
      }
    }
    private DcSettings2 pSettings2;

    /// <summary>
    /// Constructor.
    /// </summary>
    private EcSlaveCfgDc(EcSlave slave)
    {
      this.pSlave = slave;

      pOpModes = new List<OpModeEntry>().AsReadOnly();
      pOpModes2 = new List<OpModeEntry2>().AsReadOnly();
      pSettings = new DcSettings();
      pSettings2 = new DcSettings2();

      // A slave without a device description keeps the empty lists and default settings, and
      // CycleTimeNs stays 0.
      if (slave.GetEniSlave() != null)
      {
        var entries = slave.GetEniSlave().DcData.OpModes.Select(x => CreateOpModeEntry1(x)).ToList();
        pOpModes = entries.AsReadOnly();
        var entries2 = slave.GetEniSlave().DcData.OpModes2.Select(x => CreateOpModeEntry2(x)).ToList();
        pOpModes2 = entries2.AsReadOnly();
        CycleTimeNs = MasterCycleTimeNs;
      }
    }

    /// <summary>
    /// Initializes a new EcSlaveCfgDc instance.
    /// </summary>
    /// <param name="slave">Slave for which DC configuration should be loaded. Must not be null.</param>
    public static EcSlaveCfgDc Create(EcSlave slave)
    {
      // AssertArgument returns true when the assertion fails. A null slave therefore gives null
      // instead of an instance.
      if (!EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
      {
        var instance = new EcSlaveCfgDc(slave);
        instance.Read();
        return instance;
      }
      return null;
    }

    /// <summary>
    /// Reads the current DC settings from the slave.
    /// </summary>
    public void Read()
    {
      // Without a device description, or when the device does not support DC, the current settings
      // stay as they are.
      if (pSlave.GetEniSlave() == null)
      {
        return;
      }
      if (!pSlave.GetEniSlave().IsSupported(EcEniSlave.EFeature.EDc))
      {
        return;
      }

      // OpModes are rebuilt only when no cycle time is cached yet or the master cycle has changed
      // since the last read. This is needed because the usermode sync unit times depend on the
      // master cycle.
      if (CycleTimeNs == 0 || CycleTimeNs != MasterCycleTimeNs)
      {
        var entries = pSlave.GetEniSlave().DcData.OpModes.Select(x => CreateOpModeEntry1(x)).ToList();
        pOpModes = entries.AsReadOnly();
        CycleTimeNs = MasterCycleTimeNs;
      }

      Settings = CreateSettingsCore(pSlave.GetEniSlave());
      Settings2 = BuildSettings2(pSlave.GetEniSlave());
    }

    /// <summary>
    /// Same as <see cref="Write2"/>.
    /// Converts the OpMode with <see cref="ConvertOpMode2(OpModeEntry)"/> and
    /// then calls <see cref="Write2"/>.
    /// </summary>
    [Obsolete("Please use 'Write2' instead.")]
    public bool Write(DcSettings settings, bool skipUpdateDependencies = false)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(settings != null, "settings"))
      {
        var settings2 = new DcSettings2()
        {
          OpMode = ConvertOpMode2(settings.OpMode),
          DcActive = settings.DcActive
        };
        return Write2(settings2, skipUpdateDependencies);
      }
      return false;
    }

    /// <summary>
    /// Writes the given DC settings to the slave.
    /// This includes only the DC settings of the slave - not the settings of a module.
    /// </summary>
    /// <param name="settings">DC settings (not settings of a module) to write. Must not be null.</param>
    /// <param name="skipUpdateDependencies">See <see cref="EcSlave.UpdateSlaveDependencies"/>.</param>
    public bool Write2(DcSettings2 settings, bool skipUpdateDependencies = false)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(settings != null, "settings"))
      {
        this.Settings2 = settings;
        if (pSlave.GetEniSlave() == null)
        {
          return false;
        }
        // The values are copied into the device's own Settings2 before it is written. The
        // notification is raised only after this, so listeners see the new values.
        ApplyDcSettings2(Settings2, pSlave.GetEniSlave().DcData.Settings2);
        pSlave.GetEniSlave().DcData.Write2(pSlave.GetEniSlave().DcData.Settings2);
        pSlave.Device.GetEventNotifier().Notify(NotificationCode.EOnDcTabChanged, null);

        // update dependencies only if requested
        pSlave.UpdateSlaveDependencies(skipUpdateDependencies);

        return true;
      }
      return false;
    }

    /// <summary>
    /// Converts <see cref="DcSettings"/> to <see cref="EcEniSlaveDc.DcSettings"/>.
    /// Values from <paramref name="src"/> are copied to <paramref name="dst"/>.
    /// </summary>
    /// <param name="src">The usermode settings to convert. Must not be null.</param>
    /// <param name="dst">The copy target for the converted values. Must not be null.</param>
    internal static void ApplyDcSettings(
      DcSettings src,
      EcEniSlaveDc.DcSettings dst)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        if (!EcResources.Logger.InternalError.AssertArgument(dst != null, "dst"))
        {
          dst.OpMode = ToEniOpModeEntry(src.OpMode);
          dst.DcActive = src.DcActive;
        }
      }
    }

    /// <summary>
    /// Converts <see cref="DcSettings2"/> to <see cref="EcEniSlaveDc.DcSettings2"/>.
    /// Values from <paramref name="src"/> are copied to <paramref name="dst"/>.
    /// </summary>
    /// <param name="src">The usermode settings to convert. Must not be null.</param>
    /// <param name="dst">The copy target for the converted values. Must not be null.</param>
    internal static void ApplyDcSettings2(
      DcSettings2 src,
      EcEniSlaveDc.DcSettings2 dst)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        if (!EcResources.Logger.InternalError.AssertArgument(dst != null, "dst"))
        {
          dst.OpMode = ToEniOpModeEntry2(src.OpMode);
          dst.DcActive = src.DcActive;
        }
      }
    }

    /// <summary>
    /// Converts <see cref="EcEniSlaveDc.DcSettings"/> to <see cref="DcSettings"/>.
    /// </summary>
    /// <param name="slave">DC settings from <paramref name="slave"/> will be used to create a new DC settings instance. Must not be null.</param>
    /// <returns>Usermode DC settings based on the given slave. Null on error e.g. if the slave doesn't support DC.</returns>
    [Obsolete("CreateSettings is deprecated, please use CreateSettings2 instead.")]
    internal static DcSettings CreateSettings(EcEniSlave slave)
    {
      return CreateSettingsCore(slave);
    }

    /// <summary>
    /// Converts <see cref="EcEniSlaveDc.DcSettings"/> to <see cref="DcSettings"/>.
    /// </summary>
    /// <param name="slave">DC settings from <paramref name="slave"/> will be used to create a new DC settings instance. Must not be null.</param>
    /// <returns>Usermode DC settings based on the given slave. Null on error e.g. if the slave doesn't support DC.</returns>
    private static DcSettings CreateSettingsCore(EcEniSlave slave)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
      {
        var src = slave.DcData.Settings;
        var dst = new DcSettings()
        {
          OpMode = CreateOpModeEntry1(src.OpMode),
          DcActive = src.DcActive,
        };
        return dst;
      }
      return null;
    }

    /// <summary>
    /// Compares the given settings. If they differ in at least one value, then the EcSlaveDc.DcSettings should be updated.
    /// </summary>
    /// <param name="settings1">DcSettings of the usermode.</param>
    /// <param name="settings2">Current DC settings.</param>
    public static bool SettingsChanged(DcSettings2 settings1, DcSettings2 settings2)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(settings1 != null, "settings1"))
      {
        if (!EcResources.Logger.InternalError.AssertArgument(settings2 != null, "settings2"))
        {
          if (settings1.DcActive != settings2.DcActive)
          {
            return true;
          }
          // Only the register and timing fields are compared. A change to only the name,
          // description or user-defined flag is not reported as a change.
          return !EcListHelper.PropertiesEquals(
            settings1.OpMode,
            settings2.OpMode,
            new[] { nameof(OpModeEntry2.RegLatch), nameof(OpModeEntry2.RegSyncControl), nameof(OpModeEntry2.FactorCycleTimeSync0), nameof(OpModeEntry2.CycleTimeSync0), nameof(OpModeEntry2.FactorShiftTimeSync0), nameof(OpModeEntry2.ShiftTimeSync0), nameof(OpModeEntry2.FactorCycleTimeSync1), nameof(OpModeEntry2.CycleTimeSync1), nameof(OpModeEntry2.FactorShiftTimeSync1), nameof(OpModeEntry2.ShiftTimeSync1) });
        }
      }
      return false;
    }

    /// <summary>
    /// Converts <see cref="EcEniSlaveDc.DcSettings2"/> to <see cref="DcSettings2"/>.
    /// </summary>
    /// <param name="slave">DC settings from <paramref name="slave"/> will be used to create a new DC settings instance. Must not be null.</param>
    /// <returns>Usermode DC settings based on the given slave. Null on error e.g. if the slave doesn't support DC.</returns>
    internal static DcSettings2 BuildSettings2(EcEniSlave slave)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(slave != null, "slave"))
      {
        var src = slave.DcData.Settings2;
        var dst = new DcSettings2()
        {
          OpMode = CreateOpModeEntry2(src.OpMode),
          DcActive = src.DcActive,
        };
        return dst;
      }
      return null;
    }

    /// <summary>
    /// Converts <see cref="EcEniSlaveDc.OpModeEntry2"/> to <see cref="OpModeEntry2"/>.
    /// </summary>
    internal static OpModeEntry2 CreateOpModeEntry2(EcEniSlaveDc.OpModeEntry2 src)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        return new OpModeEntry2()
        {
          IsUserDefined = src.IsUserDefined,
          Name = src.Name,
          Description = src.Description,
          RegLatch = src.RegLatch,
          RegSyncControl = src.RegSyncControl,
          FactorCycleTimeSync0 = src.FactorCycleTimeSync0,
          CycleTimeSync0 = src.CycleTimeSync0,
          FactorShiftTimeSync0 = src.FactorShiftTimeSync0,
          ShiftTimeSync0 = src.ShiftTimeSync0,
          FactorCycleTimeSync1 = src.FactorCycleTimeSync1,
          CycleTimeSync1 = src.CycleTimeSync1,
          FactorShiftTimeSync1 = src.FactorShiftTimeSync1,
          ShiftTimeSync1 = src.ShiftTimeSync1,
        };
      }
      return null;
    }

    /// <summary>
    /// Converts <see cref="EcEniSlaveDc.OpModeEntry2"/> to <see cref="OpModeEntry"/>.
    /// </summary>
    public OpModeEntry ConvertOpMode2(OpModeEntry2 ecOpMode)
    {
      // A predefined entry with the same name is returned as is, without recomputing its sync
      // units. Only entries with no predefined match are converted field by field.
      var entry1 = OpModes.FirstOrDefault(x => x.IsUserDefined == false && x.Name.Equals(ecOpMode.Name));
      if(entry1 != null )
      {
        return entry1;
      }

      var entry = new OpModeEntry()
      {
        IsUserDefined = ecOpMode.Name.Equals(AppStrings.ResourceStrings.Cn()),
        Name = ecOpMode.Name,
        Description = ecOpMode.Description,
        UseSyncUnits = ecOpMode.GetHelper().SyncOutEnabled,
        AssignActivate = ecOpMode.GetHelper().AssignActivate,
        Latch0Enabled = ecOpMode.GetHelper().Latch0Enabled,
        Latch1Enabled = ecOpMode.GetHelper().Latch1Enabled
      };
      var selectedOpMode = ecOpMode;
      bool sync0Enabled = ecOpMode.GetHelper().Sync0Enabled;
      // A nonzero explicit SYNC0 cycle time means user defined. Zero means the time is derived
      // from the master cycle through the factor.
      ECylceTime sync0Mode = selectedOpMode.CycleTimeSync0 > 0 ? ECylceTime.EUserDef : ECylceTime.EMaster;
      double sync0CycleTimeFactor = 1;
      // A missing or zero SYNC0 factor means 1. A negative factor divides the master cycle and a
      // positive one multiplies it. For example, a factor of -4 with a 1000 us master cycle gives
      // 250 us, and +4 gives 4000 us.
      sync0CycleTimeFactor = (selectedOpMode.FactorCycleTimeSync0 == null || selectedOpMode.FactorCycleTimeSync0.Value == 0) ? 1 : (selectedOpMode.FactorCycleTimeSync0.Value < 0 ? 1.0 / Math.Abs(selectedOpMode.FactorCycleTimeSync0.Value) : selectedOpMode.FactorCycleTimeSync0.Value);
      // MasterCycleTimeNs is in nanoseconds, and the SyncUnit times are in microseconds. For
      // example, 1000000 ns becomes 1000.0 us.
      var sync0MasterTime = sync0CycleTimeFactor * (MasterCycleTimeNs / 1000.0);
      var sync0UserTime = selectedOpMode.CycleTimeSync0 > 0 ? selectedOpMode.CycleTimeSync0 / 1000.0 : sync0MasterTime;
      var sync0ShiftTime = selectedOpMode.ShiftTimeSync0 / 1000.0;
      // Each unit starts off, and a mode and time are set only when the helper reports the unit as
      // enabled.
      entry.SyncUnit0.Mode = ECylceTime.EOff;
      if (sync0Enabled)
      {
        if (sync0Mode == ECylceTime.EMaster)
        {
          entry.SyncUnit0.Mode = ECylceTime.EMaster;
          entry.SyncUnit0.CycleTime = sync0MasterTime;
        }
        if (sync0Mode == ECylceTime.EUserDef)
        {
          entry.SyncUnit0.Mode = ECylceTime.EUserDef;
          entry.SyncUnit0.CycleTime = sync0UserTime;
        }
        entry.SyncUnit0.ShiftTime = sync0ShiftTime;
      }
      bool sync1Enabled = ecOpMode.GetHelper().Sync1Enabled;
      // In the SYNC1 factor the sign picks the reference. A null or zero factor means user
      // defined, a positive factor scales the SYNC0 cycle, and a negative factor scales the master
      // cycle. This is the reverse of the SYNC0 convention, where a negative factor divides.
      ECylceTime sync1Mode = selectedOpMode.FactorCycleTimeSync1 == null || selectedOpMode.FactorCycleTimeSync1.Value == 0 ? ECylceTime.EUserDef : (selectedOpMode.FactorCycleTimeSync1.Value >= 0 ? ECylceTime.ESyncUnit0 : ECylceTime.EMaster);
      double sync1CycleTimeFactor = 1;
      // Only a negative SYNC1 factor feeds the master-based time. For example, -2 with a 1000 us
      // master cycle gives 2000 us. Any other value leaves the factor at 1.
      if (selectedOpMode.FactorCycleTimeSync1 != null)
      {
        if (selectedOpMode.FactorCycleTimeSync1.Value < 0)
        {
          sync1CycleTimeFactor = Math.Abs(selectedOpMode.FactorCycleTimeSync1.Value);
        }
      }
      var sync1MasterTime = ((MasterCycleTimeNs / 1000.0) * sync1CycleTimeFactor);
      double sync1CycleTimeFactor2 =1;
      // Only a positive SYNC1 factor scales the SYNC0 cycle. For example, +3 with a 500 us SYNC0
      // cycle gives 1500 us.
      if (selectedOpMode.FactorCycleTimeSync1 != null)
      {
        if (selectedOpMode.FactorCycleTimeSync1.Value > 0)
        {
          sync1CycleTimeFactor2 = Math.Abs(selectedOpMode.FactorCycleTimeSync1.Value);
        }
      }
      // The SYNC0 cycle is taken from whichever SYNC0 mode was derived, even when SYNC0 itself is
      // disabled. This keeps the SYNC1 time defined without a valid SYNC0 unit.
      var sync1Sync0Time = ((sync0Mode == ECylceTime.EMaster ? sync0MasterTime : sync0UserTime)) * sync1CycleTimeFactor2;
      // A zero CycleTimeSync1 falls back to the SYNC0-based time, so the user-defined branch
      // always has a usable value.
      var sync1UserTime = selectedOpMode.CycleTimeSync1 > 0 ? selectedOpMode.CycleTimeSync1 / 1000.0 : sync1Sync0Time;
      var sync1ShiftTime = selectedOpMode.ShiftTimeSync1 / 1000.0;
      entry.SyncUnit1.Mode = ECylceTime.EOff;
      if (sync1Enabled)
      {
        if (sync1Mode == ECylceTime.EMaster)
        {
          entry.SyncUnit1.Mode = ECylceTime.EMaster;
          entry.SyncUnit1.CycleTime = sync1MasterTime;
        }
        if (sync1Mode == ECylceTime.ESyncUnit0)
        {
          entry.SyncUnit1.Mode = ECylceTime.ESyncUnit0;
          entry.SyncUnit1.CycleTime = sync1Sync0Time;
        }
        if (sync1Mode == ECylceTime.EUserDef)
        {
          entry.SyncUnit1.Mode = ECylceTime.EUserDef;
          entry.SyncUnit1.CycleTime = sync1UserTime;
        }
        entry.SyncUnit1.ShiftTime = sync1ShiftTime;
      }
      // SYNC1 cannot follow a SYNC0 unit that is off, so the mode is turned into user defined. The
      // cycle time computed from the SYNC0 value is kept.
      if (entry.SyncUnit0.Mode == ECylceTime.EOff && entry.SyncUnit1.Mode == ECylceTime.ESyncUnit0)
      {
        entry.SyncUnit1.Mode = ECylceTime.EUserDef;
      }
      return entry;
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry"/> to <see cref="OpModeEntry2"/>.
    /// A non user defined entry is looked up by name. Otherwise the user defined entry
    /// is updated with the values of <paramref name="ecOpMode"/> and returned.
    /// </summary>
    /// <returns>The matching entry, null if there is no user defined entry.</returns>
    public OpModeEntry2 ConvertOpMode2(OpModeEntry ecOpMode)
    {
      // Predefined entries are returned unchanged. Any other entry is written into the single
      // user-defined entry of OpModes2, which is changed in place and shared with that list.
      var entry2 = OpModes2.FirstOrDefault(x => x.IsUserDefined == false && x.Name.Equals(ecOpMode.Name));
      if (entry2 != null)
      {
        return entry2;
      }

      // When OpModes2 has no user-defined entry, the mode cannot be represented and the method
      // returns null.
      var userDefined = OpModes2.FirstOrDefault(x => x.Name.Equals(AppStrings.ResourceStrings.Cn()));
      if (userDefined == null)
      {
        return null;
      }

      // An entry with the same description seeds the user-defined entry first. The sync unit
      // values below then overwrite the SYNC fields.
      var sameDescription = OpModes2.FirstOrDefault(x => x.Description.Equals(ecOpMode.Description));
      if (sameDescription != null)
      {
        UpdateUserDefinedOpMode(sameDescription, userDefined);
      }

      var selectedOpMode = ecOpMode;
      userDefined.Description = selectedOpMode.Description;
      userDefined.GetHelper().SyncOutEnabled = ecOpMode.UseSyncUnits;
      if (selectedOpMode.SyncUnit0.Mode != ECylceTime.EOff)
      {
        userDefined.GetHelper().Sync0Enabled = true;
        userDefined.ShiftTimeSync0 = (int)(selectedOpMode.SyncUnit0.ShiftTime * 1000.0);
        // A cycle time of zero is replaced by the master cycle in microseconds. This writes back
        // into the caller's SyncUnit object.
        if (selectedOpMode.SyncUnit0.CycleTime == 0)
        {
          selectedOpMode.SyncUnit0.CycleTime = MasterCycleTimeNs / 1000.0;
        }
        if (selectedOpMode.SyncUnit0.Mode == ECylceTime.EMaster)
        {
          userDefined.CycleTimeSync0 = 0;
          // Master mode stores a factor and a zero explicit time. Together these make the forward
          // conversion choose master mode again.
          userDefined.FactorCycleTimeSync0 = EcEniSlaveDc.CalcMultiplicator(MasterCycleTimeNs / 1000.0, selectedOpMode.SyncUnit0.CycleTime);
        }
        else if (selectedOpMode.SyncUnit0.Mode == ECylceTime.EUserDef)
        {
          // The time is converted from microseconds to nanoseconds and truncated by the uint cast.
          // For example, 250.7 us becomes 250700.
          userDefined.CycleTimeSync0 = (uint)(selectedOpMode.SyncUnit0.CycleTime * 1000.0);
          userDefined.FactorCycleTimeSync0 = null;
        }
      }
      else
      {
        userDefined.GetHelper().Sync0Enabled = false;
      }

      if (selectedOpMode.SyncUnit1.Mode != ECylceTime.EOff)
      {
        userDefined.GetHelper().Sync1Enabled = true;
        userDefined.ShiftTimeSync1 = (int)(selectedOpMode.SyncUnit1.ShiftTime * 1000.0);
        if (selectedOpMode.SyncUnit1.CycleTime == 0)
        {
          selectedOpMode.SyncUnit1.CycleTime = MasterCycleTimeNs / 1000.0;
        }
        if (selectedOpMode.SyncUnit1.Mode == ECylceTime.EMaster)
        {
          userDefined.CycleTimeSync1 = 0;
          // Negating the multiplicator marks the SYNC1 factor as relative to the master. A result
          // of zero or more is forced to -1 so that it still reads as master mode.
          userDefined.FactorCycleTimeSync1 = EcEniSlaveDc.CalcMultiplicator(MasterCycleTimeNs / 1000.0, selectedOpMode.SyncUnit1.CycleTime) * -1;
          if (userDefined.FactorCycleTimeSync1 >= 0)
          {
            userDefined.FactorCycleTimeSync1 = -1;
          }
        }
        else if (selectedOpMode.SyncUnit1.Mode == ECylceTime.ESyncUnit0)
        {
          userDefined.CycleTimeSync1 = 0;
          userDefined.FactorCycleTimeSync1 = EcEniSlaveDc.CalcMultiplicator(selectedOpMode.SyncUnit0.CycleTime, selectedOpMode.SyncUnit1.CycleTime);
          // A positive factor marks the SYNC1 cycle as relative to SYNC0. A result of zero or less
          // is forced to 1 so that it cannot read as user defined or master.
          if (userDefined.FactorCycleTimeSync1 <= 0)
          {
            userDefined.FactorCycleTimeSync1 = 1;
          }
        }
        else if (selectedOpMode.SyncUnit1.Mode == ECylceTime.EUserDef)
        {
          userDefined.CycleTimeSync1 = (uint)(selectedOpMode.SyncUnit1.CycleTime * 1000.0);
          // A null factor together with an explicit time is read back as user defined.
          userDefined.FactorCycleTimeSync1 = null;
        }
      }
      else
      {
        userDefined.GetHelper().Sync1Enabled = false;
      }
      return userDefined;
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry2"/> to <see cref="EcEniSlaveDc.OpModeEntry2"/>.
    /// </summary>
    internal static EcEniSlaveDc.OpModeEntry2 ToEniOpModeEntry2(OpModeEntry2 src)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        return new EcEniSlaveDc.OpModeEntry2()
        {
          IsUserDefined = src.IsUserDefined,
          Name = src.Name,
          Description = src.Description,
          RegLatch = src.RegLatch,
          RegSyncControl = src.RegSyncControl,
          FactorCycleTimeSync0 = src.FactorCycleTimeSync0,
          CycleTimeSync0 = src.CycleTimeSync0,
          FactorShiftTimeSync0 = src.FactorShiftTimeSync0,
          ShiftTimeSync0 = src.ShiftTimeSync0,
          FactorCycleTimeSync1 = src.FactorCycleTimeSync1,
          CycleTimeSync1 = src.CycleTimeSync1,
          FactorShiftTimeSync1 = src.FactorShiftTimeSync1,
          ShiftTimeSync1 = src.ShiftTimeSync1,
        };
      }
      return null;
    }

    /// <summary>
    /// Converts <see cref="EcEniSlaveDc.OpModeEntry"/> to <see cref="OpModeEntry"/>.
    /// </summary>
    internal static OpModeEntry CreateOpModeEntry1(EcEniSlaveDc.OpModeEntry src)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        return new OpModeEntry()
        {
          IsUserDefined = src.IsUserDefined,
          Name = src.Name,
          Description = src.Description,
          UseSyncUnits = src.UseSyncUnits,
          AssignActivate = src.AssignActivate,
          Latch0Enabled = src.Latch0Enabled,
          Latch1Enabled = src.Latch1Enabled,
          SyncUnit0 = CreateSyncUnit(src.SyncUnit0),
          SyncUnit1 = CreateSyncUnit(src.SyncUnit1),
        };
      }
      return null;
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry"/> to <see cref="EcEniSlaveDc.OpModeEntry"/>.
    /// </summary>
    internal static EcEniSlaveDc.OpModeEntry ToEniOpModeEntry(OpModeEntry src)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        return new EcEniSlaveDc.OpModeEntry()
        {
          IsUserDefined = src.IsUserDefined,
          Name = src.Name,
          Description = src.Description,
          UseSyncUnits = src.UseSyncUnits,
          AssignActivate = src.AssignActivate,
          Latch0Enabled = src.Latch0Enabled,
          Latch1Enabled = src.Latch1Enabled,
          SyncUnit0 = UpdateSyncUnit(src.SyncUnit0),
          SyncUnit1 = UpdateSyncUnit(src.SyncUnit1),
        };
      }
      return null;
    }

    /// <summary>
    /// Copies all properties that might be changed by CreateOpModeEntry from
    /// <paramref name="src"/> to <paramref name="dst"/>.
    /// <see cref="OpModeEntry.IsUserDefined"/> and <see cref="OpModeEntry.Name"/>
    /// will not be copied as they are the key of the entry.
    /// </summary>
    /// <param name="src">Copy the properties FROM. Must not be null.</param>
    /// <param name="dst">Copy the properties INTO. Must not be null.</param>
    public static void UpdateUserDefinedOpMode(OpModeEntry src, OpModeEntry dst)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        if (!EcResources.Logger.InternalError.AssertArgument(dst != null, "dst"))
        {
          dst.Description = src.Description;
          dst.UseSyncUnits = src.UseSyncUnits;
          dst.AssignActivate = src.AssignActivate;
          dst.Latch0Enabled = src.Latch0Enabled;
          dst.Latch1Enabled = src.Latch1Enabled;
          dst.SyncUnit0.Mode = src.SyncUnit0.Mode;
          dst.SyncUnit0.CycleTime = src.SyncUnit0.CycleTime;
          dst.SyncUnit0.ShiftTime = src.SyncUnit0.ShiftTime;
          dst.SyncUnit1.Mode = src.SyncUnit1.Mode;
          dst.SyncUnit1.CycleTime = src.SyncUnit1.CycleTime;
          dst.SyncUnit1.ShiftTime = src.SyncUnit1.ShiftTime;
        }
      }
    }


    /// <summary>
    /// Copies all properties that might be changed by CreateOpModeEntry from
    /// <paramref name="src"/> to <paramref name="dst"/>.
    /// <see cref="OpModeEntry.IsUserDefined"/> and <see cref="OpModeEntry.Name"/>
    /// will not be copied as they are the key of the entry.
    /// </summary>
    /// <param name="src">Copy the properties FROM. Must not be null.</param>
    /// <param name="dst">Copy the properties INTO. Must not be null.</param>
    public static void UpdateUserDefinedOpMode(OpModeEntry2 src, OpModeEntry2 dst)
    {
      if (!EcResources.Logger.InternalError.AssertArgument(src != null, "src"))
      {
        if (!EcResources.Logger.InternalError.AssertArgument(dst != null, "dst"))
        {
          dst.Description = src.Description;
          dst.RegLatch = src.RegLatch;
          dst.RegSyncControl = src.RegSyncControl;
          dst.FactorCycleTimeSync0 = src.FactorCycleTimeSync0;
          dst.CycleTimeSync0 = src.CycleTimeSync0;
          dst.FactorShiftTimeSync0 = src.FactorShiftTimeSync0;
          dst.ShiftTimeSync0 = src.ShiftTimeSync0;
          dst.FactorCycleTimeSync1 = src.FactorCycleTimeSync1;
          dst.CycleTimeSync1 = src.CycleTimeSync1;
          dst.FactorShiftTimeSync1 = src.FactorShiftTimeSync1;
          dst.ShiftTimeSync1 = src.ShiftTimeSync1;
        }
      }
    }

    private static SyncUnit CreateSyncUnit(EcEniSlaveDc.SyncUnit src)
    {
      return new SyncUnit()
      {
        Mode = (ECylceTime)src.Mode,
        CycleTime = src.CycleTime,
        ShiftTime = src.ShiftTime
      };
    }

    private static EcEniSlaveDc.SyncUnit UpdateSyncUnit(SyncUnit src)
    {
      return new EcEniSlaveDc.SyncUnit()
      {
        Mode = (EcEniSlaveDc.ECylceTime)src.Mode,
        CycleTime = src.CycleTime,
        ShiftTime = src.ShiftTime
      };
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry2"/> to <see cref="OpModeEntry"/> and converts the
    /// SupSyncUnit 0 and returns it.
    /// </summary>
    /// <param name="ecOpMode">The EC OpMode to convert.</param>
    /// <returns>Returns the corresponding usermode OpMode.</returns>
    public SyncUnit CalculateSyncUnit0(OpModeEntry2 ecOpMode)
    {
      var usedOpMode = ConvertOpMode2(ecOpMode);
      return usedOpMode.SyncUnit0;
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry2"/> to <see cref="OpModeEntry"/> and converts the
    /// SupSyncUnit 1 and returns it.
    /// </summary>
    /// <param name="ecOpMode">The EC OpMode to convert.</param>
    /// <returns>Returns the corresponding usermode OpMode.</returns>
    public SyncUnit CalculateSyncUnit1(OpModeEntry2 ecOpMode)
    {
      var usedOpMode = ConvertOpMode2(ecOpMode);
      return usedOpMode.SyncUnit1;
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry2"/> to <see cref="OpModeEntry"/> and converts the
    /// SupSyncUnit 0 update the EC OpMode to the new converted values.
    /// </summary>
    /// <param name="ecOpMode">The EC OpMode to update.</param>
    /// <param name="syncUnit">The values for the SyncUnit0 of the EC OpMode.</param>
    public void UpdateSyncUnit0(OpModeEntry2 ecOpMode, SyncUnit syncUnit)
    {
      // The entry goes through a round trip: it is converted to the usermode form, SyncUnit0 is
      // replaced, and it is converted back. Only the SYNC0 fields are copied into ecOpMode, so the
      // other fields keep their values.
      var usedOpMode = ConvertOpMode2(ecOpMode);
      usedOpMode.SyncUnit0 = syncUnit;
      var rv = ConvertOpMode2(usedOpMode);
      ecOpMode.GetHelper().Sync0Enabled = rv.GetHelper().Sync0Enabled;
      ecOpMode.CycleTimeSync0 = rv.CycleTimeSync0;
      ecOpMode.FactorCycleTimeSync0 = rv.FactorCycleTimeSync0;
      ecOpMode.ShiftTimeSync0 = rv.ShiftTimeSync0;
    }

    /// <summary>
    /// Converts <see cref="OpModeEntry2"/> to <see cref="OpModeEntry"/> and converts the
    /// SupSyncUnit 1 update the EC OpMode to the new converted values.
    /// </summary>
    /// <param name="ecOpMode">The EC OpMode to update.</param>
    /// <param name="syncUnit">The values for the SyncUnit1 of the EC OpMode.</param>
    public void UpdateSyncUnit1(OpModeEntry2 ecOpMode, SyncUnit syncUnit)
    {
      // This is the same round trip as for SYNC0. Only the SYNC1 fields are copied back.
      var usedOpMode = ConvertOpMode2(ecOpMode);
      usedOpMode.SyncUnit1 = syncUnit;
      var rv = ConvertOpMode2(usedOpMode);
      ecOpMode.GetHelper().Sync1Enabled = rv.GetHelper().Sync1Enabled;
      ecOpMode.CycleTimeSync1 = rv.CycleTimeSync1;
      ecOpMode.FactorCycleTimeSync1 = rv.FactorCycleTimeSync1;
      ecOpMode.ShiftTimeSync1 = rv.ShiftTimeSync1;
    }

    /// <summary>
    /// Settings of a SYNC unit.
    /// </summary>
    [XmlType("DcSyncUnit")]
    public class SyncUnit
    {
      /// <summary>
      /// OFF, Master cycle time, SyncUnit 0 cycle time or user defined time.
      /// </summary>
      public ECylceTime Mode { get; set; }

      /// <summary>
      /// The cycle time.
      /// </summary>
      public double CycleTime { get; set; }

      /// <summary>
      /// The shift time.
      /// </summary>
      public double ShiftTime { get; set; }
    }
    /// <summary>
    /// Operation mode entry.
    /// </summary>
    public class OpModeEntry
    {
      /// <summary>
      /// Is this a user defined Operation Mode.
      /// </summary>
      public bool IsUserDefined { get; set; }

      /// <summary>
      /// The name.
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// The description.
      /// </summary>
      public string Description { get; set; }

      /// <summary>
      /// If the sync units are used.
      /// </summary>
      public bool UseSyncUnits { get; set; }

      /// <summary>
      /// Assign activate information.
      /// </summary>
      public ushort AssignActivate { get; set; }

      /// <summary>
      /// Latch 0.
      /// </summary>
      public bool Latch0Enabled { get; set; }

      /// <summary>
      /// Latch 1.
      /// </summary>
      public bool Latch1Enabled { get; set; }

      /// <summary>
      /// Sync unit 0.
      /// </summary>
      public SyncUnit SyncUnit0 { get; set; }

      /// <summary>
      /// Sync unit 1.
      /// </summary>
      public SyncUnit SyncUnit1 { get; set; }

      /// <summary>
      /// Can be used to search an entry in a dictionary.
      /// </summary>
      public string SearchKey
      {
        get
        {
          if (!EcResources.Logger.InternalError.AssertArgument(Name != null, "Name"))
          {
            // The user-defined entry is keyed by its name alone, so its description can change
            // without changing its key. Other entries combine name and description.
            if (Name.Equals(AppStrings.ResourceStrings.Cn()))
            {
              return Name;
            }
            return Name + "_" + Description;
          }
          return null;
        }
      }
      /// <summary>
      /// Constructor.
      /// </summary>
      public OpModeEntry()
      {
        SyncUnit0 = new SyncUnit();
        SyncUnit1 = new SyncUnit();
      }

      /// <summary>
      /// Returns a <see cref="System.String"/> that represents this instance.
      /// </summary>
      /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
      public override string ToString()
      {
        return Description != null ? Description : Name;
      }
    }

    /// <summary>
    /// Operation mode entry.
    /// </summary>
    public class OpModeEntry2 : EcEniSlaveDc.IOpModeEntry
    {
      /// <summary>
      /// Holds additional data for backward compatibility.
      /// </summary>
      private readonly EcEniSlaveDc.OpModeEntryHelper mHelper;

      /// <summary>
      /// Is this a user defined Operation Mode.
      /// </summary>
      public bool IsUserDefined { get; set; }

      /// <summary>
      /// The name.
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// The description.
      /// </summary>
      public string Description { get; set; }

      /// <summary>
      /// Register latch.
      /// </summary>
      public byte RegLatch { get; set; }

      /// <summary>
      /// Register Sync control.
      /// </summary>
      public byte RegSyncControl { get; set; }

      /// <summary>
      /// Factor for cycle time 0.
      /// </summary>
      public int? FactorCycleTimeSync0 { get; set; }

      /// <summary>
      /// Cycle time.
      /// </summary>
      public uint CycleTimeSync0 { get; set; }

      /// <summary>
      /// Factor for shift time 0.
      /// </summary>
      public int? FactorShiftTimeSync0 { get; set; }

      /// <summary>
      /// Shift time.
      /// </summary>
      public int ShiftTimeSync0 { get; set; }

      /// <summary>
      /// Factor for cycle time 1.
      /// </summary>
      public int? FactorCycleTimeSync1 { get; set; }

      /// <summary>
      /// Cycle time.
      /// </summary>
      public uint CycleTimeSync1 { get; set; }

      /// <summary>
      /// Factor for shift time 1.
      /// </summary>
      public int? FactorShiftTimeSync1 { get; set; }

      /// <summary>
      /// Shift time.
      /// </summary>
      public int ShiftTimeSync1 { get; set; }

      /// <summary>
      /// Returns the helper holding the additional data.
      /// </summary>
      internal EcEniSlaveDc.OpModeEntryHelper GetHelper()
      {
        return mHelper;
      }

      /// <summary>
      /// Can be used to search an entry in a dictionary.
      /// </summary>
      public string SearchKey
      {
        get
        {
          if (!EcResources.Logger.InternalError.AssertArgument(Name != null, "Name"))
          {
            if (Name.Equals(AppStrings.ResourceStrings.Cn()))
            {
              return Name;
            }
            return Name + "_" + Description;
          }
          return null;
        }
      }
      /// <summary>
      /// Constructor.
      /// </summary>
      public OpModeEntry2()
      {
        mHelper = new EcEniSlaveDc.OpModeEntryHelper(this);
      }

      /// <summary>
      /// Returns a <see cref="System.String"/> that represents this instance.
      /// </summary>
      /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
      public override string ToString()
      {
        return Description != null ? Description : Name;
      }
    }

    /// <summary>
    /// All DC settings.
    /// </summary>
    public class DcSettings
    {
      /// <summary>
      /// Operation mode.
      /// </summary>
      public OpModeEntry OpMode { get; set; }

      /// <summary>
      /// DC Active.
      /// </summary>
      public bool DcActive { get; set; }
    }

    /// <summary>
    /// All DC settings.
    /// </summary>
    public class DcSettings2
    {
      /// <summary>
      /// Operation mode.
      /// </summary>
      public OpModeEntry2 OpMode { get; set; }

      /// <summary>
      /// DC Active.
      /// </summary>
      public bool DcActive { get; set; }
    }

    /// <summary>
    /// All possible cycle time setting types.
    /// </summary>
    public enum ECylceTime
    {
      /// <summary>
      /// Deactivate SYNC unit.
      /// </summary>
      EOff = 0,

      /// <summary>
      /// Use the cycle frequeny of the master (task).
      /// </summary>
      EMaster = 1,

      /// <summary>
      /// Use the cycle frequeny of the SYNC unit 0 (task).
      /// </summary>
      ESyncUnit0 = 2,

      /// <summary>
      /// Use the user defined value.
      /// </summary>
      EUserDef = 3
    }
  }
}
