/*
 * Resolves an ESI file name from a device and its vendor, product and revision numbers.
 */
namespace SeldaLor
{
    public interface IEcEsiFinder
    {
        string GetEsiFileName(EcDevice device, uint vendorId, uint productCode, uint revisionNo);
    }
}
