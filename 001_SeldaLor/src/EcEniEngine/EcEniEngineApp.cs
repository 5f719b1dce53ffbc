using SeldaLor.UpgradeV30.EcMasterDotNet.Access;
using EcEniEngine.Parser;
using System.Security.Principal;
using EcEniEngine.ResourceManaging;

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
