/*
 * Holds and updates the motion configuration of one slave, which covers two axes with an enable
 * flag, a mode number, increment values and an object index plus sub-index for each process value.
 * Create builds an instance bound to its slave, fills it with SlaveMotionSettings defaults and
 * then runs Read. Write swaps in a whole new settings object, posts a motion-tab-changed
 * notification on the slave's device and then asks the slave to update its dependencies. The
 * settings object is shared by reference, so edits made to it after Write are seen here with no
 * further notification.
 */
using System;

namespace SeldaLor
{
    /// <summary>
    /// The constructor is private, so instances come only from Create, which guarantees a bound
    /// slave and a filled settings object.
    /// </summary>
    public class EcSlaveCfgMotion
    {
        /// <summary>
        /// The owning slave, fixed at construction; Write reaches the device notifier and the
        /// dependency update through it.
        /// </summary>
        private readonly EcSlave slave = null;

        /// <summary>
        /// Replacing this through the Settings setter stores the value and nothing else; only Write
        /// also notifies and updates dependencies.
        /// </summary>
        SlaveMotionSettings settings=null;
        public SlaveMotionSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }
        /// <summary>
        /// Starts with fresh defaults, so Settings is not null until someone assigns null.
        /// </summary>
        private EcSlaveCfgMotion(EcSlave slave)
        {
            this.slave = slave;
            Settings = new SlaveMotionSettings();
        }

        /// <summary>
        /// Factory that returns null instead of an instance whenever the assertion call on slave !=
        /// null returns true, so callers must check the result.
        /// </summary>
        public static EcSlaveCfgMotion Create(EcSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.ei()))
            {
                return null;
            }

            // Read runs only after the constructor has set the slave and default settings.
            EcSlaveCfgMotion cfg_Motion = new EcSlaveCfgMotion(slave);
            cfg_Motion.Read();

            return cfg_Motion;
        }

        public void Read()
        {
        }

        /// <summary>
        /// Always returns true; the settings argument is not checked, so null is stored as given
        /// and is then what Settings returns.
        /// </summary>
        public bool Write(SlaveMotionSettings settings, bool skipUpdateDependencies = false)
        {
            // Stores the caller's reference as is, so the caller and this config share one object
            // from here on.
            Settings = settings;
            // The notification is queued before the dependency update, so it goes out even when
            // skipUpdateDependencies is true.
            slave.Device.Notifier.Add(NotificationCode.EOnMotionTabChanged,null);
            // The flag is passed through unchanged; this config does not branch on it itself.
            slave.UpdateSlaveDependencies(skipUpdateDependencies);
            return true;
        }

        /// <summary>
        /// Plain holder whose fields come in pairs, one for axis 1 and one for axis 2; each index
        /// field has a matching SubIndex field.
        /// </summary>
        public class SlaveMotionSettings
        {
            /// <summary>
            /// Axis enable flags; both start false, so a fresh config has neither axis active.
            /// </summary>
            bool axis1Active;
            public bool Axis1Active
            {
                get { return axis1Active; }
                set { axis1Active = value; }
            }
            bool axis2Active;
            public bool Axis2Active
            {
                get { return axis2Active; }
                set { axis2Active = value; }
            }
            /// <summary>
            /// Mode number per axis; the constructor sets both to 8.
            /// </summary>
            UInt32 opMode1;
            public UInt32 OpMode1
            {
                get { return opMode1; }
                set { opMode1 = value; }
            }
            UInt32 opMode2;
            public UInt32 OpMode2
            {
                get { return opMode2; }
                set { opMode2 = value; }
            }
            /// <summary>
            /// Increment count and factor per axis; the defaults are 1000 and 0.
            /// </summary>
            UInt32 increments1;
            public UInt32 Increments1
            {
                get { return increments1; }
                set { increments1 = value; }
            }
            UInt32 increments2;
            public UInt32 Increments2
            {
                get { return increments2; }
                set { increments2 = value; }
            }
            UInt32 incrementFactor1;
            public UInt32 IncrementFactor1
            {
                get { return incrementFactor1; }
                set { incrementFactor1 = value; }
            }
            UInt32 incrementFactor2;
            public UInt32 IncrementFactor2
            {
                get { return incrementFactor2; }
                set { incrementFactor2 = value; }
            }
            /// <summary>
            /// Each value here and below is an object index, and its SubIndex partner selects the
            /// entry within that object.
            /// </summary>
            UInt32 controlword1;
            public UInt32 Controlword1
            {
                get { return controlword1; }
                set { controlword1 = value; }
            }
            UInt32 controlword1SubIndex;
            public UInt32 Controlword1SubIndex
            {
                get { return controlword1SubIndex; }
                set { controlword1SubIndex = value; }
            }
            UInt32 controlword2;
            public UInt32 Controlword2
            {
                get { return controlword2; }
                set { controlword2 = value; }
            }
            UInt32 controlword2SubIndex;
            public UInt32 Controlword2SubIndex
            {
                get { return controlword2SubIndex; }
                set { controlword2SubIndex = value; }
            }
            UInt32 statusword1;
            public UInt32 Statusword1
            {
                get { return statusword1; }
                set { statusword1 = value; }
            }
            UInt32 statusword1SubIndex;
            public UInt32 Statusword1SubIndex
            {
                get { return statusword1SubIndex; }
                set { statusword1SubIndex = value; }
            }
            UInt32 statusword2;
            public UInt32 Statusword2
            {
                get { return statusword2; }
                set { statusword2 = value; }
            }
            UInt32 statusword2SubIndex;
            public UInt32 Statusword2SubIndex
            {
                get { return statusword2SubIndex; }
                set { statusword2SubIndex = value; }
            }
            UInt32 actualPos1;
            public UInt32 ActualPos1
            {
                get { return actualPos1; }
                set { actualPos1 = value; }
            }
            UInt32 actualPos1SubIndex;
            public UInt32 ActualPos1SubIndex
            {
                get { return actualPos1SubIndex; }
                set { actualPos1SubIndex = value; }
            }
            UInt32 actualPos2;
            public UInt32 ActualPos2
            {
                get { return actualPos2; }
                set { actualPos2 = value; }
            }
            UInt32 actualPos2SubIndex;
            public UInt32 ActualPos2SubIndex
            {
                get { return actualPos2SubIndex; }
                set { actualPos2SubIndex = value; }
            }
            UInt32 targetPos1;
            public UInt32 TargetPos1
            {
                get { return targetPos1; }
                set { targetPos1 = value; }
            }
            UInt32 targetPos1SubIndex;
            public UInt32 TargetPos1SubIndex
            {
                get { return targetPos1SubIndex; }
                set { targetPos1SubIndex = value; }
            }
            UInt32 targetPos2;
            public UInt32 TargetPos2
            {
                get { return targetPos2; }
                set { targetPos2 = value; }
            }
            UInt32 targetPos2SubIndex;
            public UInt32 TargetPos2SubIndex
            {
                get { return targetPos2SubIndex; }
                set { targetPos2SubIndex = value; }
            }
            UInt32 targetVel1;
            public UInt32 TargetVel1
            {
                get { return targetVel1; }
                set { targetVel1 = value; }
            }
            UInt32 targetVel1SubIndex;
            public UInt32 TargetVel1SubIndex
            {
                get { return targetVel1SubIndex; }
                set { targetVel1SubIndex = value; }
            }
            UInt32 targetVel2;
            public UInt32 TargetVel2
            {
                get { return targetVel2; }
                set { targetVel2 = value; }
            }
            UInt32 targetVel2SubIndex;
            public UInt32 TargetVel2SubIndex
            {
                get { return targetVel2SubIndex; }
                set { targetVel2SubIndex = value; }
            }
            UInt32 coeOpMode1;
            public UInt32 CoeOpMode1
            {
                get { return coeOpMode1; }
                set { coeOpMode1 = value; }
            }
            UInt32 coeOpMode1SubIndex;
            public UInt32 CoeOpMode1SubIndex
            {
                get { return coeOpMode1SubIndex; }
                set { coeOpMode1SubIndex = value; }
            }
            UInt32 coeOpMode2;
            public UInt32 CoeOpMode2
            {
                get { return coeOpMode2; }
                set { coeOpMode2 = value; }
            }
            UInt32 coeOpMode2SubIndex;
            public UInt32 CoeOpMode2SubIndex
            {
                get { return coeOpMode2SubIndex; }
                set { coeOpMode2SubIndex = value; }
            }

            /// <summary>
            /// The defaults give axis 2 indices that are exactly 0x800 above axis 1, for example
            /// 0x6040 + 0x800 = 0x6840 for the control word and 0x607A + 0x800 = 0x687A for the
            /// target position.
            /// </summary>
            public SlaveMotionSettings()
            {
                Axis1Active = false;
                Axis2Active = false;
                OpMode1 = 8;
                OpMode2 = 8;
                Increments1 = 1000;
                Increments2 = 1000;
                // Both factors start at 0, unlike Increments, which start at 1000.
                IncrementFactor1 = 0;
                IncrementFactor2 = 0;
                Controlword1 = 0x6040;
                Controlword2 = 0x6840;
                Statusword1 = 0x6041;
                Statusword2 = 0x6841;
                ActualPos1 = 0x6064;
                ActualPos2 = 0x6864;
                TargetPos1 = 0x607A;
                TargetPos2 = 0x687A;
                TargetVel1 = 0x60FF;
                TargetVel2 = 0x68FF;
                CoeOpMode1 = 0x6060;
                CoeOpMode2 = 0x6860;
                // All twelve sub-indices start at 0, so each default object is addressed through
                // its first sub-entry.
                Controlword1SubIndex = 0;
                Controlword2SubIndex = 0;
                Statusword1SubIndex = 0;
                Statusword2SubIndex = 0;
                ActualPos1SubIndex = 0;
                ActualPos2SubIndex = 0;
                TargetPos1SubIndex = 0;
                TargetPos2SubIndex = 0;
                TargetVel1SubIndex = 0;
                TargetVel2SubIndex = 0;
                CoeOpMode1SubIndex = 0;
                CoeOpMode2SubIndex = 0;
            }
        }
    }
}
