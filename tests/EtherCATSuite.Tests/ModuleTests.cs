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
  /// Module jobs of a modular device (MDP): the core calls 006's MdpSlotViewModel makes for
  /// append, remove, cut/copy and paste of a module.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class ModuleTests : IDisposable
  {
    private const uint P = 0x00020001;

    private readonly string esi = Path.Combine(TestEnvironment.FileIo.EsiPath, "ModuleTestsVendor.xml");
    private readonly string moduleFile = Path.Combine(TestEnvironment.FileIo.EsiPath, "ModuleTestsModules.xml");

    public ModuleTests()
    {
      WriteModularEsi();
    }

    public void Dispose()
    {
      File.Delete(esi);
      File.Delete(moduleFile);
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        app.EsiManager.BuildCache(app.EniFile.LanguageTag);
      }
    }

    /// <summary>
    /// A modular device in the form the engine reads it: its slots (Filters, Section.FromXml: two
    /// slots taking group A, one taking group B) in the device, and its modules in the module file
    /// it names (SlotDefinitionList.Load from the module section of that file).
    /// </summary>
    private void WriteModularEsi()
    {
      Func<string, uint, string, string> grid = (name, count, key) =>
        "          <" + Messages.GridPath() + " " + Messages.GridQuantityAttribute() + "=\"" + count + "\"><" + Messages.Cb() + ">" + name +
        "</" + Messages.Cb() + "><" + Messages.GridCellElement() + " " + Messages.GridKeyAttribute() + "=\"" + key + "\">" + key +
        "</" + Messages.GridCellElement() + "></" + Messages.GridPath() + ">\n";
      Func<uint, string, string, string> module = (id, key, name) =>
        "    <" + Messages.SlotElement() + " " + Messages.SlotIdAttribute() + "=\"" + id + "\" " + Messages.SlotGroupAttribute() + "=\"" + key +
        "\"><" + Messages.Cb() + ">" + name + "</" + Messages.Cb() + "><" + Messages.SlotTitleElement() + ">" + name + "</" +
        Messages.SlotTitleElement() + "></" + Messages.SlotElement() + ">\n";
      File.WriteAllText(moduleFile,
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Modules>\n  <" + Messages.ModuleSectionName() + ">\n" +
        module(101, "A", "ModA") + module(102, "B", "ModB") +
        "  </" + Messages.ModuleSectionName() + ">\n</Modules>\n");
      string device =
        "        <" + Messages.XPathFilters() + ">\n" + grid("SlotA", 2, "A") + grid("SlotB", 1, "B") + "        </" + Messages.XPathFilters() + ">\n" +
        "        <" + Messages.ExtensionNodeXPath() + "><" + Messages.ModuleFileXPath() + ">ModuleTestsModules.xml</" +
        Messages.ModuleFileXPath() + "></" + Messages.ExtensionNodeXPath() + ">\n" +
        "      </Device>\n";
      string p = "#x" + TestEnvironment.ProductCode.ToString("X8");
      File.WriteAllText(esi, TestEnvironment.EsiFile().Replace(p, "#x" + P.ToString("X8")).Replace("      </Device>\n", device));
    }

    private static EcGatewayMdp AddModularSlave(EcAppInstance app)
    {
      app.EsiManager.BuildCache(app.EniFile.LanguageTag);
      EcDevice device = app.Configuration.CreateDevice(null);
      app.Configuration.AddDevice(device);
      EcSlave slave = device.CreateSlave(TestEnvironment.VendorId, P, TestEnvironment.RevisionNo);
      Assert.True(device.AppendSlave(slave, false));
      return (EcGatewayMdp)slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP);
    }

    private static string ModuleList(EcGatewayMdp gateway)
    {
      return string.Join(",", gateway.SlotModulePairs.Select(p => p.Slot.Nr + ":" + p.ModuleEntry.ModuleName));
    }

    /// <summary>
    /// The slave's gateway in the project saved and loaded for reading (as the global clipboard
    /// of MdpSlotViewModel.EcClipboard keeps and reads it).
    /// </summary>
    private static EcGatewayMdp SavedGateway(EcAppInstance app, EcSlave slave)
    {
      var saved = new MemoryStream();
      Assert.True(app.Configuration.Save(saved, true));
      EcConfiguration loaded = app.Configuration.LoadConfigurationForRead(saved.ToArray(), false);
      return (EcGatewayMdp)loaded.Devices[0].Slaves.Single(s => s.UniqueId == slave.UniqueId).Gateways.GetByType(EcEniGateway.EGatewayType.MDP);
    }

    private static void AssertModules(string expected, EcAppInstance app, EcGatewayMdp gateway)
    {
      Assert.Equal(expected, ModuleList(gateway));
      Assert.Equal(expected, ModuleList(SavedGateway(app, gateway.Slave)));
    }

    // MdpSlotViewModel.Append (the module chosen in the slave select dialog; an occupied slot
    // appends into the next one), Remove (direct mapping while a slot follows), Copy (global
    // clipboard: the saved project) and Paste (that project loaded for reading, its slot copied
    // into the slot after the one pasted on)
    [Fact]
    public void ModuleIsAppendedRemovedAndCopiedIntoTheNextSlot()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcGatewayMdp gateway = AddModularSlave(app);
        Assert.True(gateway.Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp));
        Assert.Equal(new uint[] { 1, 2, 3 }, gateway.Slots.Select(s => s.Nr));
        EcGatewayMdp.Slot first = gateway.Slots[0], second = gateway.Slots[1];

        Assert.True(gateway.ApplySlot(first, gateway.FindModuleEntry(101), false));
        Assert.True(first.IsModuleAssigned);
        AssertModules("1:ModA", app, gateway);
        EcGatewayMdp copied = SavedGateway(app, gateway.Slave);

        Assert.True(gateway.ClearSlot(first, true));
        Assert.False(first.IsModuleAssigned);
        AssertModules("", app, gateway);

        Assert.True(gateway.CopyModule(copied.FindSlot(first.Nr), second));
        AssertModules("2:ModA", app, gateway);
      }
    }

    // The slave select dialog (MDP mode) offers a slot only the modules of the groups it takes.
    [Fact]
    public void SlotTakesOnlyTheModulesOfItsGroups()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcGatewayMdp gateway = AddModularSlave(app);
        var entries = gateway.Modules.SelectMany(m => m.ModuleEntries).OfType<EcGatewayMdp.ModuleEntry>().ToList();
        Assert.Equal(new[] { "ModA", "ModA", "ModB" },
          gateway.Slots.Select(s => string.Join(",", entries.Where(e => gateway.IsModuleAllowed(s, e)).Select(e => e.ModuleName))));
      }
    }
  }
}
