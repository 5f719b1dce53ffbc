using System;
using System.IO;
using System.Reflection;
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
      using (IDisposable session = OpenOldEngine())
      {
        // Reflection is used because the session's type is internal. The record is loaded with the
        // app's language tag before the old configuration is built.
        object record = Call(session, "GetCoreRecord");
        Assert.True((bool)record.GetType().GetMethod("Load").Invoke(record, new object[] { app.EniFile.LanguageTag, false }));
        var configuration = (V30.EcConfiguration)Call(session, "GetConfiguration");
        V30.EcDevice device = configuration.CreateDevice(null);
        Assert.True(configuration.AddDevice(device));
        Assert.True(device.AppendSlave(device.CreateSlave(V, P, R), false));
        Assert.True(device.AppendSlave(device.CreateSlave(V, P, R), false));

        var stream = new MemoryStream();
        Assert.True(configuration.Save(stream, true));
        oldProject = stream.ToArray();
      }

      // A new instance opens the saved bytes. The project must report an upgrade and keep both
      // slaves with their identity.
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        bool wasUpgraded;
        Assert.True(app.Configuration.Load(new MemoryStream(oldProject), "old.ecc", out wasUpgraded));
        Assert.True(wasUpgraded);
        EcDevice device = Assert.Single(app.Configuration.Devices);
        Assert.Equal(2, device.Slaves.Count);
        Assert.All(device.Slaves, s => Assert.Equal(new[] { V, P, R }, new[] { s.VendorId, s.ProductCode, s.RevisionNo }));
      }
    }

    /// <summary>
    /// The old engine over the program's file access, made as EniProjectUpgrader.UpgradeProject
    /// makes it (both classes are internal to the core).
    /// </summary>
    private static IDisposable OpenOldEngine()
    {
      Assembly core = typeof(EcAppInstance).Assembly;
      // Both types are looked up by name; if one is renamed, GetType returns null and
      // CreateInstance throws.
      object dataIo = Activator.CreateInstance(core.GetType("EniImport.EniProjectUpgrader+DataIoAdapter"), EcAppInstance.GlobalIoManager);
      return (IDisposable)Activator.CreateInstance(core.GetType("App.Ethercat.Configuration.EngineSession"),
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { null, dataIo }, null);
    }

    private static object Call(object target, string method)
    {
      // Only public, parameterless methods can be called this way.
      return target.GetType().GetMethod(method).Invoke(target, null);
    }
  }
}
