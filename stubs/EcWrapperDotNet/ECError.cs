// Stand-in for the result codes of the .NET wrapper of the native EtherCAT master (EcWrapperDotNet.ECError).
// Values are those the callers compare against; codes the callers only name get plain values of their own.
namespace EcWrapperDotNet
{
    public enum ECError : int
    {
        EC_E_NOERROR = 0,
        EC_NOERROR = EC_E_NOERROR,
        DNERR_NOERROR = EC_E_NOERROR,
        DN_E_OK = EC_E_NOERROR,
        SUCCESS = EC_E_NOERROR,

        EC_E_NOTSUPPORTED = unchecked((int)0x98110001),
        EC_E_NOTREADY = unchecked((int)0x98110007),
        EC_E_BUSY = unchecked((int)0x98110008),
        EC_BUSY = EC_E_BUSY,
        EC_E_NOMEMORY = unchecked((int)0x9811000A),
        EC_E_INVALIDPARM = unchecked((int)0x9811000B),
        EC_E_NOTFOUND = unchecked((int)0x9811000C),
        EC_NOTFOUND = EC_E_NOTFOUND,
        EC_E_BUSCONFIG_MISMATCH = unchecked((int)0x9811001E),
        EC_E_INVALIDSIZE = unchecked((int)0x98110042),
        EC_E_SDO_ABORTCODE_DATA_SIZE = unchecked((int)0x98110050),

        EC_E_SDO_ABORTCODE_CCS_SCS = unchecked((int)0x98110198),
        EC_E_SLAVE_NOT_PRESENT = unchecked((int)0x98110199),
        EC_E_MASTERCORE_INACCESSIBLE = unchecked((int)0x9811019A),
        EC_E_INVALIDSTATE = unchecked((int)0x9811019B)
    }
}
