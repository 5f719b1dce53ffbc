using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using EcViewPlugin;
using EcWrapperDotNet;
using SeldaLor;
using Xunit;
using R = SeldaLor.AppStrings.ResourceStrings;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Device settings jobs (connection options, EoE endpoint, capture file) through the core as 006's
  /// view models write and read them, on the stand-in's in-memory bus; and the core side of a
  /// plug-in command.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class SettingsTests : IDisposable
  {
    private readonly List<KeyValuePair<SeldaLorCode, object[]>> _notes = new List<KeyValuePair<SeldaLorCode, object[]>>();
    private readonly EcAppInstance _app;
    private readonly EcDevice _device;

    public SettingsTests()
    {
      EcBus.Clear();
      EcBus.AddSlave("Slave1", TestEnvironment.VendorId, TestEnvironment.ProductCode, TestEnvironment.RevisionNo, 1001);
      EcBus.AddSlave("Slave2", TestEnvironment.VendorId, TestEnvironment.ProductCode, TestEnvironment.RevisionNo, 1002);
      _app = TestEnvironment.CreateApp(new ErrorHandler(_notes));
      _device = TestEnvironment.AddLocalDevice(_app);
    }

    public void Dispose()
    {
      _device.Disconnect();
      _app.Dispose();
      EcBus.Clear();
    }

    // CfgMasterGeneralViewModel (link layer, mode) and the command line's REMOTE= parameter
    // (remote group) write the connection options into the device; they are saved with the
    // project, and the loaded device connects with them.
    [Fact]
    public void ConnectionOptionsAreSavedWithTheProjectAndUsedByConnect()
    {
      _device.Emi.RemoteSystemGrp[R.gp()].Value = "127.0.0.1";
      _device.Emi.RemoteSystemGrp[R.gq()].Value = "6000";
      var project = new MemoryStream();
      Assert.True(_app.Configuration.Save(project, true));

      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        Assert.True(app.Configuration.Load(new MemoryStream(project.ToArray()), ""));
        EcDevice device = Assert.Single(app.Configuration.Devices);
        Assert.Equal("127.0.0.1", device.Emi.RemoteSystemGrp[R.gp()].Value);
        Assert.Equal("6000", device.Emi.RemoteSystemGrp[R.gq()].Value);
        Assert.Equal(EcDeviceCfgSettings.MasterMode.ELocal, device.SettingsData.Settings.Mode);
        Assert.Equal(EcDefaultSettings.EcLinkLayerIntelGbeName, device.LinkLayer);
        try
        {
          Assert.True(device.Connect());
          Assert.True(device.Scan(true, false));
          Assert.Equal(2, device.Slaves.Count);
        }
        finally
        {
          device.Disconnect();
        }
      }
    }

    // DeviceViewModel.ShowEoeEndpoint writes the endpoint driver flag and the adapter id
    [Fact]
    public void EoeEndpointOnAConnectionInUseRefusesToConnect()
    {
      NetworkInterface inUse = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus != OperationalStatus.Down);
      Assert.NotNull(inUse);

      _device.SettingsData.Settings.EoeUseEndPointDriver = true;
      _device.SettingsData.Settings.EoeConnectionName = inUse.Id;
      _device.SettingsData.Write(_device.SettingsData.Settings);
      Assert.False(_device.Connect());
      uint eoeError = _device.LastErrorCode;
      Assert.NotEqual(0u, eoeError);

      // an endpoint adapter that is not up (here: none of that id) leaves the connection free
      _device.SettingsData.Settings.EoeConnectionName = Guid.NewGuid().ToString("B");
      _device.SettingsData.Write(_device.SettingsData.Settings);
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      Assert.Equal(2, _device.Slaves.Count);
    }

    // CfgMasterGeneralViewModel.CaptureFile and CaptureFileConnect: the device replays the
    // capture file instead of the bus, and a file that is no capture file is refused
    [Fact]
    public void CaptureFileModeRefusesAFileThatIsNoCapture()
    {
      string captureFile = TestEnvironment.TempFile("capture.ecc");
      File.WriteAllText(captureFile, "<NoCapture/>");
      _device.SettingsData.Settings.CaptureFile = captureFile;
      _device.SettingsData.Settings.CaptureFileIdx = 0;
      _device.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.ECaptureFile;
      _device.SettingsData.Write(_device.SettingsData.Settings);

      Assert.False(_device.Connect());
      Assert.False(_device.IsConnected);
    }

    // Core side of a plug-in rule: the rule a plug-in's EcCmd.EAddBlockedSlaveRule registers, as
    // PluginManager.ExecuteCmd registers it (that method does not compile under Mono: its body
    // touches MainDialogViewModel, a ViewModelBase with a System.Windows.Visibility)
    [Fact]
    public void BlockedSlaveRuleOfAPluginIsReportedWhenTheDeviceIsVerified()
    {
      // without a host object a plug-in's command does nothing
      Assert.Equal(false, new EcViewPluginBase().ExecuteCmd(EcCmd.EAddBlockedSlaveRule, null));
      Assert.Empty(EcDefaultSettings.BlockedSlaveRules);
      EcDevice device = TestEnvironment.AddMasterWithSlaves(_app, 2);
      device.UpdateDependencies(false);
      Assert.DoesNotContain(_notes, n => n.Key == SeldaLorCode.EErrSlaveIsNotSupportedFromMaster);
      try
      {
        EcDefaultSettings.BlockedSlaveRules.Add(new EcDefaultSettings.BlockedSlaveRule
        {
          Type = EcDefaultSettings.BlockedSlaveRule.EType.EVendorIdAndProductCode,
          Data = new object[] { TestEnvironment.VendorId, TestEnvironment.ProductCode }
        });
        device.UpdateDependencies(false);
        // only the first blocked slave is reported
        object[] args = Assert.Single(_notes, n => n.Key == SeldaLorCode.EErrSlaveIsNotSupportedFromMaster).Value;
        Assert.Equal(device.Slaves[0].Name, args[0]);
      }
      finally
      {
        EcDefaultSettings.BlockedSlaveRules.Clear();
      }
    }

    private class ErrorHandler : EcAppInstance.IErrorHandler
    {
      private readonly List<KeyValuePair<SeldaLorCode, object[]>> _notes;

      public ErrorHandler(List<KeyValuePair<SeldaLorCode, object[]>> notes)
      {
        _notes = notes;
      }

      public void HandleEniEngineNotification(EcEniEngine.EcEniEngineCode code, params object[] args)
      {
      }

      public void HandleCoreNotification(SeldaLorCode code, params object[] args)
      {
        _notes.Add(new KeyValuePair<SeldaLorCode, object[]>(code, args));
      }
    }
  }
}
