namespace App.Engine
{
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
        }

        internal CoreRoot Master { get; private set; }

        internal CoreRecord Receiver { get; private set; }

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
