using System.IO;
using System.Linq;
using EcEniEngine;
using EcResources;
using EcViewModel;
using EcViewPlugin;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// The start's command line. MainDialogViewModel cannot load under Mono (its base ViewModelBase
  /// holds a System.Windows.Visibility, and PresentationCore is absent), so these read the
  /// arguments through the calls App.OnStartup and MainDialogViewModel.CheckCmdLineArgs make.
  /// </summary>
  [Collection(TestEnvironment.Name)]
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

    /// <summary>Plug-in types as another program ships them: an abstract base and the plug-in.</summary>
    public abstract class PluginBase : EcViewPluginBase
    {
    }

    public class TestPlugin : PluginBase
    {
    }

    // The plug-ins that PluginManager.LoadPlugins (MainDialogViewModel constructor) starts are
    // created from the assemblies of the Plugins folder beside the program (LoadPlugins itself
    // keeps them with their WPF tab pages, which Mono cannot load)
    [Fact]
    public void PluginsOfThePluginsFolderAreCreated()
    {
      string install = TestEnvironment.TempFile("install");
      Directory.CreateDirectory(install);
      EcResFileIo.SetInstallDir(install + Path.DirectorySeparatorChar);
      try
      {
        Assert.Empty(PluginManager.CreatePlugins());

        Directory.CreateDirectory(Path.Combine(install, "Plugins"));
        File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(install, "Plugins", "TestPlugin.dll"));
        Assert.Equal(typeof(TestPlugin).FullName, PluginManager.CreatePlugins().Single().GetType().FullName);
      }
      finally
      {
        EcResFileIo.SetInstallDir(null);
      }
    }
  }
}
