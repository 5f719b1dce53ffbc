using System;
using System.IO;
using System.Linq;
using System.Xml;
using EcEniEngine;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Master configuration screens (DC, DAQ, scripts, triggers, simulator) through the core calls
  /// 006's item view models make for them; each change is checked in the project saved and loaded
  /// again.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class MasterConfigTests
  {
    /// <summary>Saves the project and loads it again; returns the loaded master.</summary>
    private static EcDevice SaveAndLoad(EcAppInstance app)
    {
      string file = TestEnvironment.TempFile("project.ecc");
      // Load reads the file back into app.Configuration. Callers must use the returned device, not
      // one they held before. Assert.Single requires the project to have exactly one master.
      Assert.True(app.Configuration.Save(file));
      Assert.True(app.Configuration.Load(File.OpenRead(file), file));
      return Assert.Single(app.Configuration.Devices);
    }

    // DC: CfgMasterDcViewModel setters (SelectedRefClock, DcMode, SyncWindowMonitoringActive,
    // SystemTime64BitActive), each writing the whole settings object back
    [Fact]
    public void DcSettingsAreSavedWithTheProject()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        uint refClock = device.Slaves[1].Address;
        EcDeviceCfgSettings.DeviceSettings settings = device.SettingsData.Settings;
        Assert.Null(settings.ManualRefClock);
        // Finds the same slave as refClock only while slave display names are unique.
        settings.ManualRefClock = device.Slaves.FirstOrDefault(s => s.DisplayName == device.Slaves[1].DisplayName).Address;
        settings.DcMode = EcDeviceCfgSettings.SettingsDcMode.EDcModeMasterShift;
        // Toggled rather than set, so the saved value differs from the default whichever it is.
        // Both values are captured before the write so they can be compared after loading.
        settings.SyncWindowMonitoring = !settings.SyncWindowMonitoring;
        settings.SystemTime64Bit = !settings.SystemTime64Bit;
        bool syncWindow = settings.SyncWindowMonitoring, time64 = settings.SystemTime64Bit;
        Assert.True(device.SettingsData.Write(settings, false));

        settings = SaveAndLoad(app).SettingsData.Settings;
        // Object arrays compare element by element with Equals. A nullable ManualRefClock boxes to
        // a plain uint, so it equals refClock.
        Assert.Equal(new object[] { refClock, EcDeviceCfgSettings.SettingsDcMode.EDcModeMasterShift, syncWindow, time64 },
          new object[] { settings.ManualRefClock, settings.DcMode, settings.SyncWindowMonitoring, settings.SystemTime64Bit });
      }
    }

    // DAQ: CfgMasterDaqViewModel.AddRecorder, EditVariable (records a variable), NewTrigger
    // (value and variable triggers), ExportRecorder; the recorder is saved with the project
    [Fact]
    public void DaqRecorderIsSavedWithTheProjectAndExported()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        // With no recorders yet, Count + 1 gives "Recorder 1", as asserted after loading.
        var recorder = new EcDeviceCfgDaq.Recorder { Settings = { Name = "Recorder " + (device.Daq.Recorders.Count + 1), File = "Recorder.mf4" } };
        Assert.True(device.Daq.AddRecorder(recorder));
        Assert.True(device.Daq.AddVariable(recorder, new EcDeviceCfgDaq.Variable { Name = "Slave.In" }));
        Assert.True(device.Daq.AddTrigger(recorder, new EcDeviceCfgDaq.Trigger
        {
          LeftVariable = "Slave.In", RightValue = "5", Operator = EcDeviceCfgDaq.EOperator.EGreater, Enable = true, Start = true
        }));
        Assert.True(device.Daq.AddTrigger(recorder, new EcDeviceCfgDaq.Trigger
        {
          LeftVariable = "Slave.In", RightVariable = "Slave.Out", Operator = EcDeviceCfgDaq.EOperator.EEqual, Count = 3
        }));

        device = SaveAndLoad(app);
        recorder = Assert.Single(device.Daq.Recorders);
        Assert.Equal(new[] { "Recorder 1", "Recorder.mf4" }, new[] { recorder.Settings.Name, recorder.Settings.File });
        Assert.Equal(new[] { "Slave.In" }, recorder.Variables.Select(v => v.Name));
        // The value trigger keeps RightVariable null and the variable trigger keeps RightValue
        // null. The add order is kept through save and load.
        Assert.Equal(new[] { "5", null }, recorder.Triggers.Select(t => t.RightValue));
        Assert.Equal(new[] { null, "Slave.Out" }, recorder.Triggers.Select(t => t.RightVariable));
        Assert.Equal(new[] { EcDeviceCfgDaq.EOperator.EGreater, EcDeviceCfgDaq.EOperator.EEqual }, recorder.Triggers.Select(t => t.Operator).ToArray());
        Assert.Equal(3u, recorder.Triggers[1].Count);

        // The export puts the value trigger and the variable trigger each in its own group.
        string file = TestEnvironment.TempFile("recorder.xml");
        Assert.True(device.Daq.ExportRecorder(recorder, file));
        var doc = new XmlDocument();
        doc.Load(file);
        Assert.Equal(EcSchemaConstants.EDaq, doc.DocumentElement.Name);
        // Exported element names end in an index, 0 for the first of each kind.
        Assert.Equal("Slave.In", doc.GetElementsByTagName(EcSchemaConstants.EVariable + 0)[0].InnerText);
        Assert.Equal("5", doc.GetElementsByTagName(EcSchemaConstants.EVariableTrigger + 0)[0][EcSchemaConstants.ERightValue].InnerText);
        Assert.Equal("Slave.Out", doc.GetElementsByTagName(EcSchemaConstants.EVariableVariableTrigger + 0)[0][EcSchemaConstants.ERightVariable].InnerText);

        Assert.True(device.Daq.RemoveRecorder(recorder));
        // Saving again after removal shows that the removal reaches the saved project.
        Assert.Empty(SaveAndLoad(app).Daq.Recorders);
      }
    }

    // DAQ: ExportRecorder in the program, whose start switches on EcEniEngineDefaults.EnhancedUtf8Support
    [Fact]
    public void DaqRecorderIsExportedWithEnhancedUtf8Support()
    {
      // This is a static default. The finally block switches it off again so the other tests run
      // without it.
      EcEniEngineDefaults.EnhancedUtf8Support = true;
      try
      {
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
          var recorder = new EcDeviceCfgDaq.Recorder { Settings = { Name = "Recorder 1", File = "Recorder.mf4" } };
          Assert.True(device.Daq.AddRecorder(recorder));
          string file = TestEnvironment.TempFile("recorder_utf8.xml");
          Assert.True(device.Daq.ExportRecorder(recorder, file));
          var doc = new XmlDocument();
          doc.Load(file);
          Assert.Equal(EcSchemaConstants.EDaq, doc.DocumentElement.Name);
        }
      }
      finally
      {
        EcEniEngineDefaults.EnhancedUtf8Support = false;
      }
    }

    // Scripts: CfgMasterScriptsViewModel setters change the device's script settings in place
    [Fact]
    public void ScriptSettingsAreSavedWithTheProject()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        EcDeviceCfgScripts.DeviceScriptSettings scripts = device.ScriptsData.Settings;
        Assert.False(scripts.EnableStartTargetScan);
        // These settings are changed in place with no Write call; saving reads them from this same
        // object.
        scripts.EnableStartTargetScan = true;
        scripts.EnableStartTargetScanDelay = true;
        scripts.StartTargetScanScript = Path.Combine(TestEnvironment.Folder, "scan.txt");
        scripts.StartTargetScanDelay = 250;
        scripts.EnableStopAppDiag = false;

        scripts = SaveAndLoad(app).ScriptsData.Settings;
        // 250u because StartTargetScanDelay is unsigned: a boxed int would not equal a boxed uint.
        Assert.Equal(new object[] { true, true, Path.Combine(TestEnvironment.Folder, "scan.txt"), 250u, false },
          new object[] { scripts.EnableStartTargetScan, scripts.EnableStartTargetScanDelay, scripts.StartTargetScanScript,
            scripts.StartTargetScanDelay, scripts.EnableStopAppDiag });
      }
    }

    // Triggers: CfgMasterTriggerViewModel.NewTrigger (variable trigger) and
    // CfgMasterNotificationTriggerViewModel.NewTrigger (notification of a slave), then DeleteTrigger
    [Fact]
    public void TriggersAreSavedWithTheProjectAndDeletedAgain()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        Assert.True(device.Trigger.AddTrigger(new EcDeviceCfgTrigger.VariableTrigger
        {
          Id = 0, LeftVariable = "Slave.In", RightOperand = "7", CompareWithValue = true,
          Operator = EcDeviceCfgTrigger.ETriggerOperator.ENotEqual, Enable = true
        }));
        // Taken from the static list so loading accepts the value. The list must have at least two
        // entries.
        string notification = EcDeviceCfgTrigger.NotificationTrigger.Notifications[1];
        Assert.True(device.Trigger.AddTrigger(new EcDeviceCfgTrigger.NotificationTrigger
        {
          Id = 0, Slave = new EcDeviceCfgTrigger.NotificationSlave { Name = device.Slaves[0].DisplayName, PhysAddr = device.Slaves[0].Address },
          Notification = notification, Enable = true, DoNotStop = true
        }));

        device = SaveAndLoad(app);
        EcDeviceCfgTrigger.VariableTrigger variable = Assert.Single(device.Trigger.VariableTriggers);
        Assert.Equal(new object[] { "Slave.In", "7", true, EcDeviceCfgTrigger.ETriggerOperator.ENotEqual, true },
          new object[] { variable.LeftVariable, variable.RightOperand, variable.CompareWithValue, variable.Operator, variable.Enable });
        EcDeviceCfgTrigger.NotificationTrigger notify = Assert.Single(device.Trigger.NotificationTriggers);
        // The slave is checked by physical address, not by name.
        Assert.Equal(new object[] { device.Slaves[0].Address, notification, true },
          new object[] { notify.Slave.PhysAddr, notify.Notification, notify.DoNotStop });

        Assert.True(device.Trigger.RemoveTrigger(variable));
        Assert.True(device.Trigger.RemoveTrigger(notify));
        device = SaveAndLoad(app);
        Assert.Empty(device.Trigger.VariableTriggers);
        Assert.Empty(device.Trigger.NotificationTriggers);
      }
    }

    // Simulator: CfgMasterSimulatorViewModel.SimulatorRasPort and SimulatorLicenseKey
    [Fact]
    public void SimulatorSettingsAreSavedWithTheProject()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        device.SettingsData.Settings.SimulatorRasPort = 6001;
        // Each setting is written back on its own, once per changed value.
        Assert.True(device.SettingsData.Write(device.SettingsData.Settings, false));
        device.SettingsData.Settings.SimulatorLicenseKey = "key";
        Assert.True(device.SettingsData.Write(device.SettingsData.Settings, false));

        EcDeviceCfgSettings.DeviceSettings settings = SaveAndLoad(app).SettingsData.Settings;
        // (ushort) is needed because a boxed int 6001 does not equal a boxed ushort.
        Assert.Equal(new object[] { (ushort)6001, "key" }, new object[] { settings.SimulatorRasPort, settings.SimulatorLicenseKey });
      }
    }
  }
}
