using System;
using System.IO;
using System.Linq;
using EcEniEngine;
using Localization;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Slave configuration screens (general, expert settings, DC, hot connect, EoE, motion) through
  /// the core calls 006's item view models make for them; each change is checked in the project
  /// saved and loaded again.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class SlaveConfigTests
  {
    private const uint V = TestEnvironment.VendorId;
    private const uint R = TestEnvironment.RevisionNo;
    private const uint PEoe = TestEnvironment.ProductCode + 0x600;
    private const uint PDc = TestEnvironment.ProductCode + 0x601;

    /// <summary>
    /// The test ESI with two more devices in the form the engine's description reader takes them:
    /// one with an EoE mailbox (HeaderInfo.Read: the header element of its hidden table), one with
    /// two DC operation modes (ChannelGroup/SyncTimingEntry.FromXml: name and flags elements).
    /// </summary>
    private static string EsiWithTestDevices()
    {
      string esi = TestEnvironment.EsiFile();
      int start = esi.IndexOf("      <Device "), end = esi.IndexOf("    </Devices>");
      string device = esi.Substring(start, end - start);
      string eoe = device
        .Replace("#x" + TestEnvironment.ProductCode.ToString("X8"), "#x" + PEoe.ToString("X8"))
        .Replace("      </Device>", "        <" + Messages.HeaderElement() + "><EoE/></" + Messages.HeaderElement() + ">\n      </Device>");
      Func<string, string, string> opMode = (name, flags) =>
        "<" + Messages.Rg() + "><" + Messages.Cb() + ">" + name + "</" + Messages.Cb() + "><" + Messages.qZ() + ">" + flags + "</" +
        Messages.qZ() + "></" + Messages.Rg() + ">";
      string dc = device
        .Replace("#x" + TestEnvironment.ProductCode.ToString("X8"), "#x" + PDc.ToString("X8"))
        .Replace("      </Device>", "        <" + Messages.XPathScript() + ">" + opMode("FreeRun", "#x0000") + opMode("DcSync", "#x0300") +
          "</" + Messages.XPathScript() + ">\n      </Device>");
      return esi.Replace(device, device + eoe + dc);
    }

    /// <summary>The ESI file with these devices in the ESI folder, the catalogue rebuilt, for the test's run.</summary>
    private static void WithTestDevices(Action<EcAppInstance> test)
    {
      string esi = Path.Combine(TestEnvironment.FileIo.EsiPath, "SlaveConfigTests.xml");
      File.WriteAllText(esi, EsiWithTestDevices());
      try
      {
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
          test(app);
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

    private static EcSlave SlaveOfNewDevice(EcAppInstance app, uint productCode)
    {
      EcDevice device = app.Configuration.CreateDevice(null);
      app.Configuration.AddDevice(device);
      Assert.True(device.AppendSlave(device.CreateSlave(V, productCode, R), false));
      return device.Slaves[0];
    }

    private static EcDevice SavedAndLoaded(EcAppInstance app)
    {
      string file = TestEnvironment.TempFile("project.ecc");
      Assert.True(app.Configuration.Save(file));
      Assert.True(app.Configuration.Load(File.OpenRead(file), file));
      return app.Configuration.Devices[0];
    }

    // General: CfgSlaveGeneralViewModel.SlaveName and PhysAddrAsStr; CfgGeneralExpertViewModel
    // (slave mode) writes the changed settings at once (UpdateSettings)
    [Fact]
    public void SlaveNameAddressAndSettingsAreSavedWithTheProject()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        EcSlave slave = device.Slaves[1];
        uint first = device.Slaves[0].Address;
        slave.Name = "Axis 7";
        slave.Address = 1234;
        // An address another slave of the device has is not taken.
        device.Slaves[0].Address = 1234;
        Assert.Equal(first, device.Slaves[0].Address);

        EcSlaveCfgSettings.SlaveSettings settings = slave.SettingsData.Settings;
        settings.CheckSerialNo = true;
        settings.PreopTimeout = 4321;
        settings.WatchdogMultiplier = 2498;
        settings.ActivatedAsPotentialRefClock = true;
        Assert.True(slave.SettingsData.Write(settings, false));
        device.UpdateDependencies(false);

        slave = SavedAndLoaded(app).Slaves[1];
        settings = slave.SettingsData.Settings;
        Assert.Equal(new object[] { "Axis 7", 1234u, true, 4321u, (uint?)2498, true },
          new object[] { slave.Name, slave.Address, settings.CheckSerialNo, settings.PreopTimeout, settings.WatchdogMultiplier, settings.ActivatedAsPotentialRefClock });
      }
    }

    // DC: CfgDcViewModel.OpMode (the operation mode chosen by its search key, DcData.Write)
    [Fact]
    public void DcOperationModeIsSavedWithTheProject()
    {
      WithTestDevices(app =>
      {
        EcSlave slave = SlaveOfNewDevice(app, PDc);
        Assert.True(slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EDc));
        // The ESI's two modes and the one user-defined mode the engine adds.
        Assert.Equal(new[] { false, false, true }, slave.DcData.OpModes.Select(o => o.IsUserDefined));
        string[] keys = slave.DcData.OpModes.Select(o => o.SearchKey).ToArray();
        Assert.Equal(keys[0], slave.DcData.Settings.OpMode.SearchKey);

        slave.DcData.Settings.OpMode = slave.DcData.OpModes.First(o => o.SearchKey.Equals(keys[1]));
        Assert.True(slave.DcData.Write(slave.DcData.Settings));

        slave = SavedAndLoaded(app).Slaves[0];
        Assert.Equal(keys[1], slave.DcData.Settings.OpMode.SearchKey);
      });
    }

    // DC: a sync unit edit of the user-defined mode (EcSlaveCfgDcV1.UpdateSyncUnit0: the mode
    // converted, the unit changed, converted back into the slave's user-defined entry, the way
    // CfgDcViewModel's sync unit setters take through ConvertOpMode)
    [Fact]
    public void DcSyncUnitEditOfTheUserDefinedModeIsTaken()
    {
      WithTestDevices(app =>
      {
        EcSlave slave = SlaveOfNewDevice(app, PDc);
        EcSlaveCfgDc.OpModeEntry userDefined = slave.DcData.OpModes.Single(o => o.IsUserDefined);

        EcSlaveCfgDcV1.UpdateSyncUnit0(slave, userDefined,
          new EcSlaveCfgDcV1.SyncUnit { Mode = EcSlaveCfgDcV1.ECycleTime.EUserDef, CycleTime = 250, ShiftTime = 10 });
        Assert.Equal(new object[] { true, 250000u, 10000 },
          new object[] { userDefined.RegHelper.Sync0Enabled, userDefined.CycleTimeSync0, userDefined.ShiftTimeSync0 });
      });
    }

    // EoE: EoeViewModel's setters (SetDirty: EoeData.Write of the whole settings object)
    [Fact]
    public void EoeAddressesAreSavedWithTheProject()
    {
      WithTestDevices(app =>
      {
        EcSlave slave = SlaveOfNewDevice(app, PEoe);
        Assert.True(slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EEoe));

        EcSlaveCfgEoe.EoeSettings eoe = slave.EoeData.Settings;
        eoe.UserdefinedMacAddress = true;
        eoe.MacAddress = new byte[] { 0x02, 0x01, 0x05, 0x10, 0x03, 0xE9 };
        eoe.IpAddressAssigned = true;
        eoe.IpAddress = "127.0.0.2";
        eoe.SubnetMask = "255.0.0.0";
        eoe.DnsName = "axis";
        Assert.True(slave.EoeData.Write(eoe, false));

        eoe = SavedAndLoaded(app).Slaves[0].EoeData.Settings;
        Assert.Equal(new byte[] { 0x02, 0x01, 0x05, 0x10, 0x03, 0xE9 }, eoe.MacAddress);
        Assert.Equal(new object[] { true, true, "127.0.0.2", "255.0.0.0", "", "axis" },
          new object[] { eoe.UserdefinedMacAddress, eoe.IpAddressAssigned, eoe.IpAddress, eoe.SubnetMask, eoe.DefaultGateway, eoe.DnsName });
      });
    }

    // EoE: EoeViewModel.VirtualMacId reads the typed address (EcEoEHelper.MacAddressFromString)
    [Fact]
    public void EoeMacAddressTypedWithADoubledSpaceIsRead()
    {
      Assert.Equal(6, EcEoEHelper.MacAddressFromString("02 01  05 10 03 E9").Length);
    }

    // Motion: CfgSlaveMotionViewModel's setters (MotionData.Write of the settings)
    [Fact]
    public void MotionSettingsAreSavedWithTheProject()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcSlave slave = TestEnvironment.AddMasterWithSlaves(app, 1).Slaves[0];
        EcSlaveCfgMotion.SlaveMotionSettings motion = slave.MotionData.Settings;
        motion.Axis1Active = true;
        motion.OpMode1 = 8;
        motion.Increments1 = 4096;
        motion.Controlword1 = 0x6040;
        Assert.True(slave.MotionData.Write(motion, false));

        motion = SavedAndLoaded(app).Slaves[0].MotionData.Settings;
        Assert.Equal(new object[] { true, false, 8u, 4096u, 0x6040u },
          new object[] { motion.Axis1Active, motion.Axis2Active, motion.OpMode1, motion.Increments1, motion.Controlword1 });
      }
    }

    // Simulator: CfgSlaveSimulatorCoeViewModel.WriteItemValue writes an edited top-level entry
    // with sub index 0 and its type text
    [Fact]
    public void SimulatorCoeWriteStoresTrueOfABoolEntryAsOne()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcSlave slave = TestEnvironment.AddMasterWithSlaves(app, 1).Slaves[0];
        var entry = new EcEniSlaveCoe.CoeOdEntry { Index = 0x2000, Name = "Flag", BitSize = 1 };
        entry.SubEntries.Add(new EcEniSlaveCoe.CoeOdSubEntry { Name = "Flag", TypeAsString = "BOOL", BitSize = 1 });
        slave.EniSlave.CoeData.OdEntries.Add(entry);
        Assert.NotNull(slave.SimulatorData.GenerateOfflineOd());

        EcInfoOd od = slave.SimulatorData.WriteCoeEntryValue(entry.SubEntries[0], 0x2000, 0, true, "BOOL");
        Assert.Equal(new byte[] { 1 }, od.Objects[0x2000].Info.DefaultData);
      }
    }

    // Simulator: the same write of numbers keeps the byte size of the entry's type
    [Fact]
    public void SimulatorCoeWriteStoresANumberInTheSizeOfItsType()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcSlave slave = TestEnvironment.AddMasterWithSlaves(app, 1).Slaves[0];
        var word = new EcEniSlaveCoe.CoeOdEntry { Index = 0x2001, Name = "Word", BitSize = 16 };
        word.SubEntries.Add(new EcEniSlaveCoe.CoeOdSubEntry { Name = "Word", TypeAsString = "UINT", BitSize = 16 });
        slave.EniSlave.CoeData.OdEntries.Add(word);
        var real = new EcEniSlaveCoe.CoeOdEntry { Index = 0x2002, Name = "Real", BitSize = 32 };
        real.SubEntries.Add(new EcEniSlaveCoe.CoeOdSubEntry { Name = "Real", TypeAsString = "REAL32", BitSize = 32 });
        slave.EniSlave.CoeData.OdEntries.Add(real);
        Assert.NotNull(slave.SimulatorData.GenerateOfflineOd());

        EcInfoOd od = slave.SimulatorData.WriteCoeEntryValue(word.SubEntries[0], 0x2001, 0, 300, "UINT");
        Assert.Equal(new byte[] { 0x2C, 0x01 }, od.Objects[0x2001].Info.DefaultData);
        od = slave.SimulatorData.WriteCoeEntryValue(real.SubEntries[0], 0x2002, 0, 1.5, "REAL32");
        Assert.Equal(BitConverter.GetBytes(1.5f), od.Objects[0x2002].Info.DefaultData);
      }
    }

    // Hot connect: CfgHcViewModel.IsHotConnectGroup (the group the slave heads gets the slave's
    // identification value, then GroupsData.Update)
    [Fact]
    public void HotConnectGroupIsSavedWithTheProject()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        var members = device.Slaves.Skip(1).ToList();
        Assert.True(device.GroupsData.Create(members, true, true));
        EcSlave head = members[0];
        head.SettingsData.Settings.IdentificationValue = (ushort)77;
        Assert.True(head.SettingsData.Write(head.SettingsData.Settings, false));
        EcDeviceCfgGroups.Group group = device.GroupsData.GetGroupByHeadSlave(head);
        group.HcIdentificationValue = Convert.ToUInt16(head.SettingsData.Settings.IdentificationValue);
        Assert.True(device.GroupsData.Update(group, true));

        device = SavedAndLoaded(app);
        group = device.GroupsData.GetGroupByHeadSlave(device.Slaves[1]);
        Assert.NotNull(group);
        Assert.True(device.GroupsData.IsHcGroup(group));
        Assert.Equal((ushort?)77, group.HcIdentificationValue);
        Assert.Equal(new[] { device.Slaves[1], device.Slaves[2] }, device.GroupsData.GroupToSlaves(group));
        Assert.Null(device.GroupsData.GetGroupByMemberSlave(device.Slaves[0]));
      }
    }
  }
}
