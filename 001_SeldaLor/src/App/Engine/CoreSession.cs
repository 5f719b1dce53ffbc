namespace App.Engine
{
    using System.Collections.Generic;
    using EcEniEngine;

    /// <summary>
    /// The engine session of the older project classes: the ENI file instance (EcEniFile) that also
    /// holds the older root and ESI record objects.
    /// </summary>
    internal class CoreSession : EcEniFile
    {
        /// <summary>
        /// The owner of a session; it receives the engine notifications.
        /// </summary>
        public interface ICoreSession
        {
            void OnNotify(EcEniEngineCode code, params object[] args);
        }

        private class NotificationRelay : IErrorHandler
        {
            private readonly ICoreSession owner;

            public NotificationRelay(ICoreSession owner)
            {
                this.owner = owner;
            }

            public void HandleEniEngineNotification(EcEniEngineCode code, params object[] args)
            {
                this.owner.OnNotify(code, args);
            }
        }

        public CoreSession(ICoreSession owner, IEcDataIo dataIo)
            : base(owner != null ? new NotificationRelay(owner) : null, dataIo)
        {
            this.Master = new CoreRoot();
            this.Receiver = CoreRecord.Create(this.Master);
            this.SeverityOverrides = new Dictionary<EcEniEngineCode, EcEniEngineCode>();
        }

        internal CoreRoot Master { get; private set; }

        internal CoreRecord Receiver { get; private set; }

        /// <summary>
        /// Set while a serializer reads or writes the session, so that changes are not reported.
        /// </summary>
        internal bool IsEditing { get; set; }

        /// <summary>
        /// Engine codes whose reported severity is replaced while reading.
        /// </summary>
        internal Dictionary<EcEniEngineCode, EcEniEngineCode> SeverityOverrides { get; private set; }

        public static IEcDataIo DataIo
        {
            get { return GlobalIoManager; }
        }

        public static IEcDataIo GetDataIo()
        {
            return DataIo;
        }

        internal CoreRoot GetRoot()
        {
            return this.Master;
        }

        internal CoreRecord GetRecord()
        {
            return this.Receiver;
        }

        internal App.Outline.ConfigHandle GetConfigHandle()
        {
            return this.Device.Document;
        }
    }
}
