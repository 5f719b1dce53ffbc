/*
 * Declares the members an implementer supplies for handling notifications, RAS notifications,
 * status codes, log entries, errors and string lookups by id.
 */
using EcWrapperDotNet;

namespace EniImport
{
  interface IDeviceMonitor
  {
    void OnNotify(DN_NotifyType notifyType, DN_NotifyCode notifyCode, object data, string[] args);

    void OnRasNotify(DN_NotifyType notifyType, DN_RasNotifyCode notifyCode, object data, string[] args);

    void HandleStatus(string status, uint code);

    void WriteLog(DN_EC_LOG_TYPE logType, DN_EC_LOG_LEVEL logLevel, string message);

    void ReportError(ECError error, string message);

    /// <summary>
    /// The text is handed back through the ref parameter, since the method returns void.
    /// </summary>
    void GetStringById(uint id, ref string text);
  }
}
