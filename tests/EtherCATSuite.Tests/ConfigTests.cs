using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using EcEniEngine;
using Localization;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Configuration screens (master and slave workspace tabs) through the core calls 006's item view
  /// models make for them; each change is checked in the ENI or the project saved and loaded again.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class ConfigTests
  {
    private const uint V = TestEnvironment.VendorId;
    private const uint R = TestEnvironment.RevisionNo;
    private const uint P = TestEnvironment.ProductCode + 0x500;
    private const uint PCoe = TestEnvironment.ProductCode + 0x501;

    /// <summary>
    /// The test device with sync managers (mailbox out/in, outputs, inputs) and process data in the
    /// form the engine's description reader takes them (EsiSlaveInfo.LoadFromDocument: element and
    /// attribute names of its hidden string table, attributes in the namespace it asks for): an
    /// output PDO and an input PDO, each assigned to its sync manager, and an optional input PDO
    /// assigned to none; a second device (PCoe) has a CoE mailbox.
    /// </summary>
    private static string EsiWithTestDevices()
    {
      Func<string, string, string> sm = (kind, start) =>
        "        <" + Messages.mu() + " n:" + Messages.nH() + "=\"" + start + "\" n:" + Messages.nI() + "=\"#x0080\" n:" +
        Messages.ni() + "=\"" + start + "\">" + kind + "</" + Messages.mu() + ">\n";
      Func<string, uint, string, uint?, uint, string> pdo = (element, index, name, assigned, entry) =>
        "        <" + element + (assigned.HasValue ? " n:" + Messages.mu() + "=\"" + assigned + "\"" : "") + ">\n" +
        "          <" + Messages.Cp() + ">#x" + index.ToString("X4") + "</" + Messages.Cp() + ">\n" +
        "          <" + Messages.Cb() + ">" + name + "</" + Messages.Cb() + ">\n" +
        "          <" + Messages.iD() + "><" + Messages.Cp() + ">#x" + entry.ToString("X4") + "</" + Messages.Cp() + "><" + Messages.CW() + ">1</" +
        Messages.CW() + "><" + Messages.mT() + ">16</" + Messages.mT() + "><" + Messages.Cb() + ">" + name + "Value</" + Messages.Cb() + "><" +
        Messages.CM() + ">UINT</" + Messages.CM() + "></" + Messages.iD() + ">\n" +
        "        </" + element + ">\n";
      string device = TestEnvironment.EsiFile();
      device = device.Substring(device.IndexOf("      <Device "), device.IndexOf("    </Devices>") - device.IndexOf("      <Device "));
      Func<uint, string, string> withProduct = (product, extra) => device
        .Replace("#x" + TestEnvironment.ProductCode.ToString("X8"), "#x" + product.ToString("X8"))
        .Replace("      </Device>", extra + "      </Device>");
      string pdos =
        sm(Messages.jy(), "#x1000") + sm(Messages.jZ(), "#x1080") + sm(Messages.jw(), "#x1100") + sm(Messages.jX(), "#x1180") +
        pdo(Messages.LI(), 0x1600, "Out1", 2, 0x7000) +
        pdo(Messages.Li(), 0x1A00, "In1", 3, 0x6000) +
        pdo(Messages.Li(), 0x1A01, "In2", null, 0x6010);
      string coe = "        <" + Messages.HeaderElement() + "><" + Messages.HeaderCoeElement() + " SdoInfo=\"true\"/></" + Messages.HeaderElement() + ">\n";
      return TestEnvironment.EsiFile()
        .Replace("xmlns:e=", "xmlns:n=\"" + Messages.N() + "\" xmlns:e=")
        .Replace(device, withProduct(P, pdos) + withProduct(PCoe, coe));
    }

    /// <summary>The ESI file with these devices in the ESI folder, the catalogue rebuilt, for the test's run.</summary>
    private static T WithTestDevices<T>(Func<EcAppInstance, T> test)
    {
      string esi = Path.Combine(TestEnvironment.FileIo.EsiPath, "ConfigTestsPdo.xml");
      File.WriteAllText(esi, EsiWithTestDevices());
      try
      {
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
          return test(app);
        }
      }
      finally
      {
        File.Delete(esi);
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        }
      }
    }

    private static EcDevice AddMasterWithSlave(EcAppInstance app, uint productCode = P)
    {
      EcDevice device = app.Configuration.CreateDevice(null);
      app.Configuration.AddDevice(device);
      Assert.True(device.AppendSlave(device.CreateSlave(V, productCode, R), false));
      return device;
    }

    private static XmlDocument Eni(EcDevice device)
    {
      string file = TestEnvironment.TempFile("eni.xml");
      Assert.True(device.GenerateEni(file));
      var eni = new XmlDocument();
      eni.Load(file);
      return eni;
    }

    /// <summary>The bit sizes of the variables of the ENI's input (first) and output (second) process image.</summary>
    private static int[][] ImageVariableSizes(XmlDocument eni)
    {
      return new[] { Messages.FirstImageElement(), Messages.SecondImageElement() }
        .Select(image => eni.GetElementsByTagName(image)[0].SelectNodes(Messages.VariableElement() + "/" + Messages.SizeElement())
          .Cast<XmlNode>().Select(n => int.Parse(n.InnerText)).ToArray()).ToArray();
    }

    // PDO mapping: CfgPdoViewModel.UpdatePdoList (a row per PDO, ticked when Sm is set) and
    // ChangePdoSelection (a PDO row's check box)
    [Fact]
    public void PdoAssignmentChangeShowsInTheEniAndTheSavedProject()
    {
      string file = TestEnvironment.TempFile("project.ecc");
      WithTestDevices(app =>
      {
        EcDevice device = AddMasterWithSlave(app);
        EcSlaveCfgPdo pdos = device.Slaves[0].PdosData;
        // The optional PDO is listed unticked and can be ticked: the first input sync manager.
        Assert.Equal(new uint[] { 0x1A00, 0x1A01, 0x1600 }, pdos.Pdos.Select(p => p.Index));
        Assert.Equal(new uint?[] { 3, null, 2 }, pdos.Pdos.Select(p => p.Sm));
        Assert.Equal(new[] { new[] { 16 }, new[] { 16 } }, ImageVariableSizes(Eni(device)));
        Assert.True(pdos.ChangeAssignment(pdos.Pdos[1], true, false));
        Assert.Equal(new uint?[] { 3, 3, 2 }, pdos.Pdos.Select(p => p.Sm));
        Assert.Equal(new[] { new[] { 16, 16 }, new[] { 16 } }, ImageVariableSizes(Eni(device)));
        Assert.True(pdos.ChangeAssignment(pdos.Pdos[1], false, false));

        EcSlaveCfgPdo.Pdo input = pdos.Pdos.Single(p => p.Index == 0x1A00);
        Assert.True(pdos.ChangeAssignment(input, false, false));
        // Unassigning an unassigned PDO changes nothing.
        Assert.False(pdos.ChangeAssignment(input, false, false));
        Assert.Equal(new[] { new int[0], new[] { 16 } }, ImageVariableSizes(Eni(device)));
        Assert.True(app.Configuration.Save(file));

        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        device = app.Configuration.Devices[0];
        pdos = device.Slaves[0].PdosData;
        Assert.Equal(new uint?[] { null, null, 2 }, pdos.Pdos.Select(p => p.Sm));
        // Assigned again: the first input sync manager.
        Assert.True(pdos.ChangeAssignment(pdos.Pdos[0], true, false));
        Assert.Equal(new uint?[] { 3, null, 2 }, pdos.Pdos.Select(p => p.Sm));
        Assert.Equal(new[] { new[] { 16 }, new[] { 16 } }, ImageVariableSizes(Eni(device)));
        return 0;
      });
    }

    // Init commands of a SoE slave: the list names each by its IDN (InitCmdsViewModel, Name)
    [Fact]
    public void SoeInitCommandIsNamedByItsIdn()
    {
      Assert.Equal("S-0-35-A", new EcSlaveCfgSoe.InitCmd { Idn = 0x0023, Chn = 0 }.GenerateName());
      Assert.Equal("P-0-35-B", new EcSlaveCfgSoe.InitCmd { Idn = 0x8023, Chn = 1 }.GenerateName());
    }

    // Init commands: InitCmdsViewModelCoeItem.New (dialog result: index, value, transition P->S)
    [Fact]
    public void AddedInitCommandIsSavedWithTheProject()
    {
      string file = TestEnvironment.TempFile("project.ecc");
      WithTestDevices(app =>
      {
        EcDevice device = AddMasterWithSlave(app, PCoe);
        EcSlave slave = device.Slaves[0];
        Assert.True(slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe));
        var cmd = new EcSlaveCfgCoe.InitCmd { Index = 0x8010, SubIndex = 2, Data = new byte[] { 0x34, 0x12 }, Comment = "Gain", Ccs = 1 };
        cmd.Transition.Add(EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp);
        Assert.True(slave.CoeData.AddInitCmd(cmd));
        Assert.True(app.Configuration.Save(file));

        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        slave = app.Configuration.Devices[0].Slaves[0];
        EcSlaveCfgCoe.InitCmd loaded = Assert.Single(slave.CoeData.InitCmds);
        Assert.Equal(new object[] { 0x8010u, 2u, "Gain", 1u }, new object[] { loaded.Index, loaded.SubIndex, loaded.Comment, loaded.Ccs });
        Assert.Equal(new byte[] { 0x34, 0x12 }, loaded.Data);
        Assert.Equal(EcSlaveCfgInitCmd.ETransition.PreOpToSafeOp, Assert.Single(loaded.Transition));

        // Removed again (InitCmdsViewModelCoeItem.DeleteItem)
        Assert.True(slave.CoeData.RemoveInitCmd(loaded));
        Assert.Empty(slave.CoeData.InitCmds);
        Assert.True(app.Configuration.Save(file));
        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        Assert.Empty(app.Configuration.Devices[0].Slaves[0].CoeData.InitCmds);
        return 0;
      });
    }

    // Cyclic tasks: CfgMasterCyclicTasks.New (next id and name, the master's cycle time) and Delete
    [Fact]
    public void NewCyclicTaskIsSavedWithTheProjectAndDeletedAgain()
    {
      string file = TestEnvironment.TempFile("project.ecc");
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        device.SettingsData.Settings.CycleTimeUs = 500;
        List<EcDeviceCfgSettings.CyclicTask> tasks = device.SettingsData.Settings.CyclicTasks;
        tasks.Add(new EcDeviceCfgSettings.CyclicTask
        {
          TaskId = tasks.Count.ToString(), Comment = "Task " + tasks.Count, CycleTime = device.SettingsData.Settings.CycleTimeUs
        });
        Assert.True(device.SettingsData.Write(device.SettingsData.Settings, false));
        Assert.True(app.Configuration.Save(file));

        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        device = app.Configuration.Devices[0];
        tasks = device.SettingsData.Settings.CyclicTasks;
        Assert.Equal(new[] { "0", "1" }, tasks.Select(t => t.TaskId));
        Assert.Equal(new uint?[] { null, 500 }, tasks.Select(t => t.CycleTime));
        Assert.Equal("Task 1", tasks[1].Comment);

        tasks.Remove(tasks[1]);
        Assert.True(device.SettingsData.Write(device.SettingsData.Settings, false));
        Assert.True(app.Configuration.Save(file));
        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        Assert.Equal(new[] { "0" }, app.Configuration.Devices[0].SettingsData.Settings.CyclicTasks.Select(t => t.TaskId));
      }
    }

    // Slave-to-slave copy: CfgSlaveToSlaveCopyViewModel.ApplySlaveLink (an input PDO of the first
    // slave to an output PDO of the second) and ClearSlaveLink
    [Fact]
    public void SlaveToSlaveCopyLinkIsSavedWithTheProjectAndClearedAgain()
    {
      string file = TestEnvironment.TempFile("project.ecc");
      WithTestDevices(app =>
      {
        EcDevice device = AddMasterWithSlave(app);
        Assert.True(device.Slaves[0].AppendSlave(device.CreateSlave(V, P, R), EcSlave.SlavePort.PortName.EPortUndef, false));
        EcSlave src = device.Slaves[0], dst = device.Slaves[1];
        EcSlaveCfgPdo.Pdo input = src.PdosData.Pdos.Single(p => !p.IsOutput && p.Sm != null), output = dst.PdosData.Pdos.Single(p => p.IsOutput);
        uint srcOffset = src.VariablesData.CalculatePdoOffset(input), dstOffset = dst.VariablesData.CalculatePdoOffset(output);
        device.SlaveToSlaveData.ApplyLink2(src, dst, srcOffset, dstOffset, new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = input.Index },
          new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = output.Index }, false, 16, false, false);
        Assert.True(app.Configuration.Save(file));

        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        device = app.Configuration.Devices[0];
        EcDeviceCfgSlaveToSlave.CopyLink link = Assert.Single(device.SlaveToSlaveData.CopyLinks);
        Assert.Equal(new object[] { device.Slaves[0].UniqueId, srcOffset, 0x1A00u, device.Slaves[1].UniqueId, dstOffset, 0x1600u, 16u, false },
          new object[] { link.Src.UniqueId, link.Src.BitOffset, link.Src.PdoIndex, link.Dst.UniqueId, link.Dst.BitOffset, link.Dst.PdoIndex, link.BitSize, link.InCycle });

        device.SlaveToSlaveData.ClearLink(link);
        Assert.True(app.Configuration.Save(file));
        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        Assert.Empty(app.Configuration.Devices[0].SlaveToSlaveData.CopyLinks);
        return 0;
      });
    }

    // Disabling the source slave of a slave-to-slave copy link keeps the process image
    [Fact]
    public void ProcessImageIsRebuiltWhenTheSourceSlaveOfACopyLinkIsDisabled()
    {
      WithTestDevices(app =>
      {
        EcDevice device = AddMasterWithSlave(app);
        Assert.True(device.Slaves[0].AppendSlave(device.CreateSlave(V, P, R), EcSlave.SlavePort.PortName.EPortUndef, false));
        EcSlave src = device.Slaves[1], dst = device.Slaves[0];
        EcSlaveCfgPdo.Pdo input = src.PdosData.Pdos.Single(p => !p.IsOutput && p.Sm != null), output = dst.PdosData.Pdos.Single(p => p.IsOutput);
        device.SlaveToSlaveData.ApplyLink2(src, dst, src.VariablesData.CalculatePdoOffset(input), dst.VariablesData.CalculatePdoOffset(output),
          new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = input.Index }, new EcDeviceCfgSlaveToSlave.PdoInfo { PdoIndex = output.Index }, false, 16, false, false);

        Assert.True(device.DisableSlaves(new List<EcSlave> { src }, false));
        Assert.True(device.ProcessImage.Rebuild(true));
        return 0;
      });
    }

    // Process image: the ENI's input and output images of two slaves with one PDO entry each
    [Fact]
    public void ProcessImagePlacesTheSlavesVariablesOneAfterTheOther()
    {
      WithTestDevices(app =>
      {
        EcDevice device = AddMasterWithSlave(app);
        Assert.True(device.Slaves[0].AppendSlave(device.CreateSlave(V, P, R), EcSlave.SlavePort.PortName.EPortUndef, false));
        XmlDocument eni = Eni(device);

        Assert.Equal(new[] { new[] { 16, 16 }, new[] { 16, 16 } }, ImageVariableSizes(eni));
        foreach (string image in new[] { Messages.FirstImageElement(), Messages.SecondImageElement() })
        {
          XmlNode node = eni.GetElementsByTagName(image)[0];
          Assert.Equal(new[] { 0, 16 }, node.SelectNodes(Messages.VariableElement() + "/" + Messages.OffsetElement())
            .Cast<XmlNode>().Select(n => int.Parse(n.InnerText)));
          Assert.True(int.Parse(node[Messages.ByteSizeElement()].InnerText) >= 4);
        }
        return 0;
      });
    }

    // Export process variables: EcExportVariables.Export as the menu calls it offline (CSV table)
    [Fact]
    public void ProcessVariablesExportWritesTheSlavesVariables()
    {
      WithTestDevices(app =>
      {
        string file = TestEnvironment.TempFile("variables.csv");
        EcDevice device = TestEnvironment.AddLocalDevice(app);
        Assert.True(device.AppendSlave(device.CreateSlave(V, P, R), false));
        Assert.True(EcExportVariables.Export(device, AppStrings.ResourceStrings.bk(), file, false));

        List<string[]> rows = EcExportVariables.CsvHelper.Read(file);
        Assert.Contains(AppStrings.ResourceStrings.Cb(), rows[0]);
        Assert.Equal(new[] { "In1Value", "Out1Value" }, rows.Skip(1).Select(r => r[1].Substring(r[1].LastIndexOf('.') + 1)).OrderBy(n => n));
        // The value table needs the bus: offline no exporter has its name.
        Assert.False(EcExportVariables.Export(device, AppStrings.ResourceStrings.aDT(), file, false));
        return 0;
      });
    }
  }
}
