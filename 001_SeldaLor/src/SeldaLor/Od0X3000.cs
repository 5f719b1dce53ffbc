/*
 * Plain field bag for one slave: identity numbers, mailbox protocol flags, a port descriptor byte,
 * DC settings and a presence flag.
 */
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class Od0X3000
    {
        public uint SlaveId;
        public uint VendorId;
        public uint ProductCode;
        public uint RevisionNo;
        public bool MbxAoeSupport;
        public bool MbxCoeSupport;
        public bool MbxFoeSupport;
        public byte PortDescriptor;
        public bool DcSupport;
        public bool SyncPulseActive;
        public uint DcSync0Period;
        public uint DcSync1Period;
        public bool SlaveIsPresent;
    }
}
