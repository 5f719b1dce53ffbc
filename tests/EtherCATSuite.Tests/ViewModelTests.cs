using System;
using System.IO;
using System.Linq;
using EcEniEngine;
using EcViewModel;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// The start's command line and the project file commands. MainDialogViewModel and
  /// IoDevicesViewModel cannot load under Mono (ViewModelBase holds a System.Windows.Visibility,
  /// and PresentationCore is absent), so these go through the calls those classes make.
  /// </summary>
  [Collection("Bus")]
  public class ViewModelTests : IDisposable
  {
    private readonly string _dir;

    public ViewModelTests()
    {
      _dir = Path.Combine(Path.GetTempPath(), "ViewModelTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    [Fact]
    public void CommandLine_DirUnitBoot_AreReadAsTheStartReadsThem()
    {
      // App.OnStartup (UNIT, BOOT, MSGHWND) and MainDialogViewModel.CheckCmdLineArgs (DIR)
      string[] args = { "EtherCATSuite.exe", "UNIT=MXF", "/BOOT=DIAG", "DIR=" + _dir, "MSGHWND=0001A2B4" };

      Assert.Equal("MXF", EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeUnit));
      Assert.Equal(EcUtility.ExecTypeDiag, EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeBoot));
      Assert.Equal(_dir, EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir));
      Assert.True(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeMSGHWND));
      Assert.False(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeApp));
    }

    [Fact]
    public void CommandLine_WrongArgument_IsNotTakenForDir()
    {
      string[] args = { "EtherCATSuite.exe", "DIRECTORY=" + _dir, "BOOT=SET" };

      Assert.False(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeDir));
      Assert.Null(EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir));
    }

    [Fact]
    public void NewSaveLoad_ProjectComesBackAfterNew()
    {
      using (EcAppInstance app = BusTests.CreateApp(_dir))
      {
        // MainDialogViewModel.AddDevice and AppendSlave
        EcDevice device = app.Configuration.CreateDevice(null);
        app.Configuration.AddDevice(device);
        device.AppendSlave(device.CreateSlave(0x1A05, 0x0101, 0x0001), false);
        device.AppendSlave(device.CreateSlave(0x1A05, 0x0202, 0x0003), false);

        // Save (IoDevicesViewModel.SaveConfiguration), New (MainDialogViewModel.Reset), Load
        // (IoDevicesViewModel.LoadConfiguration)
        byte[] project;
        using (var stream = new MemoryStream())
        {
          Assert.True(app.Configuration.Save(stream, false));
          project = stream.ToArray();
        }
        app.Configuration.Reset(true);
        Assert.Empty(app.Configuration.Devices);
        using (var stream = new MemoryStream(project))
        {
          Assert.True(app.Configuration.Load(stream, "project.ecc"));
        }

        EcDevice loaded = Assert.Single(app.Configuration.Devices);
        Assert.Equal(new uint[] { 0x0101, 0x0202 }, loaded.Slaves.Select(s => s.ProductCode));
        Assert.Equal(new uint[] { 1, 3 }, loaded.Slaves.Select(s => s.RevisionNo));
      }
    }

    [Fact]
    public void Load_OfAStreamThatIsNoProject_FailsAndLeavesAnEmptyProject()
    {
      using (EcAppInstance app = BusTests.CreateApp(_dir))
      {
        app.Configuration.AddDevice(app.Configuration.CreateDevice(null));

        using (var stream = new MemoryStream(new byte[] { 1, 2, 3 }))
        {
          Assert.False(app.Configuration.Load(stream, "broken.ecc"));
        }
        Assert.Empty(app.Configuration.Devices);
      }
    }
  }
}
