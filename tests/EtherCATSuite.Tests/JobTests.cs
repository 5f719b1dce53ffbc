using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using EcEniEngine;
using EcResources;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Menu jobs through the core calls 006's view models make for them (the view models themselves
  /// do not load under Mono: ViewModelBase holds a System.Windows.Visibility).
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class JobTests
  {
    private const uint V = TestEnvironment.VendorId;
    private const uint P = TestEnvironment.ProductCode;
    private const uint R = TestEnvironment.RevisionNo;

    /// <summary>The ENI's cyclic AL status read holds one answer per slave (as in CoreTests).</summary>
    private static string EniSlaveCount(string file)
    {
      var eni = new XmlDocument();
      eni.Load(file);
      return eni.GetElementsByTagName(Localization.Messages.CommandCountElement())[0].InnerText;
    }

    /// <summary>
    /// The test ESI file with another product code, its root named as the ESI manager's file check
    /// (EcEsiManager.IsEsiFile) asks for; the description readers take any root.
    /// </summary>
    private static string EsiFileOf(uint productCode, string deviceName)
    {
      // The opening and closing tags get the same root name, so the file stays well-formed.
      return TestEnvironment.EsiFile()
        .Replace("<EtherCATInfo ", "<" + za.aoq.lT() + " ").Replace("</EtherCATInfo>", "</" + za.aoq.lT() + ">")
        .Replace("#x" + P.ToString("X8"), "#x" + productCode.ToString("X8"))
        .Replace("Test device", deviceName);
    }

    // DeviceViewModel.GenerateEniVariants
    [Fact]
    public void EniVariantsExportOneEniPerVariantAndKeepTheProject()
    {
      // The temp path is used as a directory for the input and the exported ENI.
      string dir = TestEnvironment.TempFile("variants");
      Directory.CreateDirectory(dir);
      string input = Path.Combine(dir, "configvariantsinputfile.xml");
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        for (int i = 0; i < 3; i++)
        {
          device.Slaves[i].Name = "Slave" + i;
        }
        // The middle slave is the one the variant excludes.
        string excluded = device.Slaves[1].Name;
        File.WriteAllText(input,
          "<ConfigVariants><General><RenumberBus>false</RenumberBus><ExportPath>" + dir + "</ExportPath><ExportEcc>false</ExportEcc></General>" +
          "<Configs><Config><Name>Line2</Name><CycleTime>2000</CycleTime><Slaves><Exclude><Entry Name=\"" + excluded + "\" /></Exclude><Include /></Slaves></Config></Configs>" +
          "</ConfigVariants>");

        EcConfigVariantFile.ConfigVariants variants;
        using (var fs = new FileStream(input, FileMode.Open))
        {
          variants = (EcConfigVariantFile.ConfigVariants)EcEniTypeSerializer.Instance.Deserialize(fs, typeof(EcConfigVariantFile.ConfigVariants));
        }
        var snapshot = new MemoryStream();
        // The project is saved to memory before the variant changes it, so the unchanged project
        // can be loaded again afterwards.
        Assert.True(app.Configuration.Save(snapshot, true));
        byte[] data = snapshot.ToArray();

        EcConfigVariantFile.Config config = Assert.Single(variants.Configs);
        Assert.True(app.Configuration.Load(new MemoryStream(data), config.Name));
        device = app.Configuration.Devices[0];
        device.SettingsData.Settings.CycleTimeUs = config.CycleTime;
        device.SettingsData.Write(device.SettingsData.Settings);
        foreach (EcConfigVariantFile.Entry e in config.Slaves.Exclude)
        {
          // First throws if an excluded name has no slave, so a misspelt entry fails the test.
          Assert.True(device.RemoveSlave(device.Slaves.First(s => s.Name == e.Name), false));
        }
        string eni = Path.Combine(variants.General.ExportPath, config.Name + ".xml");
        Assert.True(device.GenerateEni(eni));
        // Three slaves minus one excluded leaves 2 answers.
        Assert.Equal("2", EniSlaveCount(eni));
        Assert.Equal(new[] { "Slave0", "Slave2" }, device.Slaves.Select(s => s.Name));

        // Loading the saved bytes again restores all three slaves.
        Assert.True(app.Configuration.Load(new MemoryStream(data), ""));
        Assert.Equal(new[] { "Slave0", "Slave1", "Slave2" }, app.Configuration.Devices[0].Slaves.Select(s => s.Name));
      }
    }

    // MainDialogViewModel.GenerateEepromFile
    [Fact]
    public void EepromFileHoldsTheIdentityOfTheSelectedSlave()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcSlave slave = TestEnvironment.AddMasterWithSlaves(app, 1).Slaves[0];
        byte[] eeprom = EcEsiToEeprom.CreateFromSlave(slave.EniSlave);

        // Slave information interface: identity words from 0x10, the size word at 0x7C in KBit - 1.
        Assert.Equal(new[] { V, P, R }, new[] { 0x10, 0x14, 0x18 }.Select(o => BitConverter.ToUInt32(eeprom, o)));
        // For example, 256 bytes is 2048 bits, 2 KBit, so the size word holds 1.
        Assert.Equal(eeprom.Length * 8 / 1024 - 1, BitConverter.ToUInt16(eeprom, 0x7C));
        string file = TestEnvironment.TempFile(slave.Name + ".bin");
        File.WriteAllBytes(file, eeprom);
        Assert.Equal(eeprom, File.ReadAllBytes(file));
      }
    }

    // EditEsiFilesDialogViewModel.Add/Remove, then MainDialogViewModel.EditEsiFiles reloads the
    // slaves of a replaced file
    [Fact]
    public void AddedEsiFileOffersItsDeviceAndItsSlavesReloadWhenTheFileIsReplaced()
    {
      // This offset keeps the product clear of the base device and of EngineTests' P + 0x300.
      uint product = P + 0x100;
      string source = TestEnvironment.TempFile("JobTestsVendor.xml");
      string target = Path.Combine(TestEnvironment.FileIo.EsiPath, "JobTestsVendor.xml");
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        try
        {
          // The first pass adds the file and a slave of its device. The second pass replaces the
          // file under the same name.
          foreach (string deviceName in new[] { "Added device", "Updated device" })
          {
            File.WriteAllText(source, EsiFileOf(product, deviceName));
            string error;
            int line, pos;
            Assert.True(EcEsiManager.IsEsiFile(source, out error, out line, out pos), error);
            File.Copy(source, target, true);
            app.EsiManager.BuildCache(app.EniFile.LanguageTag);
            Assert.NotNull(app.EsiManager.GetDevice(V, product, R));
            // Only on the first pass does the device still hold one slave, so only one slave is
            // appended.
            if (device.Slaves.Count == 1)
            {
              // The slave is appended below the first one and becomes Slaves[1].
              Assert.True(device.Slaves[0].AppendSlave(device.CreateSlave(V, product, R), EcSlave.SlavePort.PortName.EPortUndef, false));
            }
          }

          // A file that is no XML is refused with the place of the fault.
          File.WriteAllText(source, "<" + za.aoq.lT() + ">\n<Devices>\n</" + za.aoq.lT() + ">");
          string message;
          int faultLine, faultPos;
          Assert.False(EcEsiManager.IsEsiFile(source, out message, out faultLine, out faultPos));
          Assert.Equal(3, faultLine);

          // The replaced file's slaves (matched by file name) get their description again.
          EcSlave slave = device.Slaves.Single(s => Path.GetFileName(s.EsiFileName) == "JobTestsVendor.xml");
          slave.Name = "Reloaded";
          // Unique id, name and address have to survive the reload.
          var kept = new object[] { slave.UniqueId, slave.Name, slave.Address };
          Assert.True(slave.CanReloadEsiData());
          slave.ReloadEsiData(true);
          // The slave is read again from the device list after the reload.
          slave = device.Slaves[1];
          Assert.True(slave.EniSlave.IsEsiInfoValid);
          Assert.Equal(kept, new object[] { slave.UniqueId, slave.Name, slave.Address });
        }
        finally
        {
          File.Delete(target);
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        }
        // Once the file is gone and the cache rebuilt, the device is unknown. Only the slave of
        // the standard test file can still reload.
        Assert.Null(app.EsiManager.GetDevice(V, product, R));
        Assert.False(device.Slaves[1].CanReloadEsiData());
        Assert.True(device.Slaves[0].CanReloadEsiData());
      }
    }

    // EditEmiFilesDialogViewModel (new file saved, EMI manager reloaded, file deleted)
    [Fact]
    public void MasterUnitFileIsSavedLoadedAndDeleted()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        var emi = new EcEmi { Name = "JobTestsUnit", Description = "Job tests unit" };
        KeyValuePair<string, EcEmiProperty> property = emi.MasterGrp.Properties.First();
        property.Value.Value = "4711";
        emi.Save();

        app.EmiManager.Load();
        EcEmi loaded = Assert.Single(app.EmiManager.Emis, e => e.Name == "JobTestsUnit");
        Assert.Equal("Job tests unit", loaded.Description);
        // The changed value of the master group's first property has to come back from the file.
        Assert.Equal("4711", loaded.MasterGrp[property.Key].Value);
        // The dialog writes only files whose hash changed.
        Assert.Equal(EcEmi.BuildHash(emi), EcEmi.BuildHash(loaded));

        Assert.True(EcAppInstance.GlobalIoManager.DeleteEmi(loaded.FileName));
        app.EmiManager.Load();
        Assert.DoesNotContain(app.EmiManager.Emis, e => e.Name == "JobTestsUnit");
      }
    }

    // A master unit file whose content is broken is not listed by the EMI manager
    [Fact]
    public void MasterUnitFileThatIsBrokenIsNotLoaded()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        string fileName;
        // CreateEmi's stream is cast to FileStream to learn the path it writes to.
        using (var stream = (FileStream)EcAppInstance.GlobalIoManager.CreateEmi("JobTestsBroken"))
        {
          fileName = stream.Name;
          // The root element is never closed.
          byte[] broken = System.Text.Encoding.UTF8.GetBytes("<Emi><Name>JobTestsBroken</Name>");
          stream.Write(broken, 0, broken.Length);
        }

        app.EmiManager.Load();
        // The file is deleted before the check. The list was already loaded, so a failing assert
        // leaves no file behind.
        Assert.True(EcAppInstance.GlobalIoManager.DeleteEmi(fileName));
        Assert.DoesNotContain(app.EmiManager.Emis, e => Path.GetFileName(e.FileName) == Path.GetFileName(fileName));
      }
    }

    // The project template a scan applies (DeviceViewModel.ScanWithProgress -> EcDevice.Scan ->
    // ProjectTemplateScan for the slaves found)
    [Fact]
    public void ProjectTemplateGivesFoundSlavesTheTemplatesSlaveSettings()
    {
      string template = TestEnvironment.TempFile("template.ecc");
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        device.Slaves[0].Name = "FromTemplate";
        Assert.True(app.Configuration.Save(template));
      }

      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        List<uint> ids = device.Slaves.Select(s => s.UniqueId).ToList();
        List<uint> addresses = device.Slaves.Select(s => s.Address).ToList();

        // ProjectTemplateScan returns the ids of the slaves it applied the template to.
        Assert.Equal(ids, device.ProjectTemplateScan(new EcDevice.ProjectTemplate { Path = template }, ids));

        // Both slaves take the template's name, and the second is suffixed " (2)" so the names
        // stay unique.
        Assert.Equal(new[] { "FromTemplate", "FromTemplate (2)" }, device.Slaves.Select(s => s.Name));
        Assert.Equal(ids, device.Slaves.Select(s => s.UniqueId));
        Assert.Equal(addresses, device.Slaves.Select(s => s.Address));
        // The tree is kept: the second slave stays below the first.
        Assert.Same(device.Slaves[0], device.Slaves[1].GetParentSlave());
      }
    }

    // MainDialogViewModel's handler of EErrCoeEmergency (EcEecManager loaded at start)
    [Fact]
    public void EmergencyErrorTextComesFromTheMatchingEecRule()
    {
      using (TestEnvironment.CreateApp())
      {
        string eecDir = Path.Combine(TestEnvironment.Folder, "EEC") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(eecDir);
        File.WriteAllText(Path.Combine(eecDir, "Test.xml"),
          "<EmergencyErrorCodes>\n" +
          "  <EmergencyError ErrorCode=\"8130\" VendorId=\"" + V + "\" ProductCode=\"" + P + "\" Text=\"Heartbeat of {0}: {2:X2} {3:X2}\" />\n" +
          "  <EmergencyError ErrorCode=\"8130\" Text=\"Heartbeat\" />\n" +
          "</EmergencyErrorCodes>\n");
        ((EcResFileIo)EcFileManager.GlobalResFileIo).EecPath = eecDir;
        Assert.True(EcEecManager.Instance.Load());

        var emergency = new EcEecManager.EmergencyError
        {
          StationAddress = 1001, VendorId = V, ProductCode = P, RevisionNo = R, ErrorCode = 0x8130, ErrorRegister = 0x11,
          Data = new byte[] { 0xAB, 0, 0, 0, 0 }
        };
        // {0} is the station address, {2} the error register 0x11, and {3} the first data byte
        // 0xAB.
        Assert.Equal("Heartbeat of 1001: 11 AB", EcEecManager.Instance.GetErrorMessage(emergency));
        emergency.ProductCode = P + 1;
        // A different product code no longer matches the specific rule, so the generic one
        // applies.
        Assert.Equal("Heartbeat", EcEecManager.Instance.GetErrorMessage(emergency));
        emergency.ErrorCode = 0x8131;
        // With no rule for 0x8131, the result is null.
        Assert.Null(EcEecManager.Instance.GetErrorMessage(emergency));
      }
    }

    [Fact]
    public void EecRuleWithoutTextIsSkippedForTheNextMatchingRule()
    {
      using (TestEnvironment.CreateApp())
      {
        string eecDir = Path.Combine(TestEnvironment.Folder, "EEC") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(eecDir);
        File.WriteAllText(Path.Combine(eecDir, "Test.xml"),
          "<EmergencyErrorCodes>\n" +
          "  <EmergencyError ErrorCode=\"8130\" VendorId=\"" + V + "\" />\n" +
          "  <EmergencyError ErrorCode=\"8130\" Text=\"Heartbeat\" />\n" +
          "</EmergencyErrorCodes>\n");
        ((EcResFileIo)EcFileManager.GlobalResFileIo).EecPath = eecDir;
        Assert.True(EcEecManager.Instance.Load());

        var emergency = new EcEecManager.EmergencyError { StationAddress = 1001, VendorId = V, ErrorCode = 0x8130 };
        Assert.Equal("Heartbeat", EcEecManager.Instance.GetErrorMessage(emergency));
      }
    }

    // Rules the jobs rest on

    [Fact]
    public void ProjectTemplateTakesOnlySlavesOfTheSameRevisionUnlessRevisionsAreIgnored()
    {
      string esi = Path.Combine(TestEnvironment.FileIo.EsiPath, "JobTestsRevision.xml");
      string template = TestEnvironment.TempFile("template.ecc");
      // A second ESI file gives the same product under revision R + 1.
      File.WriteAllText(esi, TestEnvironment.EsiFile().Replace("#x" + R.ToString("X8"), "#x" + (R + 1).ToString("X8")));
      try
      {
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
          EcDevice device = app.Configuration.CreateDevice(null);
          app.Configuration.AddDevice(device);
          EcSlave slave = device.CreateSlave(V, P, R + 1);
          Assert.True(device.AppendSlave(slave, false));
          slave.Name = "NewRevision";
          Assert.True(app.Configuration.Save(template));
        }

        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
          List<uint> ids = device.Slaves.Select(s => s.UniqueId).ToList();
          List<string> names = device.Slaves.Select(s => s.Name).ToList();

          // A missing template file applies nothing.
          Assert.Empty(device.ProjectTemplateScan(new EcDevice.ProjectTemplate { Path = template + ".missing" }, ids));
          // A differing revision applies nothing, and the names stay unchanged.
          Assert.Empty(device.ProjectTemplateScan(new EcDevice.ProjectTemplate { Path = template }, ids));
          Assert.Equal(names, device.Slaves.Select(s => s.Name));

          // With IgnoreRevision, both slaves are taken and they adopt the template's revision.
          Assert.Equal(ids, device.ProjectTemplateScan(new EcDevice.ProjectTemplate { Path = template, IgnoreRevision = true }, ids));
          Assert.All(device.Slaves, s => Assert.Equal(R + 1, s.RevisionNo));
          Assert.Equal("NewRevision", device.Slaves[0].Name);
        }
      }
      finally
      {
        File.Delete(esi);
        // A new app rebuilds the cache without the deleted file.
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        }
      }
    }

    [Fact]
    public void CutSlaveIsMovedBelowTheTargetAndItsChildTakesItsPlace()
    {
      // SlaveViewModel.Cut keeps the slaves in this process; PasteSlave moves them (local data).
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        EcSlave first = device.Slaves[0], cut = device.Slaves[1], target = device.Slaves[2];
        var slaves = new List<EcSlave> { cut };

        EcTree.PortConnection conn = device.GetPossiblePortConnections(target, slaves).First();
        EcTree.Port output = conn.OutputPorts.FirstOrDefault();
        // Without an output port, the target gets no following slave and EPortUndef.
        Assert.True(target.CutSlaves(slaves, conn.InputPort.PortName, output?.Slave,
          output != null ? output.PortName : EcSlave.SlavePort.PortName.EPortUndef));

        // The same slaves remain after the move. They are compared by id, since the list order may
        // change.
        Assert.Equal(new[] { first, cut, target }.OrderBy(s => s.UniqueId), device.Slaves.OrderBy(s => s.UniqueId));
        // The target takes the cut slave's place below the first slave.
        Assert.Same(first, target.GetParentSlave());
        Assert.Same(target, cut.GetParentSlave());
      }
    }

    [Fact]
    public void SecondMasterUnitFileOfTheSameNameIsNotLoaded()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        var emi = new EcEmi { Name = "JobTestsTwice", Description = "Saved twice" };
        emi.Save();
        // Saving twice writes two files whose names start with "JobTestsTwice".
        emi.Save();
        string[] files = Directory.GetFiles(TestEnvironment.FileIo.EmiPath, "JobTestsTwice*");
        try
        {
          Assert.Equal(2, files.Length);
          app.EmiManager.Load();
          Assert.Single(app.EmiManager.Emis, e => e.Name == "JobTestsTwice");
        }
        finally
        {
          // Both files are deleted and the manager reloaded, so later tests see neither.
          Array.ForEach(files, File.Delete);
          app.EmiManager.Load();
        }
      }
    }
  }
}
