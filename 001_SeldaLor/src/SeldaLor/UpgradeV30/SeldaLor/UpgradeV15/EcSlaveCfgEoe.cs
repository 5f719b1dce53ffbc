namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Topology;
	using App.Engine.Codec;
	

	/// <summary>
	/// Implements the EoE configuration of an EtherCAT slave.
	/// It handles
	/// - EoE parameters; MAC-Address, IP-Address, SubnetMask etc.
	/// - EoE initialization sequence
	/// </summary>
	public class EcSlaveCfgEoe
	{
		private readonly EcSlave m_slave;

        public class InitCmd : EcSlaveCfgInitCmd
        {            
            public bool Fixed { get; set; }
        }

		public class EoeSettings
		{
			public bool IpAddressAssigned { get; set; }         // If true, the slave has assigned an IP address with the following properties (readonly).
			public bool VirtualMacAddressAssigned { get; set; } // If true, the slave offers a virtual MAC address (readonly).
			public bool TimeStampSupported { get; set; }        // If true, the EoE-Slave supports EoE-TimeStamping (readonly).
			public bool VirtualSwitchPortEnabled { get; set; }  // If true, the communication is routed to the EoE-Capable port only (readonly).
			public bool EoESetIpRequest { get; set; }           // If true, the slave requests an IP address (readonly).
			public bool UserdefinedMacAddress { get; set; }     // If True, the MAC address is taken from the configuration file, if the MAC address is 00:00:00:00:00:00, the configurator will generate a MAC address automatically.
			public byte[] MacAddress { get; set; }              // If UserdefinedMacAddress==FALSE, the MAC address is assigned automatically, otherwise, the field MacAddress is taken into account.
			public String IpAddress { get; set; }               // The device can get an IP address assigned by the master (E.g. via DHCP) (readonly).
			public String SubnetMask { get; set; }              // Subnet mask of the IP address (readonly).
			public String DefaultGateway { get; set; }          // The default gateway of the IP address (readonly).
			public String DnsServerIpAddress { get; set; }      // The DNS servers IP-address (readonly).
			public String DnsName { get; set; }                 // The DNS device name (readonly).
		}

		#region Properties

		/// <summary>
		/// Provide settings for the EoE-SLave.
		/// </summary>
		public EoeSettings Settings { get; private set; }

		/// <summary>
		/// Returns the StartUp parameter (e.g. FoE-Download) that are necessari to be downloaded 
		/// to configure EoE to the corrl. slave device.
		/// </summary>
		public ReadOnlyCollection<InitCmd> InitCmds { get; set; }		// StartupParameters: Commands to initialize the device to the state "Pre-Operational" (E.g. FoE download commands)

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor. Do only use through Create factory function.
		/// </summary>
        /// <param name="slave">The slave device that is to expose the module.</param>
		private EcSlaveCfgEoe(EcSlave slave)
		{
            // The init command list starts empty and Settings starts with default values until
            // Read is called.
            m_slave = slave;
			var initCommands = new List<InitCmd>();
            InitCmds = initCommands.AsReadOnly();
			Settings = new EoeSettings();
		}

		/// <summary>
		/// Factory function.
		/// </summary>
		public static EcSlaveCfgEoe Create(EcSlave slave)
        {
            // A null slave is reported and gives a null result rather than an exception.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave")) return null;
            return new EcSlaveCfgEoe(slave);
		}

		#endregion

		/// <summary>
		/// Read all the settings from the EoE-Slave Device.
		/// </summary>
		public void Read()
		{
            // Writes into the settings object held by the slave's EoeData, not into this module's
            // Settings property.
            EoeSettings settings = m_slave.EoeData.Settings;
            // the EcLib does not (yet) provide the facility to read out those parameters dynamically from the device, so read from ENI in this case
            if (m_slave.GetEniSlave() == null) return;
            // The MAC address array is assigned, not copied, so it is shared with the ENI data.
            settings.MacAddress = m_slave.GetEniSlave().EoeData.Settings.MacAddress;
            settings.UserdefinedMacAddress = m_slave.GetEniSlave().EoeData.Settings.UserdefinedMacAddress;
            settings.TimeStampSupported = m_slave.GetEniSlave().EoeData.Settings.TimeStampSupported;
            settings.VirtualSwitchPortEnabled = m_slave.GetEniSlave().EoeData.Settings.VirtualSwitchPortEnabled;
            settings.DnsName = m_slave.GetEniSlave().EoeData.Settings.DnsName;
            settings.IpAddressAssigned = m_slave.GetEniSlave().EoeData.Settings.IpAddressAssigned;
            settings.EoESetIpRequest = m_slave.GetEniSlave().EoeData.Settings.EoESetIpRequest;
            // Missing addresses become empty strings, so the string fields are never null after
            // Read.
            settings.IpAddress = m_slave.GetEniSlave().EoeData.Settings.IpAddress == null ? "" : m_slave.GetEniSlave().EoeData.Settings.IpAddress.ToString();
            settings.SubnetMask = m_slave.GetEniSlave().EoeData.Settings.SubnetMask == null ? "" : m_slave.GetEniSlave().EoeData.Settings.SubnetMask.ToString();
            settings.DefaultGateway = m_slave.GetEniSlave().EoeData.Settings.DefaultGateway == null ? "" : m_slave.GetEniSlave().EoeData.Settings.DefaultGateway.ToString();
            settings.DnsServerIpAddress = m_slave.GetEniSlave().EoeData.Settings.DnsServerIpAddress == null ? "" : m_slave.GetEniSlave().EoeData.Settings.DnsServerIpAddress.ToString();
            // Only for automatic MAC addresses: the ENI address is passed on together with the
            // slave address.
            if (!settings.UserdefinedMacAddress) TransitionKind.Encode(m_slave.Address, settings.MacAddress);

            // A new list replaces the old commands on every Read, so repeated reads do not
            // duplicate entries.
            var initCommands = new List<InitCmd>();
            foreach (global::EcEniEngine.EcEniSlaveEoe.InitCmd cmd in m_slave.GetEniSlave().EoeData.InitCmds)
            {
                InitCmd c = new InitCmd()
				{
                    Fixed = cmd.Fixed,
                    Data=  cmd.Data,
                    Comment = cmd.Comment					
				};
                foreach (global::EcEniEngine.EcEniSlaveInitCmd.ETransition t in cmd.Transition)
                {
                    // Transitions are cast by numeric value, so both ETransition enums must keep
                    // the same numbering.
                    c.Transition.Add((EcSlaveCfgInitCmd.ETransition)t);
                }
                initCommands.Add(c);
            }
            m_slave.EoeData.InitCmds = initCommands.AsReadOnly();
		}

		public bool Write(EoeSettings eoe)
		{
            // The change runs through the engine's change log; false is passed to
            // UpdateDependencies, matching the DC case when the op mode kind stays the same.
            m_slave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code128, new object[] { m_slave.UniqueSlaveId, eoe });
            m_slave.Device.UpdateDependencies(false);
            return true;
		}
	}
}
