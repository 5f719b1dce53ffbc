/*
 * Error counters and timestamps for one slave. The array fields hold one counter per element, with
 * lengths set by whoever fills them.
 */
namespace SeldaLor
{
    public class SlaveErr
    {
        public byte ProcUnitErrCntr;
        public byte PdiErrorCntr;
        public uint ErrCode;
        public byte[] InvalidFrameCntr;
        public byte[] LostLinkCntr;
        public byte[] FwdRxErrCntr;
        public byte[] RxErrCntr;
        public uint[] CrcPortErrorCounter;
        public uint CyclicWcErrorCounter;
        public ulong ReadTime;
        public ulong ChangeTime;
    }
}
