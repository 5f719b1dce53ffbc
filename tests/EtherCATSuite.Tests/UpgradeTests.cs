using System.IO;
using System.Linq;
using App.Ethercat.Configuration;
using EniImport;
using SeldaLor;
using Xunit;
using V30 = SeldaLor.UpgradeV30.SeldaLor;

namespace EtherCATSuite.Tests
{
  [Collection(TestEnvironment.Name)]
  public class UpgradeTests
  {
    private const uint V = TestEnvironment.VendorId;
    private const uint P = TestEnvironment.ProductCode;
    private const uint R = TestEnvironment.RevisionNo;

    [Fact]
    public void ProjectOfAFormatBelow30OpensAsCurrentConfigurationWithItsSlaves()
    {
      byte[] oldProject;
      using (EcAppInstance app = TestEnvironment.CreateApp())
      // The old engine over the program's file access, as the project upgrader opens it.
      using (var session = new EngineSession(null, new EniProjectUpgrader.DataIoAdapter(EcAppInstance.GlobalIoManager)))
      {
        Assert.True(session.GetCoreRecord().Load(app.EniFile.LanguageTag, false));
        V30.EcConfiguration configuration = session.GetConfiguration();
        V30.EcDevice device = configuration.CreateDevice(null);
        Assert.True(configuration.AddDevice(device));
        V30.EcSlave first = device.CreateSlave(V, P, R);
        Assert.True(device.AppendSlave(first, false));
        Assert.True(first.AppendSlave(device.CreateSlave(V, P, R), V30.EcSlave.SlavePort.PortName.EPortUndef, false));

        var stream = new MemoryStream();
        Assert.True(configuration.Save(stream, false));
        oldProject = stream.ToArray();
      }

      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        bool wasUpgraded;
        Assert.True(app.Configuration.Load(new MemoryStream(oldProject), "old.ecc", out wasUpgraded));
        Assert.True(wasUpgraded);
        EcDevice device = Assert.Single(app.Configuration.Devices);
        Assert.Equal(2, device.Slaves.Count);
        Assert.All(device.Slaves, s => Assert.Equal(new[] { V, P, R }, new[] { s.VendorId, s.ProductCode, s.RevisionNo }));
        Assert.Same(device.Slaves[0], device.Slaves[1].GetParentSlave());
      }
    }
  }
}
