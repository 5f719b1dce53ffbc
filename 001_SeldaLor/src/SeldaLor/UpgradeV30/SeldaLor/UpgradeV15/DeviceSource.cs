using System;
using EcEniEngine;
using System.IO;
using App.Engine;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
/// <summary>
/// Represents an instance of the core. Creating this class triggers the initialization of the core
/// module.
/// </summary>
internal class DeviceSource : CoreSession.ICoreSession, IDisposable
{
    #region Events

    /// <summary>
    /// Event is fired whenever the core has information to share.
    /// </summary>
    internal event Callback Notify;

    #endregion

    #region Construction, Destruction

    /// <summary>
    /// Core can be initialized with an optional call back method to fetch
    /// notifications/information from the core module.
    /// </summary>
    /// <param name="handler">Notification/Information handler</param>
    /// <param name="dataIo">Data-IO component required by some ENI features.</param>
    public DeviceSource(ICallback handler = null, IEcDataIo dataIo = null)
    {
        // The handler is stored before the Configuration and CoreSession are created, since both
        // receive this instance and may raise notifications while they are being built.
        m_Handler = handler;
        Configuration = EcConfiguration.Create(this);
        // OnNotify is subscribed before the session exists, so events raised through OnCallback
        // reach the handler from the start.
        Notify += new Callback(OnNotify);
        Interface = new CoreSession(this, dataIo);
        EmiManager = new EcEmiManager();
        // Device descriptions are loaded as part of construction, so the manager is already
        // populated when the constructor returns.
        EmiManager.Load();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the explicit Dispose path releases anything. A call with disposing false does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing || IsDisposed)
        {
            return;
        }

        IsDisposed = true;
        Interface.Dispose();
        Interface = null;

        EmiManager = null;

        // Each device is disposed before the list is cleared, so no device is dropped without
        // being disposed.
        foreach (EcDevice device in Configuration.Devices)
        {
            device.Dispose();
        }
        Configuration.Devices.Clear();
        Configuration = null;
    }

    #endregion

    #region Cores callback handling

    internal delegate void Callback(SeldaLorCode code, params object[] args);

    /// <summary>
    /// Events are dropped once IsDisposed is true. With no subscriber the event is simply ignored.
    /// </summary>
    internal void OnCallback(SeldaLorCode code, params Object[] args)
    {
        if (IsDisposed)
        {
            return;
        }

        if (Notify != null)
        {
            Notify(code, args);
        }
    }

    /// <summary>
    /// The handler is optional, so without one notifications are discarded.
    /// </summary>
    public void OnNotify(EcEniEngineCode code, params object[] args)
    {
        if (m_Handler != null)
        {
            m_Handler.Notify(code, args);
        }
    }

    public void OnNotify(SeldaLorCode code, params object[] args)
    {
        if (m_Handler != null)
        {
            m_Handler.Notify(code, args);
        }
    }

    readonly ICallback m_Handler;

    public interface ICallback
    {
        void Notify(EcEniEngineCode code, params object[] args);
        void Notify(SeldaLorCode code, params object[] args);
    }

    #endregion

    #region Public interface

    internal CoreSession Interface { get; private set; }
    public EcEmiManager EmiManager { get; private set; }
    public EcConfiguration Configuration { get; private set; }
    internal CoreRoot Master { get { return Interface.Master; } }
    internal CoreRecord Receiver { get { return Interface.Receiver; } }

    public bool IsDisposed { get; set; }

    /// <summary>
    /// Set while a configuration of this source is upgraded step by step.
    /// </summary>
    internal bool IsUpgrading { get; private set; }

    internal void SetUpgrading(bool upgrading)
    {
        IsUpgrading = upgrading;
    }

    /// <summary>
    /// The core session the devices of this source take their ESI context from.
    /// </summary>
    internal CoreSession GetContext()
    {
        return Interface;
    }

    internal void SetContext(CoreSession context)
    {
        Interface = context;
    }

    /// <summary>
    /// A static pass-through to CoreSession.DataIo. It does not depend on any DeviceSource
    /// instance.
    /// </summary>
    public static IEcDataIo DataIo { get { return CoreSession.DataIo; } }

    #endregion
}
}
