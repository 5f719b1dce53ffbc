/*
 * Holds one application session. The constructor creates the configuration, the ENI file and the
 * EMI manager, then loads the EMI manager. The instance passes itself to EcEniFile and implements
 * that type's error-handler interface. Core errors raised through RaiseCoreError travel by the
 * CoreError event to CoreNotificationHandler, which forwards them to the optional handler given at
 * construction. Dispose releases the objects the session owns.
 */
using EcEniEngine;
using System;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
  public class EcAppInstance : EcEniFile.IErrorHandler, IDisposable
  {
    private readonly EcAppInstance.IErrorHandler errorHandler;

    internal event EcAppInstance.ID_EXCEPTION CoreError;

    public EcEniFile EniFile { get; private set; }

    public EcEmiManager EmiManager { get; private set; }

    public EcConfiguration Configuration { get; private set; }

    public EcEniEngineApp EniEngine
    {
      get
      {
        return this.EniFile.EniEngine;
      }
    }

    public EcEsiManager EsiManager
    {
      get
      {
        return this.EniFile.EsiManager;
      }
    }

    public bool HideErrors { get; set; }

    public static IEcDataIo GlobalIoManager
    {
      get
      {
        return EcEniFile.GlobalIoManager;
      }
    }

    internal void RaiseCoreError(SeldaLorCode code, params object[] args)
    {
      // While HideErrors is set, nothing is forwarded, not even to the handler subscribed in the
      // constructor.
      if (this.HideErrors || this.CoreError == null)
        return;
      this.CoreError(code, args);
    }

    public EcAppInstance(EcAppInstance.IErrorHandler errorHandler = null, IEcDataIo ioManager = null)
    {
      this.errorHandler = errorHandler;
      this.Configuration = EcConfiguration.Create(this);
      // This subscription makes each RaiseCoreError call that is not hidden reach
      // CoreNotificationHandler, and from there the error handler.
      this.CoreError += new EcAppInstance.ID_EXCEPTION(this.CoreNotificationHandler);
      this.EniFile = new EcEniFile(this, ioManager);
      this.EmiManager = new EcEmiManager();
      this.EmiManager.Load();
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // When called with false, nothing is released.
      if (!disposing)
        return;
      this.EniFile.Dispose();
      this.EniFile = (EcEniFile) null;
      this.EmiManager = (EcEmiManager) null;
      // Each device is disposed before the list is cleared and the configuration dropped.
      foreach (EcDevice device in this.Configuration.Devices)
        device.Dispose();
      this.Configuration.Devices.Clear();
      this.Configuration = (EcConfiguration) null;
    }

    public void HandleEniEngineNotification(EcEniEngineCode code, params object[] args)
    {
      // With no handler supplied, notifications are discarded.
      if (this.errorHandler == null)
        return;
      this.errorHandler.HandleEniEngineNotification(code, args);
    }

    public void CoreNotificationHandler(SeldaLorCode code, params object[] args)
    {
      if (this.errorHandler == null)
        return;
      this.errorHandler.HandleCoreNotification(code, args);
    }

    public interface IErrorHandler
    {
      void HandleEniEngineNotification(EcEniEngineCode code, params object[] args);

      void HandleCoreNotification(SeldaLorCode code, params object[] args);
    }

    internal delegate void ID_EXCEPTION(SeldaLorCode code, params object[] args);
  }
}
