using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using EcEniEngine;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  [Collection(TestEnvironment.Name)]
  public class EngineTests
  {
    private const uint V = TestEnvironment.VendorId;
    private const uint P = TestEnvironment.ProductCode;
    private const uint R = TestEnvironment.RevisionNo;

    [Fact]
    public void EsiDeviceBecomesASlaveThatTheEniHolds()
    {
      using (EcAppInstance app = TestEnvironment.CreateApp())
      {
        EcEniFile engine = app.EniFile;
        EcEniSlave slave = engine.CreateEsiSlave(V, P, R);
        Assert.True(slave.IsEsiInfoValid);
        Assert.Equal(new[] { V, P, R }, new[] { slave.VendorId, slave.ProductCode, slave.RevisionNo });
        Assert.True(engine.Device.AddSlave(slave));
        Assert.Same(slave, Assert.Single(engine.Device.Slaves));

        var eni = new MemoryStream();
        Assert.True(engine.Device.GenerateEni(eni));
        eni.Position = 0;
        var doc = new XmlDocument();
        doc.Load(eni);
        Assert.Equal(Localization.Messages.RootElement(), doc.DocumentElement.Name);
        // the cyclic AL status read expects the one slave's answer
        Assert.Equal("1", doc.GetElementsByTagName(Localization.Messages.CommandCountElement())[0].InnerText);

        // a device missing from the ESI files gives a placeholder without ESI data
        EcEniSlave missing = engine.CreateEsiSlave(V, P + 1, R);
        Assert.False(missing.IsEsiInfoValid);
        Assert.Equal(new[] { V, P + 1, R }, new[] { missing.VendorId, missing.ProductCode, missing.RevisionNo });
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
      var restrictions = data as Dictionary<string, string>;
      Assert.False(restrictions != null && restrictions.Any());
    }
  }
}
