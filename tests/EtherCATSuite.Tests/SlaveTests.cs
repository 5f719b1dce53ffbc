using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using EcEniEngine;
using EcWrapperDotNet;
using EcViewModel.TreeVM;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Slave context-menu jobs, topology editing and the bus-mismatch analyser through the core calls
  /// 006's view models and dialogs make for them.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class SlaveTests
  {
    private const uint V = TestEnvironment.VendorId;
    private const uint P = TestEnvironment.ProductCode;
    private const uint R = TestEnvironment.RevisionNo;

    /// <summary>
    /// Writes the ENI to a fresh temp file and returns the text of the first element named by
    /// CommandCountElement. The tests compare it with the number of enabled slaves: "2" once one of
    /// three is disabled.
    /// </summary>
    private static string EniSlaveCount(EcDevice device)
    {
      string file = TestEnvironment.TempFile("eni.xml");
      Assert.True(device.GenerateEni(file));
      var eni = new XmlDocument();
      eni.Load(file);
      return eni.GetElementsByTagName(Localization.Messages.CommandCountElement())[0].InnerText;
    }

    // SlaveViewModel.DisableSlave, then EnableSlave (previous parent, first port connection)
    [Fact]
    public void DisabledSlaveLeavesTheBusAndComesBackToItsPlaceWhenEnabled()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        EcSlave first = device.Slaves[0], middle = device.Slaves[1], last = device.Slaves[2];
        var selected = new List<EcSlave> { middle };

        Assert.True(device.CanDisableSlaves(selected));
        // The selection is put into bus order before DisableSlaves, as the menu job does.
        device.ProcessImage.SortSlavesInBusOrder(selected);
        Assert.True(device.DisableSlaves(selected, false));
        Assert.True(middle.IsDisabled);
        // With the middle slave disabled, the last slave hangs on the first, so the line closes
        // over the gap.
        Assert.Same(first, last.GetParentSlave());
        Assert.Equal("2", EniSlaveCount(device));

        Assert.True(device.CanEnableSlaves(selected));
        EcTreeDevice parent;
        EcSlave.SlavePort.PortName parentPort;
        // This is the parent the selection had before it was disabled. Enabling reconnects it
        // there, not at the end of the line.
        Assert.True(device.Tree.GetPreviousParent(device, selected, out parent, out parentPort));
        Assert.Same(first, parent);
        // Takes the first offered connection. An empty OutputPorts list means nothing is
        // re-attached behind the selection; that case is passed as a null slave and EPortUndef.
        EcTree.PortConnection conn = device.GetPossiblePortConnections(parent, selected).First();
        EcTree.Port output = conn.OutputPorts.FirstOrDefault();
        Assert.True(device.EnableSlaves(selected, parent, conn.InputPort.PortName, output?.Slave,
          output != null ? output.PortName : EcSlave.SlavePort.PortName.EPortUndef));

        Assert.False(middle.IsDisabled);
        // Back in its old place: first → middle → last.
        Assert.Same(first, middle.GetParentSlave());
        Assert.Same(middle, last.GetParentSlave());
        Assert.Equal("3", EniSlaveCount(device));
      }
    }

    [Fact]
    public void OnlyEnabledSlavesAreDisabledAndAGroupOnlyWhole()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        var members = new List<EcSlave> { device.Slaves[1], device.Slaves[2] };
        // The second and third slaves form one group; the checks below expect disabling to act on
        // the group only as a whole.
        Assert.True(device.GroupsData.Create(members, true, true));

        // Nothing in the group is disabled yet, so enabling is refused.
        Assert.False(device.CanEnableSlaves(members));
        // Disabling one member alone fails and leaves it enabled.
        Assert.False(device.DisableSlaves(new List<EcSlave> { members[0] }, false));
        Assert.False(members[0].IsDisabled);

        Assert.True(device.DisableSlaves(members, false));
        Assert.True(members.All(s => s.IsDisabled));
        // An already disabled selection cannot be disabled again, and a single member cannot be
        // enabled on its own.
        Assert.False(device.CanDisableSlaves(members));
        Assert.False(device.CanEnableSlaves(new List<EcSlave> { members[1] }));
      }
    }

    // SlaveViewModel.ResetEsiData (here a scanned slave whose description was missing gets it)
    // and ChangeSlave (ChangeSlaveDialogViewModel offers the other revisions of the ESI cache)
    [Fact]
    public void UnknownSlaveIsResetToItsNewDescriptionAndASlaveIsChangedToThatRevision()
    {
      string esi = Path.Combine(TestEnvironment.FileIo.EsiPath, "SlaveTestsRevision.xml");
      // EcBus is process-wide, so it is cleared here and again in finally, leaving other tests an
      // empty bus.
      EcBus.Clear();
      EcBus.AddSlave("Slave1", V, P, R, 1001);
      // Only this slave has revision R + 1, which the ESI cache does not hold yet, so the scan
      // leaves its description invalid.
      EcBus.AddSlave("Slave2", V, P, R + 1, 1002);
      EcBus.AddSlave("Slave3", V, P, R, 1003);
      try
      {
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          EcDevice device = TestEnvironment.AddLocalDevice(app);
          Assert.True(device.Connect());
          Assert.True(device.Scan(true, false));
          device.Disconnect();
          EcSlave unknown = device.Slaves[1];
          Assert.False(unknown.EniSlave.IsEsiInfoValid);

          // Adds a second ESI file with revision R + 1 by replacing every "#x00000001" with
          // "#x00000002". The cache is then rebuilt so the reload can find it.
          File.WriteAllText(esi, TestEnvironment.EsiFile().Replace("#x" + R.ToString("X8"), "#x" + (R + 1).ToString("X8")));
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);

          // Reset ESI data
          var reset = new List<EcSlave> { unknown };
          Assert.True(reset.All(s => s.CanReloadEsiData()));
          foreach (EcSlave s in reset)
          {
            s.ReloadEsiData(false);
          }
          device.UpdateDependencies(false);
          // Read again from the list after UpdateDependencies. UniqueId and Address must be the
          // ones the unknown slave had.
          EcSlave known = device.Slaves[1];
          Assert.True(known.EniSlave.IsEsiInfoValid);
          Assert.Equal(new object[] { unknown.UniqueId, unknown.Address }, new object[] { known.UniqueId, known.Address });

          // Change slave
          EcSlave slave = device.Slaves[2];
          slave.Name = "Changed";
          var kept = new object[] { slave.UniqueId, slave.Name, slave.Address };
          // GetDevices now returns both revisions. Exactly one may differ from the slave's
          // revision R, or Single throws.
          EcEsiManager.Device other = Assert.Single(app.EsiManager.GetDevices(V, P, null), d => d.RevisionNo != slave.RevisionNo);
          Assert.True(device.CanChangeSlave(slave, other.RevisionNo, other.Id));
          Assert.True(device.ChangeSlave(slave, other.RevisionNo, other.Id, false));

          EcSlave changed = device.Slaves[2];
          Assert.Equal(R + 1, changed.RevisionNo);
          Assert.True(changed.EniSlave.IsEsiInfoValid);
          // ChangeSlave keeps UniqueId, the user-set name and the address; only the revision
          // changes.
          Assert.Equal(kept, new object[] { changed.UniqueId, changed.Name, changed.Address });
        }
      }
      finally
      {
        // Clears the bus, removes the extra ESI file and rebuilds the cache, so later tests again
        // see only the one test device.
        EcBus.Clear();
        File.Delete(esi);
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        }
      }
    }

    // SlaveViewModel.CopySlave of two selected slaves (EcClipboard.SetGlobalData: the data goes
    // through the system clipboard's BinaryFormatter), then PasteSlave (GetGlobalData) on the last one
    [Fact]
    public void TwoCopiedSlavesPassTheClipboardFormatterAndArePastedAsNewSlaves()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        EcSlave target = device.Slaves[2];
        var selected = new List<EcSlave> { device.Slaves[0], device.Slaves[1] };
        Assert.True(target.CanCopySlaves(selected));
        // When ExtractSubTree yields null, a tree of single slaves is built instead, as the copy
        // job does.
        EcTree copiedTree = device.Tree.ExtractSubTree(selected) ?? EcTree.BuildSubTreeOfSingleSlaves(selected);
        var stream = new MemoryStream();
        // The whole configuration travels with the clipboard data, so pasting can find the slaves
        // by UniqueId in a read-only copy.
        Assert.True(app.Configuration.Save(stream, true));
        var copied = new SlaveViewModel.EcClipboard.GlobalData
        {
          Device = app.Configuration.Devices.IndexOf(device),
          InputPortType = (uint)selected[0].EniSlave.GetInputPortType(),
          UniqueIds = selected.Select(s => s.UniqueId).ToArray(),
          SubTree = copiedTree.Serialize() as List<EcTree.ConfigEntry>,
          ConfigFile = stream.ToArray()
        };
        // The round trip makes BinaryFormatter handle GlobalData and everything in it; a member it
        // cannot serialize would throw here.
        var formatter = new BinaryFormatter();
        var clipboard = new MemoryStream();
        formatter.Serialize(clipboard, copied);
        clipboard.Position = 0;
        var data = (SlaveViewModel.EcClipboard.GlobalData)formatter.Deserialize(clipboard);

        EcConfiguration cfg = app.Configuration.LoadConfigurationForRead(data.ConfigFile, false);
        EcDevice source = cfg.Devices[data.Device];
        // First throws if a copied UniqueId is not in the loaded copy.
        List<EcSlave> slaves = data.UniqueIds.Select(id => source.Slaves.First(s => s.UniqueId == id)).ToList();
        var subTree = new EcTree();
        // The sub-tree's entries are resolved against the source device and its children.
        subTree.Deserialize(data.SubTree, new List<EcTreeDevice> { source }.Concat(source.Children).ToList());
        EcTree.PortConnection conn = device.GetPossiblePortConnections(target, slaves, subTree).First();
        EcTree.Port output = conn.OutputPorts.FirstOrDefault();
        Assert.True(target.CopySlaves(slaves, subTree, conn.InputPort.PortName, output?.Slave,
          output != null ? output.PortName : EcSlave.SlavePort.PortName.EPortUndef));

        // Three slaves plus two pasted gives 5.
        Assert.Equal(5, device.Slaves.Count);
        EcSlave first = device.Slaves.Single(s => s.GetParentSlave() == target);
        EcSlave second = device.Slaves.Single(s => s.GetParentSlave() == first);
        // The pasted slaves get new UniqueIds, so all five are distinct.
        Assert.Equal(5, device.Slaves.Select(s => s.UniqueId).Distinct().Count());
        Assert.Equal(new[] { V, P, R }, new[] { second.VendorId, second.ProductCode, second.RevisionNo });
      }
    }

    // EditTopologyDialogViewModel.Move (the last slave to the master's port), then disposing
    // without OK restores the topology the dialog started with
    [Fact]
    public void SlaveMovedToTheMastersPortTakesTheLineAndCancelRestoresIt()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 3);
        EcSlave first = device.Slaves[0], middle = device.Slaves[1], last = device.Slaves[2];
        // This clone is the topology the dialog starts with; cancelling puts it back.
        var original = (EcTree)device.Tree.Clone();
        EcSlave master = device.GetRootSlave();

        EcTree.PortConnection conn = device.GetPossiblePortConnections(master, new List<EcSlave> { last }).First();
        EcTree.Port output = conn.OutputPorts.FirstOrDefault();
        Assert.True(master.CutSlaves(new List<EcSlave> { last }, conn.InputPort.PortName, output?.Slave,
          output != null ? output.PortName : EcSlave.SlavePort.PortName.EPortUndef));

        // After the cut the line runs master → last → first → middle.
        Assert.True(last.GetParentSlave().IsRootSlave);
        Assert.Same(last, first.GetParentSlave());
        Assert.Same(first, middle.GetParentSlave());

        // Closing without OK restores the clone. UpdateDependencies follows so the parent links
        // reflect the restored tree.
        device.Tree = original;
        device.UpdateDependencies(false);
        Assert.True(first.GetParentSlave().IsRootSlave);
        Assert.Same(middle, last.GetParentSlave());
      }
    }

    /// <summary>
    /// The configuration of the two slaves in the form the wrapper stand-in reads an ENI (plain
    /// element names; the program's own ENI writer uses the names of its hidden string table).
    /// </summary>
    private static string StandInEni()
    {
      // Both slaves have the bus slaves' identity, with PhysAddr 1001 and 1002 as given to
      // EcBus.AddSlave.
      string slave = "<Slave><Info><Name>TD1</Name><PhysAddr>{0}</PhysAddr><VendorId>" + V + "</VendorId><ProductCode>" + P +
                     "</ProductCode><RevisionNo>" + R + "</RevisionNo></Info></Slave>";
      return "<EtherCATConfig><Config>" + string.Format(slave, 1001) + string.Format(slave, 1002) + "</Config></EtherCATConfig>";
    }

    // DeviceViewModel.ShowMasterDiff (MasterDiffDialogViewModel: EcMismatchAnalyzer.Create)
    // after a scan of a bus that differs from the configured one
    [Fact]
    public void MismatchAnalyserMarksTheBusSlaveThatDiffersFromTheConfiguration()
    {
      EcBus.Clear();
      EcBus.AddSlave("Slave1", V, P, R, 1001);
      EcBus.AddSlave("Slave2", V, P, R, 1002);
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddLocalDevice(app);
        try
        {
          Assert.True(device.Connect());
          Assert.True(device.Scan(true, false));
          using (var eni = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(StandInEni())))
          {
            Assert.True(device.ConfigureMaster(eni, false));
          }
          // A scan against the configured slaves; identical identities give no mismatch.
          Assert.True(device.Scan(false, false));
          Assert.False(device.IsBusMisMatch);

          // The product code becomes 0x00010001 + 0x300 = 0x00010301, so the second bus slave no
          // longer matches its configured slave.
          EcBus.Slaves[1].ProductCode = P + 0x300;
          Assert.True(device.Scan(true, false));
          Assert.True(device.IsBusMisMatch);

          EcMismatchAnalyzer.Item[] items = EcMismatchAnalyzer.Create(device, app.Configuration);
          // There is one item per slave, and only the second is marked different.
          Assert.Equal(new[] { false, true }, items.Select(i => i.Different));
          Assert.NotEqual(items[1].CfgSlave, items[1].BusSlave);
        }
        finally
        {
          // Runs even after a failed assertion, so no connected master or bus slaves are left for
          // other tests.
          device.Disconnect();
          EcBus.Clear();
        }
      }
    }
  }
}
