using System;
using System.IO;
using System.Linq;
using EcEniEngine;
using Localization;
using SeldaLor;
using Xunit;
using R = SeldaLor.AppStrings.ResourceStrings;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Shared setup of the tests that need the core. The engine keeps its file access and the ESI
  /// catalogue process-wide, so every such test class joins this collection (no parallel runs) and
  /// uses the one file access built here: temp folders laid out as App.OnStartup lays out the
  /// program-data folder, holding one ESI file with one device.
  /// </summary>
  [CollectionDefinition(Name, DisableParallelization = true)]
  public class TestEnvironment
  {
    public const string Name = "EcAppInstance";

    public const uint VendorId = 0x00ABCDEF;
    public const uint ProductCode = 0x00010001;
    public const uint RevisionNo = 0x00000001;

    private static readonly object s_lock = new object();
    private static EcFileIo s_fileIo;
    private static bool s_esiCacheLoaded;

    public static string Folder { get; private set; }

    public static EcFileIo FileIo
    {
      get
      {
        lock (s_lock)
        {
          if (s_fileIo == null)
          {
            Folder = Path.Combine(Path.GetTempPath(), "EtherCATSuite.Tests." + Guid.NewGuid().ToString("N"));
            s_fileIo = new EcFileIo
            {
              EsiPath = Path.Combine(Folder, "EtherCAT") + Path.DirectorySeparatorChar,
              EsiBinPath = Path.Combine(Folder, "EtherCAT_bin") + Path.DirectorySeparatorChar,
              EmiPath = Path.Combine(Folder, "EMI") + Path.DirectorySeparatorChar,
              SchemaPath = Path.Combine(Folder, "Schema") + Path.DirectorySeparatorChar,
              EsiCacheFilename = Path.Combine(Folder, "ESICache.xml"),
              LogFileName = Path.Combine(Folder, "EtherCATSuite.log"),
              UserConfigFileName = Path.Combine(Folder, "User.test.xml")
            };
            foreach (string dir in new[] { s_fileIo.EsiPath, s_fileIo.EsiBinPath, s_fileIo.EmiPath, s_fileIo.SchemaPath })
            {
              Directory.CreateDirectory(dir);
            }
            File.WriteAllText(Path.Combine(s_fileIo.EsiPath, "TestVendor.xml"), EsiFile());
            File.WriteAllText(Path.Combine(s_fileIo.EmiPath, MasterUnitName + ".emi"), MasterUnitFile());
            AppDomain.CurrentDomain.ProcessExit += (s, e) => DeleteFolder();
          }
          return s_fileIo;
        }
      }
    }

    /// <summary>
    /// An ESI file in the form the program's readers take it: vendor, group and one device with its
    /// type, name and group for the ESI catalogue (EcEsiFile, EsiFileContent). The ESI folder scan
    /// keeps a file only when a line holds the ESI marker of its hidden string table
    /// (EcEsiManager.IsEsiFileFast), and the engine reads a device's identity from the element and
    /// attributes (in the namespace) its hidden string table names (EsiSlaveInfo.ReadBase/ReadIdentity).
    /// </summary>
    public static string EsiFile()
    {
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
             "<!--" + za.aoq.lr() + "-->\n" +
             "<EtherCATInfo Version=\"1.6\" xmlns:e=\"" + Messages.Empty() + "\">\n" +
             "  <Vendor>\n" +
             "    <Id>#x" + VendorId.ToString("X8") + "</Id>\n" +
             "    <Name>Test vendor</Name>\n" +
             "  </Vendor>\n" +
             "  <Descriptions>\n" +
             "    <Groups>\n" +
             "      <Group>\n" +
             "        <Type>TestGroup</Type>\n" +
             "        <Name LcId=\"1033\">Test group</Name>\n" +
             "      </Group>\n" +
             "    </Groups>\n" +
             "    <Devices>\n" +
             "      <Device Physics=\"YY\" e:" + Messages.AttrAlias() + "=\"TD1\">\n" +
             "        <Type ProductCode=\"#x" + ProductCode.ToString("X8") + "\" RevisionNo=\"#x" + RevisionNo.ToString("X8") + "\">TD1</Type>\n" +
             "        <" + Messages.IdName() + " e:" + Messages.AttrIndex() + "=\"#x" + ProductCode.ToString("X8") + "\" e:" +
             Messages.AttrLimit() + "=\"#x" + RevisionNo.ToString("X8") + "\">TD1</" + Messages.IdName() + ">\n" +
             "        <Name LcId=\"1033\">Test device</Name>\n" +
             "        <GroupType>TestGroup</GroupType>\n" +
             "      </Device>\n" +
             "    </Devices>\n" +
             "  </Descriptions>\n" +
             "</EtherCATInfo>\n";
    }

    /// <summary>
    /// An application instance as App.OnStartup creates it; the first one loads the ESI catalogue as
    /// the main window does (EtherCatSuiteWindow.LoadEsiCache).
    /// </summary>
    public static EcAppInstance CreateApp(EcAppInstance.IErrorHandler errorHandler = null)
    {
      var app = new EcAppInstance(errorHandler, FileIo);
      lock (s_lock)
      {
        if (!s_esiCacheLoaded)
        {
          var esiManager = EcEsiManager.Create(app.EniEngine);
          if (!esiManager.LoadCache(app.EniFile.LanguageTag, true))
          {
            esiManager.LoadCache(app.EniFile.LanguageTag, false);
          }
          s_esiCacheLoaded = true;
        }
      }
      return app;
    }

    /// <summary>
    /// A master (device without master unit file) with slaves of the test device in a line, added
    /// as the main dialog and the slave select dialog add them.
    /// </summary>
    public static EcDevice AddMasterWithSlaves(EcAppInstance app, int slaveCount)
    {
      EcDevice device = app.Configuration.CreateDevice(null);
      app.Configuration.AddDevice(device);
      EcSlave last = null;
      for (int i = 0; i < slaveCount; i++)
      {
        EcSlave slave = device.CreateSlave(VendorId, ProductCode, RevisionNo);
        Assert.True(last == null ? device.AppendSlave(slave, false) : last.AppendSlave(slave, EcSlave.SlavePort.PortName.EPortUndef, false));
        last = slave;
      }
      return device;
    }

    public const string MasterUnitName = "TestMaster";

    /// <summary>
    /// A master unit file (EMI) in the form EcEmi.ReadXml reads it (groups and properties named by
    /// the hidden table, the name attribute in the namespace the reader asks for), with real values
    /// for what connecting parses (the defaults of the hidden table are no numbers or flags) and the
    /// first station address a scan gives.
    /// </summary>
    public static string MasterUnitFile()
    {
      Func<string, string, string, string> property = (name, type, value) =>
        "    <" + R.HI() + " n:" + R.Cb() + "=\"" + name + "\"><Value Type=\"" + type + "\">" + value + "</Value></" + R.HI() + ">\n";
      Func<string, string, string> group = (name, properties) =>
        "  <" + R.Hd() + " n:" + R.Cb() + "=\"" + name + "\">\n" + properties + "  </" + R.Hd() + ">\n";
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
             "<" + R.gx() + " xmlns:n=\"" + R.N() + "\">\n" +
             "  <" + R.Cb() + ">" + MasterUnitName + "</" + R.Cb() + ">\n" +
             "  <" + R.gZ() + ">Test master unit</" + R.gZ() + ">\n" +
             group(R.Gs(), property(R.ge(), "XSD.UINT32", "1001")) +
             group(R.GT(), property(R.go(), "XSD.BOOLEAN", "false")) +
             "</" + R.gx() + ">\n";
    }

    /// <summary>
    /// The master unit of the EMI folder as the welcome page adds it (AddMasterUnitCommand), set to
    /// the local mode and a link layer that needs no adapter, as CfgMasterGeneralViewModel sets
    /// them; it reaches the stand-in's EcBus.
    /// </summary>
    public static EcDevice AddLocalDevice(EcAppInstance app)
    {
      EcDevice device = EcDevice.CreateDevice(app.Configuration, app.EmiManager.Emis.Single(e => e.Name == MasterUnitName));
      app.Configuration.AddDevice(device);
      device.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.ELocal;
      device.SettingsData.Write(device.SettingsData.Settings);
      device.LinkLayer = EcDefaultSettings.EcLinkLayerIntelGbeName;
      return device;
    }

    private static void DeleteFolder()
    {
      try
      {
        Directory.Delete(Folder, true);
      }
      catch (IOException)
      {
      }
    }

    public static string TempFile(string name)
    {
      EcFileIo fileIo = FileIo;
      return Path.Combine(Folder, Guid.NewGuid().ToString("N") + "." + name);
    }
  }

  /// <summary>
  /// The bus tests' setup: the stand-in's in-memory bus (EcBus) of two slaves of the test device
  /// and a local master unit device on it.
  /// </summary>
  public abstract class BusTestBase : IDisposable
  {
    protected readonly EcAppInstance _app;
    protected readonly EcDevice _device;
    protected readonly EcWrapperDotNet.EcBusSlave _busSlave;

    protected BusTestBase()
    {
      EcWrapperDotNet.EcBus.Clear();
      _busSlave = EcWrapperDotNet.EcBus.AddSlave("Slave1", TestEnvironment.VendorId, TestEnvironment.ProductCode, TestEnvironment.RevisionNo, 1001);
      EcWrapperDotNet.EcBus.AddSlave("Slave2", TestEnvironment.VendorId, TestEnvironment.ProductCode, TestEnvironment.RevisionNo, 1002);

      _app = TestEnvironment.CreateApp();
      _device = TestEnvironment.AddLocalDevice(_app);
    }

    public void Dispose()
    {
      _device.Disconnect();
      _app.Dispose();
      EcWrapperDotNet.EcBus.Clear();
    }

    /// <summary>Waits up to ten seconds for the master's worker threads to reach the condition.</summary>
    protected static bool WaitFor(Func<bool> condition)
    {
      for (int i = 0; i < 100 && !condition(); i++)
      {
        System.Threading.Thread.Sleep(100);
      }
      return condition();
    }
  }
}
