namespace EcViewModel
{
    // Ids of language texts that the code names instead of giving the number. They are kept apart
    // from the numbered ids used elsewhere, in the range 910000 and up.

    public static class LanguageId
    {
        public const int DiagFoeDownload = 910001;
        public const int DiagFoeUpload = 910002;
        public const int FoeDownloadFailed = 910003;
        public const int ReadCreateFOeFileFailed = 910004;
        public const int EniSlave = 910005;
        public const int EniNetwork = 910006;
        public const int InspectorSlave = 910007;
        public const int InspectorNetwork = 910008;
    }

    public static class LangInd
    {
        public const int NotifyEsiFilesUpdated = 910101;
        public const int PreparingPrint = 910102;
        public const int PrintPreviewTitleTopology = 910103;
        public const int PrintTitleTopology = 910104;
        public const int PrintTitleTopologyFixStructure = 910105;
        public const int SaveChanges = 910106;
        public const int LoadingConfiguration = 910107;
        public const int EepromNotAvailable = 910108;
    }

    public static class LangResource
    {
        public const int SelectScript = 910201;
        public const int ScriptError = 910202;
    }

    /// <summary>
    /// Texts of the get-started entries on the welcome page.
    /// </summary>
    public enum ID
    {
        eGetStarted0 = 910301,
        eGetStarted1,
        eGetStarted2,
        eGetStarted3,
        eGetStarted4,
        eGetStarted5
    }

    /// <summary>
    /// Texts of the cyclic task pages.
    /// </summary>
    public enum LanguageItems
    {
        ImageAmountFrames = 910401,
        DeleteElement,
        ErrorCyclicTaskStillInUse,
        BoxSyncUnit
    }

    /// <summary>
    /// Codes of the view model layer, reported through the error states like the engine and core
    /// codes.
    /// </summary>
    public enum EcViewModelCode
    {
        SelectConnection = 1,
        ToolBarInstanceAttachedInPieMode,
        NetworkIncomplete
    }

    public static class Utility
    {
        /// <summary>
        /// The slave ports by letter; PortE is the port an MDP module hangs on.
        /// </summary>
        public static class SlavePortName
        {
            public const EcEniEngine.EcEniSlave.SlavePort.PortName PortA = EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA;
            public const EcEniEngine.EcEniSlave.SlavePort.PortName PortB = EcEniEngine.EcEniSlave.SlavePort.PortName.EPortB;
            public const EcEniEngine.EcEniSlave.SlavePort.PortName PortC = EcEniEngine.EcEniSlave.SlavePort.PortName.EPortC;
            public const EcEniEngine.EcEniSlave.SlavePort.PortName PortD = EcEniEngine.EcEniSlave.SlavePort.PortName.EPortD;
            public const EcEniEngine.EcEniSlave.SlavePort.PortName PortE = EcEniEngine.EcEniSlave.SlavePort.PortName.EPortBackplane;
        }
    }
}
