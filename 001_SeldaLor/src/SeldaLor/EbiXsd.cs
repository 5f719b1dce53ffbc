namespace SeldaLor
{
    /// <summary>
    /// Element and attribute names of the MDP module entries of an EBI file; like the other EBI names
    /// (Localization.Messages) each returns its own name.
    /// </summary>
    public static class EbiXsd
    {
        public static class Node
        {
            public static string Slot => nameof(Slot);
            public static string SlotEdit => nameof(SlotEdit);
        }

        public static class Field
        {
            public static string ModuleIdentHex => nameof(ModuleIdentHex);
            public static string Name => nameof(Name);
            public static string NrHex => nameof(NrHex);
        }
    }

    /// <summary>
    /// Messages of the EBI import of MDP modules; each returns its own name.
    /// </summary>
    public static class EbiMsgs
    {
        public static string MsgEbiCfgCanotAddMdpModuleModuleNotExistent => nameof(MsgEbiCfgCanotAddMdpModuleModuleNotExistent);
        public static string MsgEbiCfgCanotAddMdpModuleSlotAlsoUsed => nameof(MsgEbiCfgCanotAddMdpModuleSlotAlsoUsed);
        public static string MsgEbiCfgCanotAddMdpModuleSlotNotExistent => nameof(MsgEbiCfgCanotAddMdpModuleSlotNotExistent);
        public static string MsgEbiCfgConnotEditMdpModuleNameIsNotSet => nameof(MsgEbiCfgConnotEditMdpModuleNameIsNotSet);
        public static string MsgEbiCfgConnotEditMdpModuleSlotNotExistent => nameof(MsgEbiCfgConnotEditMdpModuleSlotNotExistent);
        public static string MsgEbiCfgConnotEditMdpModuleSlotNotUsedByModule => nameof(MsgEbiCfgConnotEditMdpModuleSlotNotUsedByModule);
        public static string MsgEbiCfgConnotRemoveMdpModuleNotPresent => nameof(MsgEbiCfgConnotRemoveMdpModuleNotPresent);
    }
}
