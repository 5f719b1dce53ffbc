/*
 * Holds one application session: the constructor builds a configuration, an ENI file that reports
 * back to this instance, and a loaded EMI manager, and subscribes its own core handler to the
 * notification event. Engine notifications coming from the ENI file and core notifications raised
 * here both end at the optional external handler given at construction. Dispose releases these
 * objects again.
 */
using System;
using System.Collections.Generic;

using EcEniEngine;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    public class EcAppInstance : EcEniFile.IErrorHandler, IDisposable
    {
        internal delegate void NotificationHandler(SeldaLorCode code, params object[] args);
        NotificationHandler         notification;
        readonly IErrorHandler      errorHandler;
        EcEniFile                   eniFile;
        EcEmiManager                emiManager;
        EcConfiguration             configuration;
        IEcEsiFinder                esiFinder;
        
        bool                        hideErrors;

        /// <summary>
        /// Each accessor locks on this because Delegate.Combine and Delegate.Remove return a new
        /// delegate, so an unlocked read-modify-write could lose a concurrent subscription.
        /// </summary>
        internal event NotificationHandler Notification   
        { 
            add    { lock(this) notification = (NotificationHandler)Delegate.Combine(notification, value); }
            remove { lock(this) notification = (NotificationHandler)Delegate.Remove(notification, value);  }
        }

        /// <summary>
        /// With HideErrors set, every subscriber is skipped, including the core handler wired in
        /// the constructor, so the external handler gets no core notifications; engine
        /// notifications through HandleEniEngineNotification do not check this flag.
        /// </summary>
        internal void RaiseNotification(SeldaLorCode d, params object[] args)
        {
            if (HideErrors == true)
                return; 

            if (notification != null)
                notification(d, args);
        }

        public interface IErrorHandler
        {
            void HandleEniEngineNotification(EcEniEngineCode code, params object[] args);
            void HandleCoreNotification(SeldaLorCode code, params object[] args);
        }

        public EcEniFile      EniFile       
        {
            get { return eniFile; }
            private set { eniFile = value;  }
        }
        public EcEmiManager   EmiManager    
        { 
            get { return emiManager; }
            private set { emiManager = value; }
        }
        public EcConfiguration Configuration 
        { 
            get { return configuration; }
            private set { configuration = value; }
        }
            
        /// <summary>
        /// Both properties go through EniFile, so they throw NullReferenceException once Dispose
        /// has set it to null.
        /// </summary>
        public EcEniEngineApp       EniEngine  { get { return EniFile.EniEngine;  } }
        public EcEsiManager         EsiManager { get { return EniFile.EsiManager; } }
        public IEcEsiFinder         EsiFinder  { get { return esiFinder;          } set { esiFinder = value; } }

        public bool HideErrors
        {
            get { return hideErrors; }
            set { hideErrors = value; }
        }

        public static IEcDataIo GlobalIoManager { get { return EcEniFile.GlobalIoManager; } }

        public EcAppInstance(IErrorHandler errorHandler = null, IEcDataIo ioManager = null)
        {
            this.errorHandler = errorHandler;

            Configuration   = EcConfiguration.Create(this);
            Notification    += new NotificationHandler(CoreNotificationHandler);

            // The ENI file receives this instance, which is how its engine notifications reach
            // HandleEniEngineNotification.
            EniFile         = new EcEniFile(this, ioManager);
            
            EmiManager      = new EcEmiManager();
            EmiManager.Load();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work: devices are disposed before their list is cleared, and
        /// then the Configuration reference is dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            EniFile.Dispose();
            EniFile = null;

            EmiManager = null;

            foreach (EcDevice r in Configuration.Devices)
                r.Dispose();
            Configuration.Devices.Clear();

            Configuration = null;
        }

        #region EcEniFile.IErrorHandler Members

        /// <summary>
        /// Forwards engine notifications unchanged; without an external handler they are silently
        /// discarded.
        /// </summary>
        public void HandleEniEngineNotification(EcEniEngineCode code, params object[] args)
        {
            if (errorHandler != null)
                errorHandler.HandleEniEngineNotification(code, args);
        }

        #endregion

        /// <summary>
        /// Receives core notifications through the Notification event subscription made in the
        /// constructor.
        /// </summary>
        public void CoreNotificationHandler(SeldaLorCode code, params object[] args)
        {
            if (errorHandler != null)
                errorHandler.HandleCoreNotification(code, args);
        }
    }
}
