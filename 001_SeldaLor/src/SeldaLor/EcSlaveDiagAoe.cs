namespace SeldaLor
{
    using System;
    using Logger = EcResources.Logger;

    /// <summary>
    /// Online ADS access (AoE) to a slave through the master.
    /// </summary>
    public class EcSlaveDiagAoe
    {
        private readonly EcSlave m_slave;

        private EcSlaveDiagAoe(EcSlave slave)
        {
            m_slave = slave;
            string netId;
            // The net id is read once, when the object is built. A slave without one keeps NetId
            // null, and then Read and Write always return false.
            if (slave.Device.GetMasterUnit() != null && slave.Device.GetMasterUnit().GetNetId(slave.Address, out netId))
            {
                NetId = netId;
            }
        }

        /// <summary>
        /// The AoE net id of the slave as read from the master, or null.
        /// </summary>
        public string NetId { get; private set; }

        public static EcSlaveDiagAoe Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveDiagAoe(slave);
        }

        public bool Read(ushort port, uint indexGroup, uint indexOffset, uint size, out byte[] data, out uint errorCode, out uint adsErrorCode)
        {
            data = null;
            errorCode = 0;
            adsErrorCode = 0;
            if (String.IsNullOrEmpty(NetId) || m_slave.Device.GetMasterUnit() == null)
            {
                return false;
            }

            // The buffer has the requested size. The result is trimmed to the bytes actually read
            // and is never longer than size. For example, size 16 with 4 bytes read gives a 4-byte
            // array.
            byte[] buffer = new byte[size];
            uint bytesRead;
            if (!m_slave.Device.GetMasterUnit().SendAdsRequest(m_slave.Address, NetId, port, indexGroup, indexOffset, size, buffer, out bytesRead, out errorCode, out adsErrorCode))
            {
                return false;
            }

            data = new byte[Math.Min(bytesRead, size)];
            Array.Copy(buffer, data, data.Length);
            return true;
        }

        public bool Write(ushort port, uint indexGroup, uint indexOffset, byte[] data, out uint errorCode, out uint adsErrorCode)
        {
            errorCode = 0;
            adsErrorCode = 0;
            if (String.IsNullOrEmpty(NetId) || data == null || m_slave.Device.GetMasterUnit() == null)
            {
                return false;
            }

            // The whole array is sent, and its length is passed as the request size.
            return m_slave.Device.GetMasterUnit().SendAdsRequestSimple(m_slave.Address, NetId, port, indexGroup, indexOffset, (uint)data.Length, data, out errorCode, out adsErrorCode);
        }
    }
}
