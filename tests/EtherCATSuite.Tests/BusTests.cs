using System;
using System.IO;
using System.Linq;
using EcWrapperDotNet;
using Localization;
using SeldaLor;
using Xunit;
using R = SeldaLor.AppStrings.ResourceStrings;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Bus jobs through EcDevice as the device view model calls it, on the wrapper stand-in's
  /// in-memory bus (EcBus) of two slaves.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class BusTests : BusTestBase
  {
    private static string[] Identities(EcDevice device)
    {
      return device.Slaves.Select(s => string.Format("{0:X}/{1:X}/{2:X}/{3}", s.VendorId, s.ProductCode, s.RevisionNo, s.EniSlave.IsEsiInfoValid)).ToArray();
    }

    [Fact]
    public void Scan_FindsTheSlavesOnTheBus()
    {
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));

      string slave = string.Format("{0:X}/{1:X}/{2:X}/True", TestEnvironment.VendorId, TestEnvironment.ProductCode, TestEnvironment.RevisionNo);
      Assert.Equal(new[] { slave, slave }, Identities(_device));
      Assert.Equal(EcBus.Slaves.Select(s => (uint)s.StationAddress), _device.Slaves.Select(s => s.Address));
    }

    [Fact]
    public void ConfigToDiagnosis_ConfiguresTheMasterAndTakesItToOpAndBack()
    {
      // DeviceViewModel.Connect and Configure: scan the empty project, load the generated ENI,
      // read the bus back, then request the state.
      Assert.True(_device.Connect());
      // without a configuration the master refuses the state and reports the error
      Assert.False(_device.SetMasterState(EcEtherCatState.EOp));
      Assert.NotEqual(0u, _device.LastErrorCode);
      Assert.NotEqual(EcEtherCatState.EOp, _device.GetMasterStateNoCache());

      Assert.True(_device.Scan(true, false));
      using (var eni = new MemoryStream())
      {
        Assert.True(_device.GenerateEni(eni));
        eni.Position = 0;
        Assert.True(_device.ConfigureMaster(eni, false));
      }
      Assert.True(_device.Scan(false, false));
      Assert.True(_device.SetMasterState(EcEtherCatState.EOp));

      Assert.Equal(EcEtherCatState.EOp, _device.GetMasterStateNoCache());

      // back to configuration mode (MainDialogViewModel.SwitchFromConfigToDiag(EConfig))
      Assert.True(_device.SetMasterState(EcEtherCatState.EPreop));
      Assert.Equal(EcEtherCatState.EPreop, _device.GetMasterStateNoCache());
      _device.Disconnect();
      Assert.False(_device.IsConnected);
    }

    /// <summary>
    /// An ENI file with two slaves of the test device in the form the importer reads it
    /// (EniXmlSerializer.ReadTopology/ReadSlave, Context.Parse, FileEntry.ReadXml,
    /// EsiSlaveInfo.ReadBase): the topology with one element per slave, each with its vendor file
    /// entry (the vendor id) and its device description (product code and revision).
    /// </summary>
    private static string EniFile()
    {
      string slave =
        "    <" + Messages.HR() + ">\n" +
        "      <" + Messages.LO() + ">\n" +
        "        <" + Messages.IdTag() + "><" + Messages.NameElement() + " s:" + Messages.IdTag() + "=\"" + TestEnvironment.VendorId + "\">Test vendor</" + Messages.NameElement() + ">" +
        "<" + Messages.PathElement() + "/></" + Messages.IdTag() + ">\n" +
        "        <" + Messages.ElemSlave() + " e:" + Messages.AttrAlias() + "=\"TD1\" Physics=\"YY\"><" + Messages.IdName() + " e:" + Messages.AttrIndex() + "=\"" + TestEnvironment.ProductCode + "\" e:" +
        Messages.AttrLimit() + "=\"" + TestEnvironment.RevisionNo + "\">TD1</" + Messages.IdName() + "></" + Messages.ElemSlave() + ">\n" +
        "      </" + Messages.LO() + ">\n" +
        "      <" + Messages.Lo() + "/>\n" +
        "    </" + Messages.HR() + ">\n";
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
             "<" + Messages.Qm() + " xmlns:e=\"" + Messages.Empty() + "\" xmlns:s=\"" + Messages.EmptyString() + "\">\n" +
             "  <" + Messages.LP() + " " + Messages.Cb() + "=\"Test network\">\n" + slave + slave +
             "  </" + Messages.LP() + ">\n" +
             "</" + Messages.Qm() + ">\n";
    }

    [Fact]
    public void ImportEni_GivesTheConfigurationTheSlavesOfTheFile()
    {
      // a file that is no ENI is refused
      string file = TestEnvironment.TempFile("broken.xml");
      File.WriteAllText(file, "<NoEni/>");
      Assert.False(_device.ImportEni(file, true));
      Assert.Empty(_device.Slaves);

      string eniFile = TestEnvironment.TempFile("eni.xml");
      File.WriteAllText(eniFile, EniFile());

      // DeviceViewModel.ImportEni
      Assert.True(_device.ImportEni(eniFile, true));
      _device.UpdateDependencies(true);

      string slave = string.Format("{0:X}/{1:X}/{2:X}/True", TestEnvironment.VendorId, TestEnvironment.ProductCode, TestEnvironment.RevisionNo);
      Assert.Equal(new[] { slave, slave }, Identities(_device));
    }

    /// <summary>
    /// A configuration of the two bus slaves in the form the wrapper stand-in reads an ENI (plain
    /// element names; the program's own ENI writer uses the names of its hidden string table): the
    /// first slave's process data areas and PDOs, and the process image with its two variables.
    /// </summary>
    private static string StandInEniWithVariables()
    {
      Func<int, string, string> slave = (address, processData) =>
        "<Slave><Info><Name>TD1</Name><PhysAddr>" + address + "</PhysAddr><VendorId>" + TestEnvironment.VendorId + "</VendorId><ProductCode>" +
        TestEnvironment.ProductCode + "</ProductCode><RevisionNo>" + TestEnvironment.RevisionNo + "</RevisionNo></Info>" + processData + "</Slave>";
      string pdo = "<{0} Sm=\"{1}\"><Index>#x{2:X}</Index><Entry><Index>#x{3:X}</Index><SubIndex>1</SubIndex><BitLen>{4}</BitLen></Entry></{0}>";
      string processData1 = "<ProcessData><Send><BitStart>0</BitStart><BitLength>16</BitLength></Send><Recv><BitStart>0</BitStart><BitLength>8</BitLength></Recv>" +
        string.Format(pdo, "RxPdo", 2, 0x1600, 0x7000, 16) + string.Format(pdo, "TxPdo", 3, 0x1A00, 0x6000, 1) + "</ProcessData>";
      string variable = "<Variable><Name>{0}</Name><DataType>{1}</DataType><BitSize>{2}</BitSize><BitOffs>0</BitOffs></Variable>";
      return "<EtherCATConfig><Config>" + slave(1001, processData1) + slave(1002, "") +
             "<ProcessImage><Inputs><ByteSize>1</ByteSize>" + string.Format(variable, "TD1.In", "BOOL", 1) + "</Inputs>" +
             "<Outputs><ByteSize>2</ByteSize>" + string.Format(variable, "TD1.Out", "UINT", 16) + "</Outputs></ProcessImage></Config></EtherCATConfig>";
    }

    [Fact]
    public void ConfiguredSlave_ItsVariablesAreReadOnline()
    {
      // DeviceViewModel.Connect and Configure with a configuration that maps variables, then the
      // slave's online variables (EcSlaveDiagVariables, as the plug-ins and the variable export read them)
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      using (var eni = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(StandInEniWithVariables())))
      {
        Assert.True(_device.ConfigureMaster(eni, false));
      }
      Assert.True(_device.Scan(false, false));

      var variables = EcSlaveDiagVariables.CreateVariables(_device.Slaves[0]);
      Assert.Equal(new[] { "TD1.In/True/0/1", "TD1.Out/False/0/16" }, variables.Select(v => string.Format("{0}/{1}/{2}/{3}", v.Name, v.IsInput, v.Offset, v.Size)));
      Assert.Empty(EcSlaveDiagVariables.CreateVariables(_device.Slaves[1]));
    }

    [Fact]
    public void RemoteConnect_ToThisMachine_ScansTheBus()
    {
      // CfgMasterGeneralViewModel.RemoteConnect with the remote master's address and port of the
      // device's settings: an address of no machine here is not up
      _device.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.ERemote;
      _device.SettingsData.Write(_device.SettingsData.Settings);
      _device.Emi.RemoteSystemGrp[R.gq()].Value = "6000";
      _device.Emi.RemoteSystemGrp[R.gp()].Value = System.Net.IPAddress.Broadcast.ToString();
      Assert.False(_device.Connect());

      _device.Emi.RemoteSystemGrp[R.gp()].Value = System.Net.IPAddress.Loopback.ToString();
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      Assert.Equal(EcBus.Slaves.Select(s => (uint)s.StationAddress), _device.Slaves.Select(s => s.Address));
    }

    [Fact]
    public void Pcap_StartAndStop_WritesACaptureFile()
    {
      Assert.True(_device.Connect());
      string pcapFile = TestEnvironment.TempFile("capture.pcap");

      Assert.True(_device.SavePcap(pcapFile, false, true, 0, 0));
      Assert.True(_device.Scan(true, false));
      Assert.True(_device.StopPcap());

      byte[] data = File.ReadAllBytes(pcapFile);
      Assert.True(data.Length > 24);
      Assert.Equal(0xA1B2C3D4u, BitConverter.ToUInt32(data, 0));
      Assert.False(_device.StopPcap());
    }
  }
}
