using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EcViewModel;
using Mileria.MNCForECATDataServer;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// The console data server: Program refuses at the licence check; the export behind it
  /// runs through IntermediateDataHelper as Program calls it.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class DataServerTests : IDisposable
  {
    private readonly string _dir;

    public DataServerTests()
    {
      _dir = Path.Combine(Path.GetTempPath(), "DataServerTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    [Fact]
    public void Program_RefusesAtTheLicenceCheck_Exit65538()
    {
      File.WriteAllText(Path.Combine(_dir, EcUtility.ProjectFileName), "");
      string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MNCForECATDataServer.exe");
      Assert.True(File.Exists(exe));
      string args = "\"DIR=" + _dir + "\" SPEC_DATA=257";
      bool mono = Type.GetType("Mono.Runtime") != null;
      var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args) { UseShellExecute = false, RedirectStandardError = true };

      using (Process process = Process.Start(start))
      {
        string errors = process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60000));
        Assert.Equal("", errors);
        // Unix hands on the low byte of an exit code only.
        Assert.Equal(Environment.OSVersion.Platform == PlatformID.Unix ? 65538 & 0xFF : 65538, process.ExitCode);
      }
      Assert.False(File.Exists(Path.Combine(_dir, "IntermediateData.xml")));
    }

    /// <summary>Writes DIR/project.ecc with a master and two slaves, each with axis count 0 and the given GUID.</summary>
    private string WriteProject(string guid)
    {
      string projectFile = Path.Combine(_dir, EcUtility.ProjectFileName);
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        foreach (EcSlave slave in device.Slaves)
        {
          slave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey] = "0";
          slave.CustomProperties[EcUtility.CustomPropertiesGuidKey] = guid;
        }
        Assert.True(app.Configuration.Save(projectFile));
      }
      return projectFile;
    }

    /// <summary>
    /// What Program.Main does behind the licence check for SPEC_DATA=257 (with the tests' file
    /// access: the engine keeps one process-wide).
    /// </summary>
    private static void Export(string projectFile, string target)
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        using (Stream stream = File.OpenRead(projectFile))
        {
          app.Configuration.Load(stream, projectFile);
        }
        IntermediateDataHelper.IntermediateDataExport(target, app.Configuration.Devices[0]);
      }
    }

    [Fact]
    public void Export_WritesTheSlavesOfTheProject()
    {
      string guid = Guid.NewGuid().ToString();
      string target = Path.Combine(_dir, "IntermediateData.xml");

      Export(WriteProject(guid), target);

      IntermediateData data;
      using (Stream stream = File.OpenRead(target))
      {
        data = (IntermediateData)new XmlSerializer(typeof(IntermediateData)).Deserialize(stream);
      }
      Assert.Equal(2, data.SubDevices.Length);
      Assert.All(data.SubDevices, d => Assert.Equal(TestEnvironment.ProductCode, d.FixedParam.ProductCode));
      Assert.All(data.SubDevices, d => Assert.Equal(guid, d.UnitGUID));
      Assert.All(data.SubDevices, d => Assert.False(d.FixedParam.EnableMotionFunction));
    }

    [Fact]
    public void Export_Errors_GiveTheirExitCodes()
    {
      string target = Path.Combine(_dir, "IntermediateData.xml");

      // a slave without unit GUID
      string projectFile = WriteProject("");
      var ex = Assert.Throws<EtherCATConfigurationException>(() => Export(projectFile, target));
      Assert.Equal(65537, ExitCodeUtility.GetExitCode(ex));

      // a target that cannot be written
      projectFile = WriteProject(Guid.NewGuid().ToString());
      Directory.CreateDirectory(target);
      ex = Assert.Throws<EtherCATConfigurationException>(() => Export(projectFile, target));
      Assert.Equal(65542, ExitCodeUtility.GetExitCode(ex));
    }
  }
}
