/*
 * EtherCAT states, implicitly numbered 0 to 5; inserting a member renumbers every member after it.
 */
namespace SeldaLor
{
    public enum EcEtherCatState
    {
        EUnknown,
        EInit,
        EPreop,
        ESafeop,
        EOp,
        EBootstrap
    }
}
