namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Topology;
    

    /// <summary>
    /// Implements the DC configuration of an EtherCAT slave.
    /// </summary>
    public class EcSlaveCfgDc
	{
		private readonly EcSlave m_parent;
        private ReadOnlyCollection<OpModeEntry> m_opModes;
		private DcSettings m_dcSettings;

		#region Properties

		/// <summary>
		/// Retrieves the DC OpModes that are defined for this slave inside the "virtual" ENI.
		/// </summary>
		public ReadOnlyCollection<OpModeEntry> OpModes { get { return m_opModes; } set { m_opModes = value; } }

		/// <summary>
		/// Retrieve the settings for DC for this slave. Use "Write" function to apply 
		/// the settings to the live EtherCAT-Network.
		/// </summary>
		public EcSlaveCfgDc.DcSettings Settings { get { return m_dcSettings; } set { m_dcSettings = value; } }

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor. Do only use through Create factory function.
		/// </summary>
		private EcSlaveCfgDc(EcSlave slave)
		{
			m_parent = slave;
			m_opModes = new List<OpModeEntry>().AsReadOnly();
			m_dcSettings = new DcSettings();

			// read out the "virtual" ENI first
			if (slave.GetEniSlave() != null)
			{
				// Starts from the empty list set above, so OpModes is never null even when the
				// slave has no ENI data. Each ENI entry is copied into a new wrapper, so later
				// edits here do not touch the ENI objects.
				m_opModes = slave.GetEniSlave().DcData.OpModes.Select<global::EcEniEngine.EcEniSlaveDc.OpModeEntry, OpModeEntry>(Convert).ToList().AsReadOnly();
               
			}
		}

		/// <summary>
		/// Factory function.
		/// </summary>
		public static EcSlaveCfgDc Create(EcSlave slave)
		{
			// AssertArgument returns true when the check fails; the factory then returns null
			// instead of throwing, so callers must test the result.
			if (EcResources.Logger.InternalError.AssertArgument(slave != null, "slave")) return null;
            return new EcSlaveCfgDc(slave);
		}

		#endregion

		/// <summary>
		/// Read DC settings from device to this config module.
		/// </summary>
		public void Read()
		{
			// the EcLib does not (yet) provide the facility to read out those parameters dynamically from the device, so read from ENI in this case
			if (m_parent.GetEniSlave()==null) return;
            // Replaces the whole settings object with a fresh copy, so references taken from
            // Settings before Read keep the old values.
            m_dcSettings = Convert(m_parent.GetEniSlave());
		}

		/// <summary>
		/// Write DC-specific settings. 
		/// </summary>
		public bool Write(DcSettings settings, bool skipUpdateDependencies=false)
		{
            // flag to indicate if update of dependencies
            // could removed some indirectly mapped pdo items
            global::EcEniEngine.EcEniSlave eniSlave = m_parent.GetEniSlave();
            bool opModeChanged = eniSlave != null && eniSlave.DcData.Settings.OpMode.IsUserDefined != settings.OpMode.IsUserDefined;

            // update setting on device.
            m_parent.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code129, new object[] { m_parent.UniqueSlaveId, settings });

			// update dependencies.
            m_parent.Device.UpdateDependencies(opModeChanged);
			return true;
		}

        #region conversion functions
        /// <summary>
        /// Builds a new DcSettings from the ENI slave's DC data; returns null when src is null.
        /// </summary>
        internal static DcSettings Convert(global::EcEniEngine.EcEniSlave src)
		{
            if (EcResources.Logger.InternalError.AssertArgument(src != null, "src")) return null;
            global::EcEniEngine.EcEniSlaveDc.DcSettings eniData = src.DcData.Settings;
			return new DcSettings() { OpMode = Convert(eniData.OpMode), DcActive = eniData.DcActive };
		}
		
		internal static OpModeEntry Convert(global::EcEniEngine.EcEniSlaveDc.OpModeEntry src)
		{
            if (EcResources.Logger.InternalError.AssertArgument(src != null, "src")) return null;
            return new OpModeEntry()
			{
                IsUserDefined = src.IsUserDefined,
                Name = src.Name,
                Description = src.Description,
				UseSyncUnits = src.UseSyncUnits,
				AssignActivate = src.AssignActivate,
				Latch0Enabled = src.Latch0Enabled,
				Latch1Enabled = src.Latch1Enabled,
				SyncUnit0 = Convert(src.SyncUnit0),
				SyncUnit1 = Convert(src.SyncUnit1)
			};
		}

        /// <summary>
        /// Reverse of the conversion above: turns a wrapper op mode back into the ENI form. Every
        /// field is copied one to one, so a field added on one side must be added to both methods.
        /// </summary>
        internal static global::EcEniEngine.EcEniSlaveDc.OpModeEntry Convert(OpModeEntry src)
        {
            if (EcResources.Logger.InternalError.AssertArgument(src != null, "src")) return null;
            return new global::EcEniEngine.EcEniSlaveDc.OpModeEntry()
            {
                IsUserDefined = src.IsUserDefined,
                Name = src.Name,
                Description = src.Description,
                UseSyncUnits = src.UseSyncUnits,
                AssignActivate = src.AssignActivate,
                Latch0Enabled = src.Latch0Enabled,
                Latch1Enabled = src.Latch1Enabled,
                SyncUnit0 = Convert(src.SyncUnit0),
                SyncUnit1 = Convert(src.SyncUnit1)
            };
        }

        /// <summary>
        /// Copies only the editable timing and latch fields into an existing entry; Name and
        /// IsUserDefined of dst are kept, so dst keeps its identity and its place in any search by
        /// name. The SyncUnit objects of dst are changed in place rather than replaced, so they
        /// must not be null.
        /// </summary>
        public static void UpdateUserDefinedOpMode(OpModeEntry src, OpModeEntry dst)
        {
            if (EcResources.Logger.InternalError.AssertArgument(src != null, "src")) return;
            if (EcResources.Logger.InternalError.AssertArgument(dst != null, "dst")) return;
            dst.Description = src.Description;
            dst.UseSyncUnits = src.UseSyncUnits;
            dst.AssignActivate = src.AssignActivate;
            dst.Latch0Enabled = src.Latch0Enabled;
            dst.Latch1Enabled = src.Latch1Enabled;
            dst.SyncUnit0.Mode = src.SyncUnit0.Mode;
            dst.SyncUnit0.CycleTime = src.SyncUnit0.CycleTime;
            dst.SyncUnit0.ShiftTime = src.SyncUnit0.ShiftTime;
            dst.SyncUnit1.Mode = src.SyncUnit1.Mode;
            dst.SyncUnit1.CycleTime = src.SyncUnit1.CycleTime;
            dst.SyncUnit1.ShiftTime = src.SyncUnit1.ShiftTime;
        }
		
        /// <summary>
        /// The mode is cast by numeric value, so both ECylceTime enums must keep the same numbers
        /// (0 to 3).
        /// </summary>
        private static SyncUnit Convert(global::EcEniEngine.EcEniSlaveDc.SyncUnit src)
		{
			return new SyncUnit() { Mode = (ECylceTime)src.Mode, CycleTime = src.CycleTime, ShiftTime = src.ShiftTime };
		}

        private static global::EcEniEngine.EcEniSlaveDc.SyncUnit Convert(SyncUnit src)
        {
            return new global::EcEniEngine.EcEniSlaveDc.SyncUnit() { Mode = (global::EcEniEngine.EcEniSlaveDc.ECylceTime)src.Mode, CycleTime = src.CycleTime, ShiftTime = src.ShiftTime };
        }
        #endregion

        /// <summary>
		/// Wrapper structure that holds one synchronization unit for DC checking.
		/// </summary>
		public class SyncUnit
		{
			/// <summary>
			/// Values must match the ENI enum number for number, since conversions cast between
			/// them.
			/// </summary>
			public ECylceTime Mode { get; set; }			// 0:Off, 1:Master, 2:Sync0, 3:Usr-Def
			public double CycleTime { get; set; }			// Cycle time in double precision
			public double ShiftTime { get; set; }			// Shift time in double precision
		}

		/// <summary>
		/// Wrapper structure that wraps the OpModes that are defined in the ENI.
		/// </summary>
		public class OpModeEntry
        {            
            public bool IsUserDefined { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
			public bool UseSyncUnits { get; set; }				// If false, no distributed clock unit is used
			public UInt16 AssignActivate { get; set; }
			public bool Latch0Enabled { get; set; }
			public bool Latch1Enabled { get; set; }
			public EcSlaveCfgDc.SyncUnit SyncUnit0 { get; set; }
			public EcSlaveCfgDc.SyncUnit SyncUnit1 { get; set; }
            /// <summary>
            /// Key used to find an op mode: "HardSync" alone, otherwise name and description, for
            /// example "DC : Sync0". Throws if Name is null.
            /// </summary>
            public string SearchKey
            {
                get
                {
                    if (Name.Equals("HardSync")) return Name;
                    return Name + " : " + Description;
                }
            }

            /// <summary>
            /// Both sync units are created here, so UpdateUserDefinedOpMode can write into them
            /// without null checks.
            /// </summary>
            public OpModeEntry()
            {
                SyncUnit0 = new EcSlaveCfgDc.SyncUnit();
                SyncUnit1 = new EcSlaveCfgDc.SyncUnit();
            }
		}

		/// <summary>
		/// Wrapper structure that wraps the data that relate to the Distributed Clock settings of a given slave device. 
		/// </summary>
		public class DcSettings
		{
			public OpModeEntry OpMode { get; set; }		// Operational mode for this device that is defined in the ENI
			public bool DcActive { get; set; }			// If false, distributed clock is disabled
		}

		#region Nested type: ECylceTime

		public enum ECylceTime
		{
			EOff = 0,
			EMaster = 1,
			ESyncUnit0 = 2,
			EUserDef = 3
		}

		#endregion
	}
}
