/*
 * Master unit connection states, implicitly numbered 0 to 3; EDisconnected is the default.
 */
namespace SeldaLor
{
    public enum EcMasterUnitState
    {
        EDisconnected,
        EConnected,
        EConnectedAndBusScanned,
        EDisconnecting
    }
}
