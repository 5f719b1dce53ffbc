using System;
using EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Container class for slave simulator diagnosis
    /// </summary>
    public class EcSlaveDiagSimulator
    {
        #region Private attributes

        /// <summary>
        /// EtherCAT Slave
        /// </summary>
        private readonly EcSlave slave;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EcSlaveDiagSimulator"/> class.
        /// </summary>
        private EcSlaveDiagSimulator(EcSlave slave)
        {
            // Holds no state other than the slave; every call goes straight to the master unit,
            // using the slave address cast to 16 bits.
            this.slave = slave;
        }

        /// <summary>
        /// Creates an instance of the slave simulator diagnosis container class
        /// </summary>
        /// <param name="slave">EtherCAT master slave</param>
        /// <returns>Returns an interface to the created EcSlaveDiagSimulator instance if successful, otherwise "NULL".</returns>
        public static EcSlaveDiagSimulator Create(EcSlave slave)
        {
            // Assert argument
            if (InternalError.AssertArgument(slave != null, EcText.Instance.InternalErrorNullOrEmptyArgument))
                return null;

            // Create diagnosis instance
            return new EcSlaveDiagSimulator(slave);
        }
        #endregion

        #region Simulator control methods

        /// <summary>
        /// Set the state of the given Slave
        /// </summary>
        /// <param name="power">True if power is on</param>
        public bool PowerSlave(bool power)
        {
            // The slave address is cut to its lower 16 bits by the cast.
            if (slave.Device.GetMasterUnit().SetSlaveEnabled((UInt16)slave.Address, power) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Disconnects the given EtherCAT slave
        /// </summary>
        public bool DisconnectSlave()
        {
            if (slave.Device.GetMasterUnit().ResetSlave((UInt16)slave.Address) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Connects the given EtherCAT slave to the given previous device and port
        /// </summary>
        /// <param name="previousAddrDiag">Address of device, slave is connected to</param>
        /// <param name="selectedPreviousPortDiag">Port of device, slave is connected to</param>
        public bool ConnectSlave(uint previousAddrDiag, byte selectedPreviousPortDiag)
        {
            // The previous device address is cut to 16 bits; this slave's address is passed as the
            // value to connect.
            if (slave.Device.GetMasterUnit().WriteSlaveRegister((UInt16)previousAddrDiag, selectedPreviousPortDiag, (UInt16)slave.Address) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Sets a CRC error to the given EtherCAT slaves port
        /// </summary>
        /// <param name="port">The affected Port for next Process Data Frame</param>
        public bool SetCrcError(byte port)
        {
            // Affects only the next process data frame on the port; ongoing random errors are set
            // with GenerateCrcError.
            if (slave.Device.GetMasterUnit().WriteSlaveRegisterByte((UInt16)slave.Address, port) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Generates a CRC error on the given EtherCAT slaves port
        /// </summary>
        /// <param name="port">The affected Port</param>
        /// <param name="likelihoodPpm">Likelihood per million that a frame will be corrupted. Use 0 to reset</param>
        public bool GenerateCrcError(byte port, uint likelihoodPpm)
        {
            // A likelihood of 0 turns random CRC errors on this port off.
            if (slave.Device.GetMasterUnit().WriteSlaveRegisterValue((UInt16)slave.Address, port, likelihoodPpm) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Resets all CRC errors for the given slave
        /// </summary>
        public bool ResetCrcError()
        {
            // Clears all CRC errors for the slave, on every port.
            if (slave.Device.GetMasterUnit().ReleaseSlave((UInt16)slave.Address) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Sets a link down on the given EtherCAT slaves port for the given time
        /// </summary>
        public bool SetLinkDown(byte port, uint linkDownTime)
        {
            // The true argument starts the link down; the duration is passed through unchanged.
            if (slave.Device.GetMasterUnit().WriteSlaveBitField((UInt16)slave.Address, port, true, linkDownTime) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Generates a link down on the given EtherCAT slaves port for the given time
        /// </summary>
        /// <param name="likelihoodPpm">Likelihood per million that a link down on the next process data frame. Use 0 to reset</param>
        public bool GenerateLinkDown(byte port, uint likelihoodPpm, uint linkDownTime)
        {
            // A likelihood of 0 turns random link drops off; the duration applies to each drop.
            if (slave.Device.GetMasterUnit().WriteSlaveRegisterRange((UInt16)slave.Address, port, likelihoodPpm, linkDownTime) == true)
                return true;
            return false;
        }

        /// <summary>
        /// Resets link down settings for the given slave
        /// </summary>
        public bool ResetLinkDown()
        {
            // Clears all link down settings for the slave.
            if (slave.Device.GetMasterUnit().ClearSlaveFault((UInt16)slave.Address) == true)
                return true;
            return false;
        }
        #endregion

    }
}
