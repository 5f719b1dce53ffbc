/*
 * Callback interface the host implements and EcViewPluginBase forwards to.
 */
namespace EcViewPlugin
{
    public interface IEcViewPluginChanged
    {
        void SendPluginNotification(object data, string msg);
        string LoadString(int langId);
        object ExecuteCmd(EcCmd cmd, object[] data);
    }
}
