using System.Collections.Generic;
using System.Security.Principal;

namespace EcEniEngine
{
    /// <summary>
    /// Holds the engine configuration and relays engine notifications to subscribers.
    /// </summary>
    public class EcEniEngineApp
    {
        public delegate void NotificationHandler(EcEniEngineCode code, params object[] args);
        internal event NotificationHandler Notification;

        /// <summary>
        /// The one handler the owning file registers; it replaces an earlier one.
        /// </summary>
        internal void SetNotificationHandler(NotificationHandler handler)
        {
            this.Notification = handler;
        }
        /// <summary>
        /// Does nothing when no handler is attached. args reach handlers as the same array.
        /// </summary>
        public void Notify(EcEniEngineCode code, params object[] args)
        {
            if (this.Notification != null)
            {
                this.Notification(code, args);
            }
        }

        #region Configuration

        private Configuration _Configuration;

        internal Configuration Configuration
        {
            get { return this._Configuration; }
            set { this._Configuration = value; }
        }

        /// <summary>
        /// Version of the device descriptions the engine reads.
        /// </summary>
        public uint DeviceVersion { get; set; }

        internal Configuration.EsiHandling GetEsiHandling()
        {
            return this.Configuration.Esi;
        }

        #endregion Configuration


        #region Ctor

        public EcEniEngineApp()
        {
            this.Configuration = new Configuration();
        }

        /// <summary>
        /// Builds a new Configuration bound to this app on each call. It neither reads nor replaces
        /// the Configuration property.
        /// </summary>
        internal Configuration GetDefaultConfiguration()
        {
            return new Configuration(this);
        }

        #endregion Ctor

        #region Restrictions

        /// <summary>
        /// The licence states an engine check can answer with.
        /// </summary>
        public static class Restriction
        {
            public enum EStatus
            {
                /// <summary>
                /// No licence was found; nothing may pass.
                /// </summary>
                ENoLicence,
                eRestricted,
                ELimited,
                ENumberOfDevicesTooHighForEniFiles
            }
        }

        /// <summary>
        /// Keys of the data a limited licence hands out.
        /// </summary>
        public static class ResrictionData
        {
            public const string NumOfFramesKey = nameof(NumOfFramesKey);
            public const string LicenceKey = nameof(LicenceKey);
        }

        /// <summary>
        /// There is no licence source here, so the check always refuses and hands out no data.
        /// </summary>
        public static Restriction.EStatus CheckRestrictions(uint? numberOfDevices, out object restrictionData)
        {
            restrictionData = new Dictionary<string, string>();
            return Restriction.EStatus.ENoLicence;
        }

        #endregion Restrictions

        #region Helper functions
        public static string GetProductVersionData(string dataToCompare)
        {
            return null;
        }

        public static string GetCmdLineVersionInfo(string productName)
        {
            return null;
        }
        #endregion // Helper functions
    }
}
