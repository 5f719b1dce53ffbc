namespace SeldaLor
{
    using EcEniEngine;

    /// <summary>
    /// Names of the init command transitions; the same texts the engine writes and parses, as both
    /// transition enums share their values.
    /// </summary>
    public static class EcSlaveCfgInitCmdHelper
    {
        public static string GetTransitionName(EcSlaveCfgInitCmd.ETransition transition)
        {
            return EcEniSlaveInitCmd.ETransitionHelper.GetName((EcEniSlaveInitCmd.ETransition)transition);
        }
    }
}
