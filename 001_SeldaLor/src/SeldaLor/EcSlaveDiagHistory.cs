namespace SeldaLor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Logger = EcResources.Logger;

    /// <summary>
    /// The diagnosis history of a slave or of the master (address 0): the CoE object 0x10F3 with
    /// its settings (sub indices 1 to 5) and its messages (sub index 6 and up).
    /// </summary>
    public class EcSlaveDiagHistory
    {
        public enum EType
        {
            EInfo,
            EWarning,
            EError,
        }

        public enum ETask
        {
            ENone,
            ESetInfoMessages,
            ESetWarningMessages,
            ESetErrorMessages,
            ESetEmergencyMessages,
            ESetAcknowledgeMode,
            EClearMessages,
            EAcknowledgeAllMessages,
        }

        /// <summary>
        /// One message of the history, as decoded by Read.
        /// </summary>
        public class Entry
        {
            public EType Type { get; set; }

            /// <summary>
            /// Sub index of the message in the history object.
            /// </summary>
            public uint MsgId { get; set; }

            public uint DiagCode { get; set; }

            public bool Acknowledged { get; set; }

            /// <summary>
            /// Nanoseconds since 2000-01-01; 0 when the device time is unknown.
            /// </summary>
            public ulong Time { get; set; }

            public string Message { get; set; }
        }

        private const ushort HistoryIndex = 0x10F3;
        private const byte SubIndexMaximumMessages = 1;
        private const byte SubIndexNewestMessage = 2;
        private const byte SubIndexNewestAckMessage = 3;
        private const byte SubIndexFlags = 5;
        private const byte SubIndexFirstMessage = 6;
        /// <summary>
        /// Upper bound on the bytes requested for one message sub index.
        /// </summary>
        private const uint MessageMaxLength = 256;

        /// <summary>
        /// Emergency, acknowledge mode and overwritten mean "on" when set. The three Disable flags
        /// hide a message type when set, so the Show properties are their inverse.
        /// </summary>
        private const ushort FlagEmergency = 0x01;
        private const ushort FlagDisableInfo = 0x02;
        private const ushort FlagDisableWarning = 0x04;
        private const ushort FlagDisableError = 0x08;
        private const ushort FlagAcknowledgeMode = 0x10;
        private const ushort FlagOverwritten = 0x20;

        private readonly EcDevice m_device;
        private readonly uint m_address;

        private EcSlaveDiagHistory(EcDevice device, uint address)
        {
            m_device = device;
            m_address = address;
            Entries = new List<Entry>();
        }

        public List<Entry> Entries { get; private set; }
        public uint MaximumMessages { get; private set; }
        public uint NewestMessage { get; private set; }
        public uint NewestAckMessage { get; private set; }
        public bool ShowInfoMessages { get; private set; }
        public bool ShowWarningMessages { get; private set; }
        public bool ShowErrorMessages { get; private set; }
        public bool ShowEmergencyMessages { get; private set; }
        public bool AcknowledgeMode { get; private set; }
        public bool BufferOverrun { get; private set; }

        /// <summary>
        /// The history of the given EcSlave or EcDevice (the master).
        /// </summary>
        public static EcSlaveDiagHistory Create(object deviceOrSlave)
        {
            var slave = deviceOrSlave as EcSlave;
            if (slave != null)
            {
                return new EcSlaveDiagHistory(slave.Device, slave.Address);
            }

            var device = deviceOrSlave as EcDevice;
            if (Logger.InternalError.AssertArgument(device != null, "deviceOrSlave"))
            {
                return null;
            }

            return new EcSlaveDiagHistory(device, 0);
        }

        /// <summary>
        /// Fails only when one of the first three settings can't be read. Missing flags count as
        /// all clear, and unreadable messages are skipped.
        /// </summary>
        public bool Read()
        {
            byte[] data;
            if (!ReadEntry(m_device, m_address, SubIndexMaximumMessages, 1, out data))
            {
                return false;
            }
            // Only the first byte of each of these settings is used.
            MaximumMessages = data[0];

            if (!ReadEntry(m_device, m_address, SubIndexNewestMessage, 1, out data))
            {
                return false;
            }
            NewestMessage = data[0];

            if (!ReadEntry(m_device, m_address, SubIndexNewestAckMessage, 1, out data))
            {
                return false;
            }
            NewestAckMessage = data[0];

            ushort flags = 0;
            if (ReadEntry(m_device, m_address, SubIndexFlags, 2, out data))
            {
                // A one-byte reply is taken as the flags value with the high byte zero.
                flags = data.Length > 1 ? BitConverter.ToUInt16(data, 0) : data[0];
            }
            ShowEmergencyMessages = (flags & FlagEmergency) != 0;
            ShowInfoMessages = (flags & FlagDisableInfo) == 0;
            ShowWarningMessages = (flags & FlagDisableWarning) == 0;
            ShowErrorMessages = (flags & FlagDisableError) == 0;
            AcknowledgeMode = (flags & FlagAcknowledgeMode) != 0;
            BufferOverrun = (flags & FlagOverwritten) != 0;

            var entries = new List<Entry>();
            // Message sub indices run from 6 to 6 + MaximumMessages - 1. For example, 10 messages
            // use sub indices 6 to 15.
            for (uint subIndex = SubIndexFirstMessage; subIndex < SubIndexFirstMessage + MaximumMessages; subIndex++)
            {
                // A message is diag code (4), flags (2), text id (2), time stamp (8) and parameters.
                if (!ReadEntry(m_device, m_address, (byte)subIndex, MessageMaxLength, out data) || data.Length < 16)
                {
                    // A short or unreadable message is skipped and does not fail the read.
                    continue;
                }

                uint diagCode = BitConverter.ToUInt32(data, 0);
                ushort messageFlags = BitConverter.ToUInt16(data, 4);
                ushort textId = BitConverter.ToUInt16(data, 6);
                ulong time = BitConverter.ToUInt64(data, 8);
                // A header that is all zero marks an empty slot.
                if (diagCode == 0 && textId == 0 && time == 0)
                {
                    continue;
                }

                // The text is not resolved. The message is the text id in hex followed by each
                // parameter byte, for example "0x1234 01 FF".
                var message = new StringBuilder(string.Format("0x{0:X4}", textId));
                for (int i = 16; i < data.Length; i++)
                {
                    message.AppendFormat(" {0:X2}", data[i]);
                }

                // Low nibble of the message flags: 0 is info, 1 is warning, and any other value is
                // error.
                int type = messageFlags & 0x0F;
                entries.Add(new Entry
                {
                    Type = type == 0 ? EType.EInfo : (type == 1 ? EType.EWarning : EType.EError),
                    MsgId = subIndex,
                    DiagCode = diagCode,
                    Acknowledged = AcknowledgeMode && NewestAckMessage >= SubIndexFirstMessage && subIndex <= NewestAckMessage,
                    Time = time,
                    Message = message.ToString()
                });
            }

            Entries = entries;
            return true;
        }

        /// <summary>
        /// Changes a setting of the history of the device at the address (0: the master), clears the
        /// messages or acknowledges all of them.
        /// </summary>
        public static bool Write(IDevice device, ushort address, ETask task, bool enable)
        {
            // Only an EcDevice with a master unit can be written to. Any other IDevice returns
            // false.
            var ecDevice = device as EcDevice;
            if (ecDevice == null || ecDevice.GetMasterUnit() == null)
            {
                return false;
            }

            byte[] data;
            switch (task)
            {
                case ETask.EClearMessages:
                    // Clearing writes 0 to the newest acknowledged message sub index.
                    return ecDevice.GetMasterUnit().WriteMailbox(address, HistoryIndex, SubIndexNewestAckMessage, true, new byte[] { 0 });

                case ETask.EAcknowledgeAllMessages:
                    // Acknowledging all copies the newest message sub index into the newest
                    // acknowledged one.
                    if (!ReadEntry(ecDevice, address, SubIndexNewestMessage, 1, out data))
                    {
                        return false;
                    }
                    return ecDevice.GetMasterUnit().WriteMailbox(address, HistoryIndex, SubIndexNewestAckMessage, true, new byte[] { data[0] });

                // ENone does nothing and reports failure.
                case ETask.ENone:
                    return false;
            }

            // The flag tasks read, change and write back the whole flags value, so the other bits
            // keep their state.
            if (!ReadEntry(ecDevice, address, SubIndexFlags, 2, out data))
            {
                return false;
            }

            ushort flags = data.Length > 1 ? BitConverter.ToUInt16(data, 0) : data[0];
            switch (task)
            {
                case ETask.ESetInfoMessages:
                    flags = SetFlag(flags, FlagDisableInfo, !enable);
                    break;
                case ETask.ESetWarningMessages:
                    flags = SetFlag(flags, FlagDisableWarning, !enable);
                    break;
                case ETask.ESetErrorMessages:
                    flags = SetFlag(flags, FlagDisableError, !enable);
                    break;
                case ETask.ESetEmergencyMessages:
                    flags = SetFlag(flags, FlagEmergency, enable);
                    break;
                case ETask.ESetAcknowledgeMode:
                    flags = SetFlag(flags, FlagAcknowledgeMode, enable);
                    break;
            }

            // Written back as two bytes in BitConverter order, the same order they are read in.
            return ecDevice.GetMasterUnit().WriteMailbox(address, HistoryIndex, SubIndexFlags, true, BitConverter.GetBytes(flags));
        }

        /// <summary>
        /// Writes the rows as lines of ';' separated fields.
        /// </summary>
        public static bool ExportDiagHistory(List<string[]> data, string fileName)
        {
            try
            {
                // Fields are joined as they are, with no quoting. A null list or file name throws
                // here and returns false.
                File.WriteAllLines(fileName, data.Select(row => string.Join(";", row)), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogManager.GlobalLogger.LogException("ExportDiagHistory", ex);
                return false;
            }
        }

        private static ushort SetFlag(ushort flags, ushort flag, bool set)
        {
            // For example, flags 0x12 with flag 0x02 and set false gives 0x10.
            return (ushort)(set ? flags | flag : flags & ~flag);
        }

        /// <summary>
        /// Success needs at least one byte, so callers may read data[0] without a length check.
        /// History reads always use complete access.
        /// </summary>
        private static bool ReadEntry(EcDevice device, uint address, byte subIndex, uint length, out byte[] data)
        {
            data = null;
            return device.GetMasterUnit() != null &&
                   device.GetMasterUnit().TryReadMailbox(address, HistoryIndex, subIndex, length, true, out data) &&
                   data != null && data.Length > 0;
        }
    }
}
