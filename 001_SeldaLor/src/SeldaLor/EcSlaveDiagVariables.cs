namespace SeldaLor
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using EtherCatMaster;
    using Logger = EcResources.Logger;

    /// <summary>
    /// Online variables of one slave: the device's online variables that belong to it, and their
    /// current values read through the master.
    /// </summary>
    public class EcSlaveDiagVariables
    {
        private readonly EcSlave m_slave;

        private EcSlaveDiagVariables(EcSlave slave)
        {
            m_slave = slave;
            Variables = new ReadOnlyCollection<EcSlaveCfgVariables.Variable>(new EcSlaveCfgVariables.Variable[0]);
        }

        public ReadOnlyCollection<EcSlaveCfgVariables.Variable> Variables { get; private set; }

        public static EcSlaveDiagVariables Create(EcSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "slave"))
            {
                return null;
            }

            return new EcSlaveDiagVariables(slave);
        }

        public static ReadOnlyCollection<EcSlaveCfgVariables.Variable> CreateVariables(EcSlave slave)
        {
            EcSlaveDiagVariables diagVariables = Create(slave);
            if (diagVariables == null)
            {
                return null;
            }

            diagVariables.Read();
            return diagVariables.Variables;
        }

        public bool Read()
        {
            var all = EcDeviceDiagVariables.CreateVariables(m_slave.Device);
            if (all == null)
            {
                return false;
            }

            Variables = all.Where(v => v.Slave == m_slave).ToList().AsReadOnly();
            return true;
        }

        /// <summary>
        /// Reads the value from the process data registers; "N/A" when the read fails.
        /// </summary>
        public object ReadValue(EcSlaveCfgVariables.Variable variable)
        {
            byte[] data;
            if (m_slave.Device.GetMasterUnit() != null && m_slave.Device.GetMasterUnit().ReadRegisters(!variable.IsInput, variable.Offset, out data, variable.Size))
            {
                return Master.ReadTypedValue(data, 0, 0, variable.Size, variable.DataType, true);
            }

            return "N/A";
        }

        /// <summary>
        /// Reads the value from the latest buffered process data; "N/A" when the read fails.
        /// </summary>
        public object ReadLatestValueFromBuffer(EcSlaveCfgVariables.Variable variable)
        {
            byte[] data;
            if (m_slave.Device.GetMasterUnit() != null && m_slave.Device.GetMasterUnit().ReadCachedData(!variable.IsInput, variable.Offset, out data, variable.Size))
            {
                return Master.ReadTypedValue(data, 0, 0, variable.Size, variable.DataType, true);
            }

            return "N/A";
        }
    }
}
