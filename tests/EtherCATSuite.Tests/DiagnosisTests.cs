using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using EcWrapperDotNet;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Online diagnosis jobs through EcDevice as the device view model calls them (rescue scan,
  /// diagnosis statistic, hardware diagnostics, error counters, performance, snapshots, backtrace,
  /// replay), on the wrapper
  /// stand-in's in-memory bus (EcBus) of two slaves.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class DiagnosisTests : BusTestBase
  {
    /// <summary>DeviceViewModel.Connect, Scan and Configure: the master in OP on the scanned bus.</summary>
    private void ConnectScanAndConfigure()
    {
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      using (var eni = new MemoryStream())
      {
        Assert.True(_device.GenerateEni(eni));
        eni.Position = 0;
        Assert.True(_device.ConfigureMaster(eni, false));
      }
      Assert.True(_device.Scan(false, false));
      Assert.True(_device.SetMasterState(EcEtherCatState.EOp));
    }

    [Fact]
    public void RescueScan_FindsTheSlavesOnTheBus()
    {
      // DeviceViewModel.RescueScanWithProgress
      Assert.True(_device.Connect());
      _device.EnableRescueScan = true;
      Assert.True(_device.Scan(true, false, true, null, false));
      _device.EnableRescueScan = false;

      Assert.Equal(EcBus.Slaves.Select(s => (uint)s.StationAddress), _device.Slaves.Select(s => s.Address));
    }

    [Fact]
    public void DiagStatistic_NoReportWhileDisconnected_ExportWritesTheReportInfo()
    {
      // DiagStatisticDialogViewModel.Show shows nothing for a device that is not connected
      Assert.Null(_device.DiagStatistic.Generate());

      // DiagStatisticDialogViewModel.Export of the connected device: the report with the info of
      // ReportInfoDialogViewModel
      ConnectScanAndConfigure();
      var report = new EcDeviceDiagStatistic.Report { CreationDate = DateTime.Now, Statistics = new EcDeviceDiagStatistic.Statistic[0] };
      var info = new EcDeviceDiagStatistic.ReportInfo { UserName = "Tester", CompanyName = "Company", Location = "Lab" };
      EcDeviceDiagStatistic.Report withInfo = EcDeviceDiagStatistic.AddInfoToReport(report, info);
      string file = TestEnvironment.TempFile("statistic.html");
      Assert.True(new EcExportHtml().ExportDiagStatistic(_device, withInfo, file));
      string html = File.ReadAllText(file);
      Assert.Contains("Tester", html);
      Assert.Contains("Company", html);
      Assert.Contains("Lab", html);
    }

    [Fact]
    public void HardwareDiagnostics_GiveThePortStateOfEverySlaveOnlyWhenEnabled()
    {
      // the program's start switches the device diagnosis on (ViewModelSettings)
      EcDefaultSettings.EnableDeviceDiagDiagnostic = true;
      // DeviceViewModel.Configure with its PreOp configuration of the slaves found and the read-back scan
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      Assert.True(_device.ConfigureMaster(true));
      Assert.True(_device.Scan(false, true));
      EcDeviceDiagDiagnostic diag = _device.DiagDiagnostic;
      Func<uint[]> hardwareStates = () => diag.CurResult.Slaves.Select(s => s.HardwareError.Code).ToArray();

      // each cyclic notification of the scanned master updates it (EcDevice.Master_GenericNotificationEvent);
      // the local master supports hardware diagnostics and starts with them; switched off: no hardware state
      Assert.True(diag.IsHardwareDiagnosticSupported);
      Assert.True(diag.EnableHardwareDiagnostic);
      diag.EnableHardwareDiagnostic = !diag.EnableHardwareDiagnostic;
      diag.Update();
      Assert.Equal(new uint[] { 1001, 1002 }, diag.CurResult.Slaves.Select(s => s.Address));
      Assert.Equal(new[] { 0u, 0u }, hardwareStates());

      // DeviceViewModel.EnableHardwareDiagnostics toggles it back on: once the master's slower timer has read
      // the slaves' error counters, both slaves show their port state
      diag.EnableHardwareDiagnostic = !diag.EnableHardwareDiagnostic;
      uint noError = (uint)EcDeviceDiagDiagnostic.EErrorType.EInfNoError;
      Assert.True(WaitFor(() =>
      {
        diag.Update();
        return hardwareStates().SequenceEqual(new[] { noError, noError });
      }));
    }

    [Fact]
    public void DisturbedPort_ShowsInTheSlavesErrorCountersUntilTheyAreCleared()
    {
      // DeviceViewModel.Configure as above; port B of the first slave counts broken frames
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      Assert.True(_device.ConfigureMaster(true));
      Assert.True(_device.Scan(false, true));
      _busSlave.DisturbPort(EEscPort.PORT_B, 3);

      // the counters the diagnosis statistic lists (EcDeviceDiagStatistic's error counters, read
      // by the master's slower timer): only the disturbed port of the first slave has errors
      Func<EcSlave, byte[]> rxErrors = slave =>
      {
        SlaveErr err;
        return slave.GetSlaveErrorInfo(out err) ? err.InvalidFrameCntr.Concat(err.RxErrCntr).ToArray() : null;
      };
      Assert.True(WaitFor(() => rxErrors(_device.Slaves[0])?.SequenceEqual(new byte[] { 0, 3, 0, 0, 0, 3, 0, 0 }) == true));
      Assert.Equal(new byte[8], rxErrors(_device.Slaves[1]));

      // MainDialogViewModel.ClearErrorCounters -> DeviceViewModel.ClearErrorCounters
      Assert.True(_device.ClearAllSlaveErrorCounters());
      Assert.True(WaitFor(() => rxErrors(_device.Slaves[0])?.SequenceEqual(new byte[8]) == true));
    }

    [Fact]
    public void Performance_ShowsTheMeasuredJobsOfTheMasterAndResetsThem()
    {
      // the master's performance tab (DiagMasterPerformanceViewModel.Update and Reset) while the
      // connected master runs its jobs
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      EcDeviceDiagPerformance performance = EcDeviceDiagPerformance.Create(_device);
      Func<long> measuredCalls = () => performance.MasterJobs.Sum(j => j.Bins.Sum(b => (long)b));
      Assert.True(WaitFor(() => performance.UpdatePerfInfo() && measuredCalls() > 600));
      Assert.Contains(performance.MasterJobs, j => j.MaxValue > 0 && j.MaxValue >= j.AvgValue && j.AvgValue >= j.MinValue);

      long before = measuredCalls();
      performance.PerfMeasReset();
      Assert.True(performance.UpdatePerfInfo());
      Assert.True(measuredCalls() < before);
    }

    [Fact]
    public void SaveSnapshot_WritesTheCaptureFileOfTheConnectedDevice()
    {
      // DeviceViewModel.SaveSnapshot: nothing is written for a device that is not connected
      string file = TestEnvironment.TempFile("capture.ecc");
      var settings = new EcCaptureFile.CollectSettings();
      Assert.False(_device.SaveSnapshot(file, settings, true));
      Assert.False(File.Exists(file));

      ConnectScanAndConfigure();
      Assert.True(_device.SaveSnapshot(file, settings, true));

      // a compressed file of the capture file's serializer with the one snapshot and its settings
      using (var gzip = new GZipStream(File.OpenRead(file), CompressionMode.Decompress))
      {
        XDocument doc = XDocument.Load(gzip);
        XElement snapshot = doc.Root.Element("Snapshots").Elements("Snapshot").Single();
        Assert.Equal(settings.EscRegisterSize.ToString(), (string)snapshot.Element("CollectSettings").Element("EscRegisterSize"));
        Assert.NotEmpty(snapshot.Element("Functions").Elements());
      }
    }

    [Fact]
    public void SaveBacktrace_WritesTheLastFramesOfTheBusAsPcapFile()
    {
      // the inspector plug-in's mode (PluginManager UseEcInspectorMode) shows the backtrace
      EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling = true;
      try
      {
        Assert.True(_device.Connect());
        Assert.True(_device.Scan(true, false));
        // MainDialogViewModel.Pause stops the job task; then CanSaveBacktrace holds
        _device.ToggleJobTask(true, 1.0);
        Assert.True(_device.IsJobTaskStopped());

        // MainDialogViewModel.SaveBacktrace -> DeviceViewModel.SaveBacktrace
        string file = TestEnvironment.TempFile("backtrace.pcap");
        Assert.True(_device.SaveBacktrace(file));

        byte[] data = File.ReadAllBytes(file);
        Assert.Equal(0xA1B2C3D4u, BitConverter.ToUInt32(data, 0));
        // the first record holds an EtherCAT frame (EtherType 0x88A4)
        Assert.True(data.Length > 24 + 16 + 14);
        Assert.Equal(new byte[] { 0x88, 0xA4 }, data.Skip(24 + 16 + 12).Take(2));
      }
      finally
      {
        EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling = false;
      }
    }

    [Fact]
    public void ReplayControl_StepsAndRunsThroughARecordedPcapFile()
    {
      // a pcap file recorded from the bus (DeviceViewModel.SavePcap/StopPcap) and the ENI of the
      // project as local ENI file
      string pcapFile = TestEnvironment.TempFile("replay.pcap");
      string eniFile = TestEnvironment.TempFile("local.xml");
      Assert.True(_device.Connect());
      Assert.True(_device.SavePcap(pcapFile, false, true, 0, 0));
      Assert.True(_device.Scan(true, false));
      Assert.True(_device.StopPcap());
      using (FileStream eni = File.Create(eniFile))
      {
        Assert.True(_device.GenerateEni(eni));
      }
      _device.Disconnect();
      byte[] pcap = File.ReadAllBytes(pcapFile);
      uint frames = 0;
      for (int offset = 24; offset < pcap.Length; offset += 16 + (int)BitConverter.ToUInt32(pcap, offset + 8))
      {
        frames++;
      }
      Assert.True(frames > 2);

      // the inspector plug-in's mode (PluginManager UseEcInspectorMode) with the pcap file mode
      // of CfgMasterGeneralViewModel
      EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling = true;
      try
      {
        _device.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.EPcapFile;
        _device.SettingsData.Settings.PcapFile = pcapFile;
        _device.SettingsData.Settings.LocalEniFile = eniFile;
        _device.SettingsData.Write(_device.SettingsData.Settings);

        // DeviceViewModel.Connect and Configure (ConfigureMasterWithLocalEniFile, read-back scan):
        // the replay stops after the first frame
        Assert.True(_device.Connect());
        using (FileStream eni = File.OpenRead(eniFile))
        {
          Assert.True(_device.ConfigureMaster(eni, false));
        }
        Assert.True(_device.Scan(false, true));
        Assert.True(WaitFor(() => _device.GetCyclesProcessed() == 1));
        Assert.True(_device.IsJobTaskStopped());

        // MainDialogViewModel.RunPcapCycles: one step further
        _device.RunPcapCycles(1);
        Assert.True(WaitFor(() => _device.GetCyclesProcessed() == 2));
        Assert.True(_device.GetPercentPcap() < 100);

        // MainDialogViewModel.RunAutomatic: runs to the end of the file, where the job stops
        _device.ToggleJobTask(false, 1.0);
        Assert.True(WaitFor(() => _device.GetPercentPcap() == 100 && _device.IsJobTaskStopped()));
        Assert.Equal(frames, _device.GetCyclesProcessed());
      }
      finally
      {
        EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling = false;
      }
    }
  }
}
