using System;
using System.Threading;
using EcEniEngine;
using EcResources;

namespace SeldaLor
{
    /// <summary>
    /// This class represents one instance of a ecCfg application, which contains one or more dependent devices
    /// (an EcMasterApp instance of a MasterUnit would contain an EcAppInstance for the ETherCAT master a connected EcEmiEniManager to manage devices)
    /// </summary>
    /// 
    public class EcAppInstance : EcEniEngine.EcEniFile.IErrorHandler, IDisposable
    {
        /// <summary>
        /// Internal, so only code inside this assembly can subscribe to core notifications.
        /// </summary>
        internal delegate void CoreNotificationCallback(SeldaLorCode code, params Object[] args);

        private CoreNotificationCallback coreNotificationHandlers;
        private readonly IErrorHandler errorHandler;

        /// <summary>
        /// attaches a handler in order to be informed about notifications of the core library
        /// </summary>
        internal void AddCoreNotificationHandler(CoreNotificationCallback handler)
        {
            // Lock-free add. The combined delegate is published only if no other thread replaced
            // the field in the meantime; otherwise the loop retries with the newer value.
            CoreNotificationCallback current = coreNotificationHandlers;
            CoreNotificationCallback previous;
            do
            {
                previous = current;
                // Delegate.Combine accepts a null first argument, so the first subscriber needs no
                // special case.
                CoreNotificationCallback combined = (CoreNotificationCallback)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref coreNotificationHandlers, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// detaches a handler that was attached with AddCoreNotificationHandler
        /// </summary>
        internal void RemoveCoreNotificationHandler(CoreNotificationCallback handler)
        {
            CoreNotificationCallback current = coreNotificationHandlers;
            CoreNotificationCallback previous;
            do
            {
                previous = current;
                // Delegate.Remove removes the last matching occurrence. Removing a handler that
                // was never added leaves the list unchanged, so the loop ends after one pass.
                CoreNotificationCallback reduced = (CoreNotificationCallback)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref coreNotificationHandlers, reduced, previous);
            }
            while (current != previous);
        }

        internal void RaiseCoreNotification(SeldaLorCode code, params object[] args)
        {
            // When HideErrors is set, every core notification is dropped, including the one
            // forwarded to the external error handler.
            if (HideErrors)
            {
                return;
            }

            // The field is copied to a local first, so a concurrent Remove that leaves it null
            // cannot cause a null call between the check and the invocation.
            CoreNotificationCallback handlers = coreNotificationHandlers;
            if (handlers != null)
            {
                handlers(code, args);
            }
        }

        /// <summary>
        /// Reports that an error counter of a slave port went up: the code's text takes the count, the
        /// port number and the slave address.
        /// </summary>
        internal void EvaluateReportLatchedNotification(SeldaLorCode code, object address, string portName, object count, object portNumber)
        {
            RaiseCoreNotification(code, count, portNumber, address, portName);
        }

        /// <summary>
        /// File filters of the files the program reads from its folders.
        /// </summary>
        public static class IoComponents
        {
            public const string EmiFilter = ".emi";
        }

        public static IEcFileIo GlobalIoManager
        {
            get
            {
                // The "as" cast yields null when the global file IO object does not implement
                // IEcFileIo.
                return EcFileManager.GlobalFileIo as IEcFileIo;
            }
        }

        public EcEniEngine.EcEniFile EniFile { get; private set; }
        public EcEmiManager EmiManager { get; private set; }
        /// <summary>
        /// provides access to the cfg configuration
        /// </summary>
        public EcConfiguration Configuration { get; private set; }
        /// <summary>
        /// Provides access to the "EcEngine" part of the ENI that represents the ETherCAT Master
        /// </summary>
        public EcEniEngineApp EniEngine
        {
            get
            {
                // Throws once Dispose has set EniFile to null.
                return EniFile.EniEngine;
            }
        }
        /// <summary>
        /// returns an EcEsiManager (that can be modified in order to use an available cached ESI file for every device, polulate the manager accordingly first)
        /// </summary>
        public EcEsiManager EsiManager
        {
            get
            {
                return EniFile.EsiManager;
            }
        }
        /// <summary>
        /// user can set an instance that implements IEcEsiFinder for setting up the EsiFinder (which has to implement the IEcEsiFinder interface)
        /// </summary>
        public IEcEsiFinder EsiFinder { get; set; }

        public bool HideErrors { get; set; }

        /// <summary>
        /// This constructor takes an optional IErrorHandler instance and initializes all required sub modules.
        /// </summary>
        public EcAppInstance(IErrorHandler errorHandler = null, IEcFileIo ioManager = null)
        {
            // The handler is stored before any submodule is created, so notifications raised
            // during construction already reach it.
            this.errorHandler = errorHandler;

            // Configuration is created before the notification handler is attached. Notifications
            // raised inside Create are therefore not forwarded yet.
            Configuration = EcConfiguration.Create(this);

            // The instance subscribes to its own notifications so that they are forwarded to the
            // external error handler.
            AddCoreNotificationHandler(CoreNotificationHandler);

            // This instance is passed as the ENI file's IErrorHandler, so ENI engine notifications
            // also reach the external handler.
            EniFile = new EcEniFile(this, ioManager);
            // The file access becomes the global one that GlobalIoManager hands out; a null
            // argument keeps the one of an earlier instance, as EcEniFile does.
            if (ioManager != null)
            {
                EcFileManager.GlobalFileIo = ioManager;
            }
            EmiManager = new EcEmiManager();
            EmiManager.Load();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed members are released. A call with disposing set to false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // The null checks and resets to null let Dispose be called more than once without
            // disposing a member twice.
            if (EniFile != null)
            {
                EniFile.Dispose();
                EniFile = null;
            }

            // EmiManager is only detached, not disposed.
            EmiManager = null;

            if (Configuration != null)
            {
                Configuration.Dispose();
                Configuration = null;
            }
        }

        #region IErrorHandler implementation
        public void HandleEniEngineNotification(EcEniEngineCode code, params Object[] args)
        {
            // Without an external handler, the notification is silently ignored.
            if (this.errorHandler != null)
            {
                this.errorHandler.HandleEniEngineNotification(code, args);
            }
        }

        /// <summary>
        /// Invoked through the core notification chain, so HideErrors is already applied before
        /// this point.
        /// </summary>
        public void CoreNotificationHandler(SeldaLorCode code, params Object[] args)
        {
            if (this.errorHandler != null)
            {
                this.errorHandler.HandleCoreNotification(code, args);
            }
        }
        #endregion

        /// <summary>
        /// this interface has to be implemented by a programmer using this module;
        /// one instance of the classed implementing this interface can be passed to the constructor of this (EcAppInstance) class.
        /// the methodes of this interface are called in case of error
        /// if no instance is passed the notifications are ignored
        /// </summary>
        public interface IErrorHandler
        {
            void HandleEniEngineNotification(EcEniEngineCode code, params Object[] args);
            void HandleCoreNotification(SeldaLorCode code, params Object[] args);
        }                
    }
}
