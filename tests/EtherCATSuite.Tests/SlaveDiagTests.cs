using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EcWrapperDotNet;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Slave diagnosis screens through the core objects their view models create (EcSlaveDiagCoe,
  /// EcSlaveDiagEeprom, EcSlaveDiagEscReg, EcSlave state), on the wrapper stand-in's in-memory bus
  /// (EcBus) of two slaves; the first has a CoE object dictionary.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class SlaveDiagTests : BusTestBase
  {
    public SlaveDiagTests()
    {
      // identity object 0x1018 (sub-indices 0 to 2) and a writable UINT 0x2000:01
      AddObject(0x1018, 9, Entry(0, 5, 8, 0x07, (byte)2), Entry(1, 7, 32, 0x07, BitConverter.GetBytes(TestEnvironment.VendorId)),
        Entry(2, 7, 32, 0x07, BitConverter.GetBytes(TestEnvironment.ProductCode)));
      AddObject(0x2000, 9, Entry(0, 5, 8, 0x07, (byte)1), Entry(1, 6, 16, 0x3F, 0, 0));
    }

    private static EcBusEntry Entry(byte subIndex, ushort dataType, ushort bitLength, byte access, params byte[] value)
    {
      return new EcBusEntry { SubIndex = subIndex, DataType = dataType, BitLength = bitLength, Access = access, Value = value };
    }

    private void AddObject(ushort index, byte objectCode, params EcBusEntry[] entries)
    {
      var obj = new EcBusObject { Index = index, ObjectCode = objectCode, Name = index.ToString("X4") };
      foreach (EcBusEntry entry in entries)
      {
        obj.Entries[entry.SubIndex] = entry;
      }
      _busSlave.Objects[index] = obj;
    }

    /// <summary>
    /// DeviceViewModel.Connect and Configure with its PreOp configuration of the slaves found and
    /// the read-back scan; then the master in OP.
    /// </summary>
    private EcSlave ConnectAndConfigure()
    {
      Assert.True(_device.Connect());
      Assert.True(_device.Scan(true, false));
      Assert.True(_device.ConfigureMaster(true));
      Assert.True(_device.Scan(false, true));
      Assert.True(_device.SetMasterState(EcEtherCatState.EOp));
      return _device.Slaves.First(s => s.Address == _busSlave.StationAddress);
    }

    /// <summary>The screens' text of raw bytes (the type names they are given are hidden names).</summary>
    private static string Bytes(params byte[] data)
    {
      return EcEniEngine.EcTypeConverter.ConvertByteArrayToString(data);
    }

    [Fact]
    public void CoeObjectDictionary_IsReadFromTheSlaveWithTheSubIndexCountOfEachObject()
    {
      EcSlave slave = ConnectAndConfigure();

      // the SDO-info page (CoeOdViewModel.OnActivation) and EcSlaveCfgSimulator.GenerateOnlineOd
      // (simulator screen, load online OD) read the object list; the simulator then exports it
      EcSlaveDiagCoe diagCoe = EcSlaveDiagCoe.Create(slave);
      Assert.True(diagCoe.ReadOdEnties(false, false, false));
      Assert.Equal(new ushort[] { 0x1018, 0x2000 }, diagCoe.OdIndices);
      Assert.Equal((byte)2, diagCoe.OdSubIndexCounts[0x1018]);
      Assert.Equal((byte)1, diagCoe.OdSubIndexCounts[0x2000]);

      var stream = new MemoryStream();
      Assert.True(diagCoe.ExportOd(stream, true));
      stream.Position = 0;
      Assert.Equal(new[] { "#x1018", "#x2000" }, XDocument.Load(stream).Descendants("Index").Select(e => e.Value));
    }

    [Fact]
    public void MasterObjectDictionary_IsReadFromTheMasterAsItsCoePageReadsIt()
    {
      Assert.True(_device.Connect());

      // CoeOdViewModel.OnActivation of the master's page (no slave): the master's own objects,
      // each answered by an upload
      EcSlaveDiagCoe diagCoe = EcSlaveDiagCoe.CreateForDevice(_device);
      Assert.True(diagCoe.ReadOdEnties(false, false, false));
      Assert.Equal(new ushort[] { 0x1008, 0x100A, 0x2001 }, diagCoe.OdIndices);
      byte[] data;
      Assert.All(diagCoe.OdIndices, index => Assert.True(diagCoe.Read(index, 0, 512 * 8, false, out data)));
    }

    [Fact]
    public void SdoUploadAndDownload_ReadAndWriteOneEntryOfTheSlave()
    {
      EcSlave slave = ConnectAndConfigure();

      // DiagSlaveCoeViewModel.Read / the plug-in's ESdoUpload: one entry by index, sub-index, bit size
      byte[] data;
      Assert.True(EcSlaveDiagCoe.Create(slave).Read(0x1018, 1, 32, false, out data));
      Assert.Equal(BitConverter.GetBytes(TestEnvironment.VendorId), data);

      // DiagSlaveCoeViewModel.Write: the slave takes the value, a read gives it back
      Assert.True(EcSlaveDiagCoe.Create(slave).Write(0x2000, 1, 16, false, new byte[] { 0x34, 0x12 }));
      Assert.Equal(new byte[] { 0x34, 0x12 }, _busSlave.Objects[0x2000].Entries[1].Value);
      Assert.True(EcSlaveDiagCoe.Create(slave).Read(0x2000, 1, 16, false, out data));
      Assert.Equal(new byte[] { 0x34, 0x12 }, data);

      // an object the slave does not have, and a value of the wrong size, fail and are reported
      Assert.False(EcSlaveDiagCoe.Create(slave).Read(0x3000, 1, 16, false, out data));
      Assert.False(EcSlaveDiagCoe.Create(slave).Write(0x2000, 1, 16, false, new byte[] { 1, 2, 3, 4 }));
      Assert.Equal(new byte[] { 0x34, 0x12 }, _busSlave.Objects[0x2000].Entries[1].Value);
    }

    [Fact]
    public void EepromFileWrittenToTheSlaveIsReadBack()
    {
      EcSlave slave = ConnectAndConfigure();
      byte[] image = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();

      // DiagSlaveEepromHexViewModel.Load writes a binary file to the EEPROM from word 0
      Assert.True(EcSlaveDiagEeprom.Create(slave).WriteCompleteEeprom(0, image, 10000));
      Assert.Equal(image, _busSlave.Eeprom);

      // EcSlaveCfgSimulator.GenerateOnlineEeprom reads it (word offset, byte count)
      byte[] read;
      Assert.True(EcSlaveDiagEeprom.Create(slave).ReadCompleteEeprom(0x10, 32, out read, 10000));
      Assert.Equal(image.Skip(0x20).Take(32), read);
    }

    [Fact]
    public void EscRegisterRead_ShowsTheCatalogRegistersWithTheSlavesValues()
    {
      EcSlave slave = ConnectAndConfigure();

      // DiagSlaveEscRegViewModel.Read: the first 4 KiB of registers, compact (catalog registers only)
      EcSlaveDiagEscReg escReg = EcSlaveDiagEscReg.Create(slave);
      Assert.True(escReg.Read(0, 0x1000, true));
      EcSlaveDiagEscReg.Entry address = escReg.Entries.Single(e => e.ByteOffset == 0x0010);
      Assert.Equal(16u, address.BitLength);
      Assert.Equal(Bytes(BitConverter.GetBytes(_busSlave.StationAddress)), address.Value);

      // the port descriptor keeps its own name and shows its four bit fields under theirs, and the
      // register after it leaves them so
      EcSlaveDiagEscReg.Entry ports = escReg.Entries.Single(e => e.ByteOffset == 0x0007);
      Assert.Equal(Bytes(_busSlave.PortDescriptor), ports.Value);
      Assert.Equal("Port Descriptor", ports.Name);
      Assert.Equal(new[] { "Port 0", "Port 1", "Port 2", "Port 3" }, ports.SubEntries.Select(b => b.Name));
    }

    [Fact]
    public void EscRegisterReadOfAShortBlock_ShowsTheBitFieldsOfItsRegisters()
    {
      EcSlave slave = ConnectAndConfigure();

      // DiagSlaveEscRegViewModel.Read of the first 16 bytes only
      EcSlaveDiagEscReg escReg = EcSlaveDiagEscReg.Create(slave);
      Assert.True(escReg.Read(0, 0x10, true));
      EcSlaveDiagEscReg.Entry ports = escReg.Entries.Single(e => e.ByteOffset == 0x0007);
      Assert.Equal(new[] { "Port 0", "Port 1", "Port 2", "Port 3" }, ports.SubEntries.Select(b => b.Name));
    }

    [Fact]
    public void DecodedEepromRead_ShowsTheIdentityWordsOfTheSlave()
    {
      EcSlave slave = ConnectAndConfigure();

      // DiagSlaveEepromViewModel.Read: the entries at their word offsets
      EcSlaveDiagEeprom eeprom = EcSlaveDiagEeprom.Create(slave);
      Assert.True(eeprom.Read());
      EcSlaveDiagEeprom.Entry vendor = eeprom.Entries.Single(e => e.Offset == 0x0008);
      Assert.Equal(32u, vendor.Length);
      Assert.Equal(Bytes(BitConverter.GetBytes(TestEnvironment.VendorId)), vendor.Value);
      Assert.Equal(Bytes(BitConverter.GetBytes(TestEnvironment.ProductCode)), eeprom.Entries.Single(e => e.Offset == 0x000A).Value);

      // DiagSlaveEepromHexViewModel.Read shows the same read's bytes
      Assert.Equal(BitConverter.GetBytes(TestEnvironment.VendorId), eeprom.Data.Skip(0x10).Take(4));
    }

    [Fact]
    public void SlaveStateRequest_TakesTheSlaveToTheStateTheGeneralDiagnosisShows()
    {
      EcSlave slave = ConnectAndConfigure();

      // DiagGeneralViewModel.CurrentStateAsEnum: the slave's state from the master's cache, which
      // the master's slower timer refreshes
      Assert.True(WaitFor(() => slave.GetSlaveStateByAddressFromCache() == EcEtherCatState.EOp));

      Assert.True(slave.SetSlaveStateByAddress(EcEtherCatState.EPreop));
      Assert.Equal((ushort)DN_EC_T_STATE.eEcatState_PREOP, _busSlave.AlState);
      Assert.True(WaitFor(() => slave.GetSlaveStateByAddressFromCache() == EcEtherCatState.EPreop));
    }
  }
}
