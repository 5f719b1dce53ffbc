using System.IO;
using EcEniEngine;
using EcViewModel;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// The start's command line. MainDialogViewModel cannot load under Mono (its base ViewModelBase
  /// holds a System.Windows.Visibility, and PresentationCore is absent), so these read the
  /// arguments through the calls App.OnStartup and MainDialogViewModel.CheckCmdLineArgs make.
  /// </summary>
  public class ViewModelTests
  {
    [Fact]
    public void CommandLine_DirUnitBoot_AreReadAsTheStartReadsThem()
    {
      string dir = Path.GetTempPath();
      string[] args = { "EtherCATSuite.exe", "UNIT=MXF", "/BOOT=DIAG", "DIR=" + dir, "MSGHWND=0001A2B4" };

      Assert.Equal("MXF", EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeUnit));
      Assert.Equal(EcUtility.ExecTypeDiag, EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeBoot));
      Assert.Equal(dir, EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir));
      Assert.True(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeMSGHWND));
      Assert.False(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeApp));
    }

    [Fact]
    public void CommandLine_WrongArgument_IsNotTakenForDir()
    {
      string[] args = { "EtherCATSuite.exe", "DIRECTORY=" + Path.GetTempPath(), "BOOT=SET" };

      Assert.False(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeDir));
      Assert.Null(EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir));
    }
  }
}
