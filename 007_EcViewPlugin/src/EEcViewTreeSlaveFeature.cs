/*
 * Lists the optional slave capabilities that a tree slave can report as supported.
 */
namespace EcViewPlugin
{
    public enum EEcViewTreeSlaveFeature
    {
        EMdp,
        EMdpSafetyParaMapping,
        ECoe,
        ECoeOfflineOd,
        EDc,
        EFoe,
    };
}
