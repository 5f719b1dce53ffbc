/*
 * ESI file-name lookup contract, with warning 1591 for missing XML comments disabled.
 */
#pragma warning disable 1591

namespace SeldaLor.UpgradeV30.SeldaLor
{
    public interface IEcEsiFinder
    {
       string GetEsiFileName(EcDevice device, uint vendorId, uint productCode, uint revisionNo);
    }
}
