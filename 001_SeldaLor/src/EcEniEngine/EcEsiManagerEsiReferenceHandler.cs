/*
 * Declares the callbacks a subclass implements to receive findings while ESI files are checked:
 * references found, invalid files or references with their line and position, and devices that are
 * duplicated across two ESI files or are invalid, identified by vendor, product code and revision.
 */
using Localization;

namespace EcEniEngine
{
    public abstract class EcEsiManagerEsiReferenceHandler
    {
        public abstract void OnEsiReferenceFound(string esiName, string reference);

        public abstract void OnInvalidEsiFound(string esiName, int line, int pos, string msg);

        public abstract void OnDuplicateDeviceFound(string esiName1, string esiName2, uint vendorId,
                                                     uint productCode, uint revisionNo, string device1,
                                                     string device2);

        public abstract void OnInvalidDeviceFound(string esiName, uint vendorId, uint productCode, uint revisionNo,
                                                   string device1, string device2);

        public abstract void OnInvalidEsiReferenceFound(string esiName, string reference, int line, int pos, string msg);
    }
}
