/*
 * Nine master log levels, implicitly numbered in declaration order from 0 (ESilent) to 8
 * (EVerboseCyc).
 */
namespace SeldaLor
{
    public enum EMasterLogLevel
    {
        ESilent,
        EAny,
        ECritical,
        EError,
        EWarning,
        EInfo,
        EInfoApi,
        EVerbose,
        EVerboseCyc
    }
}
