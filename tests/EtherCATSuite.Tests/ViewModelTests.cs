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
    public void CommandLine_IsReadAsTheStartReadsIt()
    {
      string dir = Path.GetTempPath();
      string[] args = { "EtherCATSuite.exe", "UNIT=MXF", "/BOOT=DIAG", "DIR=" + dir, "MSGHWND=0001A2B4" };

      Assert.Equal("MXF", EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeUnit));
      Assert.Equal(EcUtility.ExecTypeDiag, EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeBoot));
      Assert.Equal(dir, EcXmlUtility.CmdLineGetParamValue(args, EcUtility.CmdLineTypeDir));
      Assert.True(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeMSGHWND));
      Assert.False(EcXmlUtility.CmdLineIsParamSet(args, EcUtility.CmdLineTypeApp));

      // an argument that only starts with a parameter's name is not taken for it
      string[] wrong = { "EtherCATSuite.exe", "DIRECTORY=" + dir, "BOOT=SET" };
      Assert.False(EcXmlUtility.CmdLineIsParamSet(wrong, EcUtility.CmdLineTypeDir));
      Assert.Null(EcXmlUtility.CmdLineGetParamValue(wrong, EcUtility.CmdLineTypeDir));
    }
  }
}
