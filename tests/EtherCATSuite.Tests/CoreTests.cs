/*
 * Each test builds a master with slaves through TestEnvironment, or loads a project stream into an
 * app instance, and checks what comes out: saved and reloaded projects, ENI and EXI exports, slave
 * error counters on the simulated EcBus, appending and removing slaves, tree notifications and
 * slave groups. Every test opens its own EcAppInstance in a using block, so nothing built in one
 * test is left in the next. The static EcBus is the one shared piece of state, and only the error
 * counter test fills it. That test empties it before and after use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EcWrapperDotNet;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// xUnit runs the tests of one collection one after another, so the static EcBus and
  /// TestEnvironment state are never used by two tests at once.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class CoreTests
  {
    /// <summary>
    /// The tests expect every slave made by TestEnvironment to carry this vendor id, product code
    /// and revision, and compare read-back values against them.
    /// </summary>
    private const uint V = TestEnvironment.VendorId;
    private const uint P = TestEnvironment.ProductCode;
    private const uint R = TestEnvironment.RevisionNo;

    [Fact]
    public void NewConfigurationWithMasterAndTwoSlavesIsSavedAndLoadedAgain()
    {
      string file = TestEnvironment.TempFile("project.ecc");
      // Names and addresses are captured before saving and compared after loading in a second app
      // instance, so only what was written to the file can make the test pass.
      List<string> names;
      List<uint> addresses;
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        names = device.Slaves.Select(s => s.Name).ToList();
        addresses = device.Slaves.Select(s => s.Address).ToList();
        // Two distinct addresses make the order check after loading meaningful; equal addresses
        // would pass even if the slaves came back swapped.
        Assert.Equal(2, addresses.Distinct().Count());
        using (Stream outStream = File.Open(file, FileMode.Create, FileAccess.Write))
        {
          Assert.True(app.Configuration.Save(outStream, false));
        }
      }

      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        Assert.True(app.Configuration.Load(File.OpenRead(file), file));
        EcDevice device = Assert.Single(app.Configuration.Devices);
        Assert.Equal(names, device.Slaves.Select(s => s.Name));
        Assert.Equal(addresses, device.Slaves.Select(s => s.Address));
        Assert.All(device.Slaves, s => Assert.Equal(new[] { V, P, R }, new[] { s.VendorId, s.ProductCode, s.RevisionNo }));
        // The second slave hanging on the first shows that the chain topology, not just the slave
        // list, came back from the file.
        Assert.Same(device.Slaves[0], device.Slaves[1].GetParentSlave());
      }
    }

    [Fact]
    public void LoadRefusesAProjectOfANewerFormat()
    {
      var stream = new MemoryStream();
      // A project whose metadata claims file format 99 is serialized in memory to stand for a file
      // newer than the program can read.
      new XmlSerializer(typeof(EcConfiguration.ECATConfiguration)).Serialize(stream, new EcConfiguration.ECATConfiguration
      {
        Metadata = new EcConfiguration.Metadata { FileFormatVersion = "99", ProgramBuild = "0" }
      });
      // The serializer leaves the stream at its end, so the position is reset before Load reads
      // it.
      stream.Position = 0;
      var notes = new List<KeyValuePair<SeldaLorCode, object[]>>();
      // The handler collects every core notification with its arguments, so the test can find the
      // version error after Load fails.
      using (EcAppInstance app = TestEnvironment.CreateApp(new ErrorHandler(notes)))
      {
        Assert.False(app.Configuration.Load(stream, "newer.ecc"));
        // A refused load must leave the configuration empty, with no partly read devices.
        Assert.Empty(app.Configuration.Devices);
      }

      // The main dialog tells a newer file (first number above the second) from an unreadable one.
      object[] args = Assert.Single(notes, n => n.Key == SeldaLorCode.EErrInCompatibleConfigFileVersion).Value;
      Assert.True((int)args[0] > (int)args[1]);
    }

    [Fact]
    public void EniExportWritesTheDeviceWithItsSlaves()
    {
      string file = TestEnvironment.TempFile("eni.xml");
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        Assert.True(device.GenerateEni(file));
      }

      // Element names come from the engine's hidden string table; the cyclic AL status read
      // expects one answer per slave.
      var eni = new XmlDocument();
      eni.Load(file);
      Assert.Equal(Localization.Messages.RootElement(), eni.DocumentElement.Name);
      Assert.NotNull(eni.DocumentElement[Localization.Messages.ConfigElement()]);
      Assert.Equal("2", eni.GetElementsByTagName(Localization.Messages.CommandCountElement())[0].InnerText);
    }

    [Fact]
    public void ExiExportHoldsEverySlaveWithIdentityAndAddress()
    {
      string file = TestEnvironment.TempFile("exi.xml");
      List<uint> addresses;
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        addresses = device.Slaves.Select(s => s.Address).ToList();
        Assert.True(EcExiFile.Generate(device, file));
      }

      var exi = new XmlDocument();
      exi.Load(file);
      XmlNodeList slaves = exi.SelectNodes("/*/Extension/PrivalixConfiguration/Slave/Info");
      // Slaves are compared in document order against the addresses read before export, so a
      // reordered or missing slave fails the test.
      Assert.Equal(addresses, slaves.Cast<XmlNode>().Select(n => uint.Parse(n["PhysAddr"].InnerText)));
      Assert.All(slaves.Cast<XmlNode>(), n => Assert.Equal(new[] { V, P, R },
        new[] { n["VendorId"], n["ProductCode"], n["RevisionNo"] }.Select(e => (uint)int.Parse(e.InnerText))));
    }

    [Fact]
    public void ClearErrorCountersZeroesTheCountersOfEverySlaveOnTheBus()
    {
      // The simulated bus is emptied first so only the two slaves added here are found by the
      // scan.
      EcBus.Clear();
      EcBus.AddSlave("TD1", V, P, R, 1001);
      EcBus.AddSlave("TD1", V, P, R, 1002);
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddLocalDevice(app);
        // The device must be connected and scanned before the slaves exist for the diagnostic
        // register helpers.
        Assert.True(device.Connect());
        Assert.True(device.Scan(true, false));
        List<EcSlaveDiagEscReg> escs = device.Slaves.Select(EcSlaveDiagEscReg.Create).ToList();
        Assert.Equal(2, escs.Count);
        foreach (EcSlaveDiagEscReg esc in escs)
        {
          // Nineteen bytes of 5 are written from register 0x300 on each slave, so the clear has
          // non-zero values to reset.
          Assert.True(esc.WriteEscRegister(0x300, Enumerable.Repeat((byte)5, 19).ToArray()));
        }

        Assert.True(device.ClearAllSlaveErrorCounters());

        foreach (EcSlaveDiagEscReg esc in escs)
        {
          byte[] counters;
          // The same 19 bytes are read back, and every one must now be zero.
          Assert.True(esc.ReadEscRegister(0x300, 19, out counters));
          Assert.All(counters, b => Assert.Equal(0, b));
        }
        device.Disconnect();
      }
      // Emptying the bus again keeps these two slaves out of later tests.
      EcBus.Clear();
    }

    [Fact]
    public void AppendedSlaveHangsOnTheChosenOutputPort()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        EcSlave parent = device.Slaves[0];
        Assert.True(parent.CanAppendSlaves());

        // As the slave select dialog: the new slave, then the first output port it fits.
        var newSlaves = new List<EcSlave> { EcSlave.CreateSlave(device, V, P, R, null) };
        // The first output port that fits the new slave is used, as the dialog does.
        EcSlave.SlavePort port = newSlaves[0].GetCompatibleOutputPortsWithConnector(parent).First();
        Assert.True(parent.AppendSlaves(newSlaves, port.Name, null, false));

        Assert.Equal(2, device.Slaves.Count);
        Assert.Same(newSlaves[0], device.GetConnectedSlave(parent, port.Name));
        // The appended slave must get an address of its own, not the parent's.
        Assert.NotEqual(parent.Address, newSlaves[0].Address);
      }
    }

    [Fact]
    public void RemovingAMiddleSlaveConnectsTheNextOneToItsParent()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        EcSlave first = device.Slaves[0], middle = device.Slaves[1], last = device.Slaves[2];

        Assert.True(device.CanRemoveSlaves(new List<EcSlave> { middle }));
        // Removing the middle slave must reconnect the last one to the first, closing the gap in
        // the chain.
        Assert.True(device.RemoveSlaves(new List<EcSlave> { middle }, EcSlave.SlavePort.PortName.EPortUndef, false));

        Assert.Equal(new[] { first, last }, device.Slaves);
        Assert.Same(first, last.GetParentSlave());
      }
    }

    // A dependency update with nothing pending sends a bare tree update; the suite's log unpacks
    // each notification with EcNotifier.GetAllNotifications (EcSuiteMain.UpdateOnTimer)
    [Fact]
    public void BareTreeUpdateIsKeptWhenItsNotificationsAreUnpacked()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 1);
        var sent = new List<GenericNotificationEventArgs>();
        device.GenericNotificationEvent += (s, e) => sent.Add(e);
        // With nothing pending, the update raises exactly one notification, and unpacking it must
        // still yield the tree update.
        device.UpdateDependencies();

        GenericNotificationEventArgs update = Assert.Single(sent);
        NotificationElem elem = Assert.Single(EcNotifier.GetAllNotifications(update.Code, update.Data));
        Assert.Equal(NotificationCode.EOnUpdateTree, elem.Code);
      }
    }

    [Fact]
    public void GroupKeepsItsSlavesTogether()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        var members = new List<EcSlave> { device.Slaves[0], device.Slaves[1] };

        // As the tree's "create group": sorted in bus order, created, then edited as the dialog does.
        Assert.True(device.GroupsData.CanCreate(members));
        // Members are put in bus order before Create, as the tree does.
        device.ProcessImage.SortSlavesInBusOrder(members);
        Assert.True(device.GroupsData.Create(members, true, true));
        EcDeviceCfgGroups.Group group = device.GroupsData.GetGroupBySlaves(members);
        // Setting a hot connect identification value and calling Update is what makes IsHcGroup
        // true for the group.
        group.HcIdentificationValue = 7;
        Assert.True(device.GroupsData.Update(group));

        Assert.Same(members[0], device.GroupsData.GetHeadSlaveOfGroup(group));
        Assert.True(device.GroupsData.IsHcGroup(group));
        // A slave belongs to one group at most, and a group is removed whole or not at all.
        Assert.False(device.GroupsData.CanCreate(new List<EcSlave> { members[1], device.Slaves[2] }));
        Assert.False(device.CanRemoveSlaves(new List<EcSlave> { members[1] }));
        Assert.False(device.RemoveSlaves(new List<EcSlave> { members[1] }, EcSlave.SlavePort.PortName.EPortUndef, false));
        // The failed removal leaves its reason on the tree: the rest of the group was not selected
        // with it.
        Assert.Equal(ETreeOpErrCode.EMissingGroupMembers, device.Tree.LastOpErrCode);

        Assert.True(device.GroupsData.Remove(group, true, false));
        Assert.Empty(device.GroupsData.Groups);
        // Once the group is gone, the former member can be removed on its own.
        Assert.True(device.CanRemoveSlaves(new List<EcSlave> { members[1] }));
      }
    }

    [Fact]
    public void RemovedGroupLeavesNoSyncUnitPairsInTheEni()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 2);
        var members = new List<EcSlave> { device.Slaves[0], device.Slaves[1] };
        // As the tree's "create group" and "remove group" (SlaveViewModel.RemoveGroup).
        Assert.True(device.GroupsData.Create(members, true, false));
        // Creating the group fills the cyclic task data with sync unit pairs, and removing the
        // group must clear them again.
        Assert.NotEmpty(device.EniDevice.CyclicTasksData.SyncUnitPairs);

        Assert.True(device.GroupsData.Remove(device.GroupsData.GetGroupBySlaves(members), true, false));
        Assert.Empty(device.EniDevice.CyclicTasksData.SyncUnitPairs);
      }
    }

    /// <summary>
    /// Engine notifications are ignored; core notifications are stored in order with their
    /// arguments in the list the test passes in.
    /// </summary>
    private class ErrorHandler : EcAppInstance.IErrorHandler
    {
      private readonly List<KeyValuePair<SeldaLorCode, object[]>> _notes;

      public ErrorHandler(List<KeyValuePair<SeldaLorCode, object[]>> notes)
      {
        _notes = notes;
      }

      public void HandleEniEngineNotification(EcEniEngine.EcEniEngineCode code, params object[] args)
      {
      }

      public void HandleCoreNotification(SeldaLorCode code, params object[] args)
      {
        _notes.Add(new KeyValuePair<SeldaLorCode, object[]>(code, args));
      }
    }
  }
}
