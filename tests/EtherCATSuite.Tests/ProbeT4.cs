using System;
using System.IO;
using System.Linq;
using SeldaLor;
using Xunit;
using Xunit.Abstractions;
namespace EtherCATSuite.Tests
{
  [Collection(TestEnvironment.Name)]
  public class ProbeT4
  {
    private readonly ITestOutputHelper _out;
    public ProbeT4(ITestOutputHelper o) { _out = o; }
    [Fact]
    public void Probe()
    {
      uint product = TestEnvironment.ProductCode + 0x200;
      string target = Path.Combine(TestEnvironment.FileIo.EsiPath, "Probe.xml");
      File.WriteAllText(target, TestEnvironment.EsiFile().Replace("#x" + TestEnvironment.ProductCode.ToString("X8"), "#x" + product.ToString("X8")));
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        EcDevice device = TestEnvironment.AddMasterWithSlaves(app, 0);
        EcSlave s = device.CreateSlave(TestEnvironment.VendorId, product, TestEnvironment.RevisionNo);
        _out.WriteLine(s.Description + "|" + s.Type + "|" + s.Name); _out.WriteLine(device.AppendSlave(s, false) + " ports " + s.Ports.Count + " " + s.EsiFileName + " valid " + s.EniSlave.IsEsiInfoValid);
        File.WriteAllText(target, TestEnvironment.EsiFile().Replace("#x" + TestEnvironment.ProductCode.ToString("X8"), "#x" + product.ToString("X8")).Replace("Test device", "Updated device").Replace("<Type ProductCode", "<Type ProductCode").Replace(">TD1</Type>", ">TD9</Type>"));
        app.EsiManager.BuildCache(app.EniFile.LanguageTag);
        s.ReloadEsiData(true);
        device.UpdateDependencies(false);
        EcSlave n = device.Slaves[0];
        _out.WriteLine(n.Description + "|" + n.Type + "|" + n.Name + "|" + n.EniSlave.IsEsiInfoValid); _out.WriteLine("after ports " + n.Ports.Count + " same " + (n == s) + " valid " + n.EniSlave.IsEsiInfoValid);
        EcSlave s2 = device.CreateSlave(TestEnvironment.VendorId, product, TestEnvironment.RevisionNo);
        _out.WriteLine("new ports " + s2.Ports.Count + s2.Description + "|" + s2.Type + "|" + s2.Name);
        File.Delete(target);
        app.EsiManager.BuildCache(app.EniFile.LanguageTag);
      }
    }
  }
}
