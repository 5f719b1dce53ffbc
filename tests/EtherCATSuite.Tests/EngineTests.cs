/*
 * Tests the ENI engine through its public and internal calls: slaves built from ESI identities,
 * ENI and EEPROM output, ESI, network and GSD input, and the licence restriction check. Most tests
 * open an app with TestEnvironment.CreateApp in a using block, so it is disposed at the end of
 * each test. Tests that write an ESI file into the shared ESI folder rebuild the catalogue after
 * writing it and again after deleting it, so later tests see only the folder's own devices.
 * Internal types are reached by reflection on the core assembly by name, so renaming them breaks
 * these tests only at run time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using EcEniEngine;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// xUnit runs the tests of one collection one at a time, which these tests need because they
  /// share the ESI folder and the app's global state.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class EngineTests
  {
    /// <summary>
    /// The identity of the device in the test ESI file; other tests derive unused product codes
    /// from P by adding an offset.
    /// </summary>
    private const uint V = TestEnvironment.VendorId;
    private const uint P = TestEnvironment.ProductCode;
    private const uint R = TestEnvironment.RevisionNo;

    [Fact]
    public void CompressedEniThatIsNotWellFormedGivesNoSlaves()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        // Disposing the GZipStream flushes its last compressed block and closes this stream;
        // ToArray still works on a closed MemoryStream, so it is called only after the using block
        // ends.
        var compressed = new MemoryStream();
        using (var zip = new System.IO.Compression.GZipStream(compressed, System.IO.Compression.CompressionMode.Compress))
        {
          // The root and Config elements are never closed, so the XML is not well-formed.
          byte[] xml = System.Text.Encoding.UTF8.GetBytes("<EtherCATConfig><Config>");
          zip.Write(xml, 0, xml.Length);
        }
        System.Reflection.Assembly core = typeof(EcAppInstance).Assembly;
        // The session gets two null constructor arguments; the test expects the serializer to
        // return null for the bad input, because an exception would fail the Invoke.
        object session = Activator.CreateInstance(core.GetType("App.Engine.CoreSession"), new object[] { null, null });
        Assert.Null(core.GetType("App.Engine.EniXmlSerializer").GetMethod("ReadSlavesFromBytes").Invoke(null, new[] { session, compressed.ToArray() }));
      }
    }

    [Fact]
    public void EsiDeviceBecomesASlaveThatTheEniHolds()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcEniFile engine = app.EniFile;
        // The identity is looked up in the ESI catalogue; a match fills the slave's ESI data and
        // sets IsEsiInfoValid.
        EcEniSlave slave = engine.CreateEsiSlave(V, P, R);
        Assert.True(slave.IsEsiInfoValid);
        Assert.Equal(new[] { V, P, R }, new[] { slave.VendorId, slave.ProductCode, slave.RevisionNo });
        Assert.True(engine.Device.AddSlave(slave));
        Assert.Same(slave, Assert.Single(engine.Device.Slaves));

        var eni = new MemoryStream();
        Assert.True(engine.Device.GenerateEni(eni));
        // GenerateEni leaves the stream at its end, and XmlDocument.Load reads from the current
        // position, so the position is reset first.
        eni.Position = 0;
        var doc = new XmlDocument();
        doc.Load(eni);
        Assert.Equal(Localization.Messages.RootElement(), doc.DocumentElement.Name);
        // the cyclic AL status read expects the one slave's answer
        Assert.Equal("1", doc.GetElementsByTagName(Localization.Messages.CommandCountElement())[0].InnerText);

        // a device missing from the ESI files gives a placeholder without ESI data
        EcEniSlave missing = engine.CreateEsiSlave(V, P + 1, R);
        // P + 1 is absent from the catalogue, yet a slave still comes back with the requested
        // identity.
        Assert.False(missing.IsEsiInfoValid);
        Assert.Equal(new[] { V, P + 1, R }, new[] { missing.VendorId, missing.ProductCode, missing.RevisionNo });
      }
    }

    // MainDialogViewModel.GenerateEepromFile writes EcEsiToEeprom.CreateFromSlave of the
    // selected slave
    [Fact]
    public void EepromFileOfAnEsiDeviceWithEepromCarriesItsConfigDataAndCategories()
    {
      // The offset 0x300 gives a product code that no other device in the test ESI folder uses.
      uint product = P + 0x300;
      string target = Path.Combine(TestEnvironment.FileIo.EsiPath, "EngineTestsEeprom.xml");
      // Both replacements rely on the exact text of the test ESI: the product code as "#x" plus
      // eight hex digits, and "</GroupType>" followed by a newline.
      File.WriteAllText(target, TestEnvironment.EsiFile()
        .Replace("#x" + P.ToString("X8"), "#x" + product.ToString("X8"))
        .Replace("</GroupType>\n", "</GroupType>\n<Eeprom><ByteSize>1024</ByteSize><ConfigData>0C0E33446400</ConfigData>" +
                 "<BootStrap>0010F400F411F400</BootStrap><Category><CatNo>30</CatNo><Data>0102030405</Data></Category>" +
                 "<Category><CatNo>41</CatNo><DataUint>4660</DataUint></Category></Eeprom>\n"));
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        try
        {
          // The catalogue is rebuilt so it holds the device from the file just written.
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
          EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 0);
          EcSlave slave = device.CreateSlave(V, product, R);
          Assert.True(device.AppendSlave(slave, false));
          string file = TestEnvironment.TempFile(slave.Name + ".bin");
          File.WriteAllBytes(file, EcEsiToEeprom.CreateFromSlave(slave.EniSlave));
          byte[] eeprom = File.ReadAllBytes(file);

          // Slave information interface: size from ByteSize (size word 0x3E in KBit - 1), the
          // configuration area from word 0, the bootstrap mailbox from word 0x14, the categories
          // from word 0x40 (type, length in words, data) ended by 0xFFFF.
          Assert.Equal(1024, eeprom.Length);
          // ByteSize 1024 is 8192 bits, which is 8 KBit; minus one gives 7. Word 0x3E lies at byte
          // 0x3E * 2 = 0x7C.
          Assert.Equal(7, BitConverter.ToUInt16(eeprom, 0x7C));
          Assert.Equal(new byte[] { 0x0C, 0x0E, 0x33, 0x44, 0x64, 0x00 }, eeprom.Take(6));
          // Word 0x14 is byte 0x28.
          Assert.Equal(new byte[] { 0x00, 0x10, 0xF4, 0x00, 0xF4, 0x11, 0xF4, 0x00 }, eeprom.Skip(0x28).Take(8));
          // Category 30 carries 5 data bytes, padded to 3 little-endian words: 01 02 reads as
          // 0x0201, 03 04 as 0x0403, and 05 with a zero pad as 0x0005. Category 41 carries one
          // word, 4660. 0xFFFF ends the list.
          Assert.Equal(new ushort[] { 30, 3, 0x0201, 0x0403, 0x0005, 41, 1, 4660, 0xFFFF },
            Enumerable.Range(0, 9).Select(i => BitConverter.ToUInt16(eeprom, 0x80 + i * 2)));
        }
        finally
        {
          // Deleting the file and rebuilding the catalogue keeps the extra device out of later
          // tests.
          File.Delete(target);
          app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        }
      }
    }

    // The ESI import (EsiXsdConverter.LoadBytes and BuildSlaves, as EcEsiToEeprom reads a slave's
    // ESI file) keeps a slot that names no module class or ident.
    [Fact]
    public void EsiImportKeepsASlotWithoutModules()
    {
      string esi = TestEnvironment.EsiFile().Replace("</GroupType>\n", "</GroupType>\n<Slots><Slot><Name>Free</Name></Slot></Slots>\n");
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        // The true argument lets Activator use a non-public constructor.
        object converter = Activator.CreateInstance(typeof(EcAppInstance).Assembly.GetType("EniImport.EsiXsdConverter"), true);
        Assert.True((bool)converter.GetType().GetMethod("LoadBytes").Invoke(converter, new object[] { System.Text.Encoding.UTF8.GetBytes(esi), false }));
        var slaves = (EcEniEngine.Xml.Esi.EcEsiConfigSlave[])converter.GetType().GetMethod("BuildSlaves").Invoke(converter, new object[] { app.EniFile.Device.EsiDevice });
        // The nested Single calls also check that exactly one slave and exactly one slot came out.
        Assert.Equal("Free", Assert.Single(Assert.Single(slaves).Information.Slots.Items).Name);
      }
    }

    // A PROFIBUS slave under the EL6731 gateway: EcGatewayEl6731BaseSlave.LoadCatalogData reads the
    // GSD file, makes the catalog modules and takes the slave's parameter data, each module its own
    [Fact]
    public void GsdUserParametersGiveTheParameterDataOfTheSlaveAndOfItsModules()
    {
      // The slave-level parameter 1 is a single bit at bit 2, default 1, with texts "Off"/"On";
      // Ext_User_Prm_Data_Ref(3) puts it at byte offset 3. Module "8 DI" references parameter 2 at
      // offset 1 with default 3. Parameter 2 is defined after the modules, so references must
      // resolve after the whole file is parsed. Module "8 DO" has no parameters.
      string gsd = "#Profibus_DP\r\nIdent_Number = 0x1234\r\n" +
                   "PrmText = 1\r\nText(0) = \"Off\"\r\nText(1) = \"On\"\r\nEndPrmText\r\n" +
                   "ExtUserPrmData = 1 \"Diagnosis\"\r\nBit(2) 1 0-1\r\nPrm_Text_Ref = 1\r\nEndExtUserPrmData\r\n" +
                   "Ext_User_Prm_Data_Const(0) = 0x00, 0x00, 0x00\r\nExt_User_Prm_Data_Ref(3) = 1\r\n" +
                   "Module = \"8 DI\" 0x10\r\n7\r\nExt_User_Prm_Data_Const(0) = 0x00, 0x00\r\nExt_User_Prm_Data_Ref(1) = 2 ; filter\r\nEndModule\r\n" +
                   "Module = \"8 DO\" 0x20\r\nEndModule\r\n" +
                   "ExtUserPrmData = 2 \"Filter time\"\r\nUnsigned8 3 0-10\r\nEndExtUserPrmData\r\n";
      EcGsdFile gsdFile;
      string error;
      // The parser's error text serves as the assert message when parsing fails.
      Assert.True(EcGsdFile.Parse(System.Text.Encoding.ASCII.GetBytes(gsd), out gsdFile, out error), error);
      var modules = gsdFile.Modules.Select(m => new EcEniGatewayEl6731BaseSlave.El6731SlaveModule { Id = m.ModuleReference, Name = m.Name, Config = m.Config }).ToList();
      // Catalog order follows the GSD module order, so catalog[0] is "8 DI" and catalog[1] is "8
      // DO".
      var catalog = EcEniGatewayEl6731Base.CreateCatalogModulesOfSlave("Slave", modules).Cast<EcEniGatewayEl6731Base.El6731CatalogDevice>().ToList();

      EcEniGatewayEl6731BaseSlave.El6731SlavePrmData slavePrm = Assert.Single(EcEniGatewayEl6731Base.GetPrmDataOfSlave(gsdFile));
      Assert.Equal(new object[] { 1u, "Diagnosis", "Bit", "1", 2u, 3u, 1u, 0u }, new object[] { slavePrm.Id, slavePrm.Name, slavePrm.Type, slavePrm.Value, slavePrm.BitStart, slavePrm.Offset, slavePrm.TextRef, slavePrm.Position });
      // EnumValues is keyed by value text, so the default "1" maps through Text(1) to "On".
      Assert.Equal("On", slavePrm.EnumValues[slavePrm.Value]);
      EcEniGatewayEl6731BaseSlave.El6731SlavePrmData modulePrm = Assert.Single(EcEniGatewayEl6731Base.GetPrmDataOfModule(gsdFile, catalog[0]));
      Assert.Equal(new object[] { 2u, "Filter time", "Unsigned8", "3", 0u, 1u }, new object[] { modulePrm.Id, modulePrm.Name, modulePrm.Type, modulePrm.Value, modulePrm.BitStart, modulePrm.Offset });
      Assert.Empty(EcEniGatewayEl6731Base.GetPrmDataOfModule(gsdFile, catalog[1]));
    }

    // SlaveSelectDialogViewModel lists the catalogue's devices with no port filters
    [Fact]
    public void DeviceSearchWithoutPortFiltersFindsTheEsiDevice()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        // The two null arguments leave out the port filters.
        Assert.Contains(app.EsiManager.GetDevicesBySearchCriterion(V, false, null, null), d => d.ProductCode == P);
      }
    }

    // DeviceViewModel's ENI import (EcDevice.ImportEni) of a network file whose slave has no
    // identification: the slave is processed anyway (ProcessSlavesWithValidEsiInfo, on by default)
    // and left out for its missing port physics, instead of failing the whole import
    [Fact]
    public void NetworkSlaveWithoutIdentificationDoesNotFailTheImport()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 0);
        string file = TestEnvironment.TempFile("network.xml");
        // Four nested elements named from Localization.Messages; the empty innermost element gives
        // a slave with no identification.
        File.WriteAllText(file, "<" + Localization.Messages.Qm() + "><" + Localization.Messages.LP() + "><" + Localization.Messages.HR() + "><" +
          Localization.Messages.Lo() + "/></" + Localization.Messages.HR() + "></" + Localization.Messages.LP() + "></" + Localization.Messages.Qm() + ">");
        Assert.True(device.ImportEni(file));
        // ImportEni still reports success even though no slave was added.
        Assert.Empty(device.Slaves);
      }
    }

    [Fact]
    public void LicenceCheckRefuses()
    {
      // The start (MainDialogViewModel.CheckRestrictionsGracefully) needs a restricted licence; a
      // limited one would hand out frame and key data.
      object data;
      EcEniEngineApp.Restriction.EStatus status = EcEniEngineApp.CheckRestrictions((uint?)null, out data);
      Assert.NotEqual(EcEniEngineApp.Restriction.EStatus.eRestricted, status);
      Assert.NotEqual(EcEniEngineApp.Restriction.EStatus.ELimited, status);
      // "as" gives null both for a null result and for a different type, so the assert passes for
      // null, a non-dictionary or an empty dictionary.
      var restrictions = data as Dictionary<string, string>;
      Assert.False(restrictions != null && restrictions.Any());
    }
  }
}
