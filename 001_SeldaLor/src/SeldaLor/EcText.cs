namespace SeldaLor
{
    /// <summary>
    /// Texts and data type names of the slave simulator and diagnosis. Texts return their own name
    /// (as the hidden string tables do); formats carry the placeholders their callers fill; data type
    /// names are the ESI type names they are compared with.
    /// </summary>
    public class EcText
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps others from being made.
        /// </summary>
        private static readonly EcText s_instance = new EcText();

        public static EcText Instance { get { return s_instance; } }

        private EcText()
        {
        }

        /// <summary>
        /// These members return their own names through nameof, so renaming a member changes the
        /// text it returns.
        /// </summary>
        public string BIT2 => nameof(BIT2);
        public string BIT3 => nameof(BIT3);
        public string BOOL => nameof(BOOL);
        /// <summary>
        /// Unlike its neighbours, Bit1 returns "BIT1" in capitals, not its member name.
        /// </summary>
        public string Bit1 => "BIT1";
        public string Constant1 => nameof(Constant1);
        public string DINT => nameof(DINT);
        public string DeviceProfile => nameof(DeviceProfile);
        public string EcSlaveFailedToGetMasterInfo => nameof(EcSlaveFailedToGetMasterInfo);
        public string EcSlaveFailedToStartMaster => nameof(EcSlaveFailedToStartMaster);
        /// <summary>
        /// Callers fill the placeholders: two here and in the OD texts, three in the EEPROM and
        /// register texts. Changing the count breaks string.Format at the callers.
        /// </summary>
        public string GenerateOfflineOdFailedDescription => nameof(GenerateOfflineOdFailedDescription) + " {0} {1}";
        public string GenerateOnlineEepromFailedDescription => nameof(GenerateOnlineEepromFailedDescription) + " {0} {1} {2}";
        public string GenerateOnlineOdFailedDescription => nameof(GenerateOnlineOdFailedDescription) + " {0} {1}";
        public string GenerateOnlineRegisterFailedDescription => nameof(GenerateOnlineRegisterFailedDescription) + " {0} {1} {2}";
        public string INT => nameof(INT);
        public string InternalErrorNullOrEmptyArgument => nameof(InternalErrorNullOrEmptyArgument);
        public string LINT => nameof(LINT);
        /// <summary>
        /// A literal language key, not the member name.
        /// </summary>
        public string LangKeyDefault => "en";
        public string OCTET_STRING => nameof(OCTET_STRING);
        public string REAL => nameof(REAL);
        public string REAL32 => nameof(REAL32);
        public string ReadCompleteEepromFailed => nameof(ReadCompleteEepromFailed) + " {0} {1}";
        public string ReadEscRegisterFailed => nameof(ReadEscRegisterFailed) + " {0} {1}";
        public string RemoteSimulationMinVersion => nameof(RemoteSimulationMinVersion);
        public string RemoteSimulationMinVersionRunning => nameof(RemoteSimulationMinVersionRunning);
        public string SINT => nameof(SINT);
        public string STRING => nameof(STRING);
        public string SimulationTypeDefault => nameof(SimulationTypeDefault);
        public string StartRemoteSimulationNotPossible => nameof(StartRemoteSimulationNotPossible);
        public string UDINT => nameof(UDINT);
        public string UINT => nameof(UINT);
        public string UINT16 => nameof(UINT16);
        public string UINT32 => nameof(UINT32);
        public string UINT64 => nameof(UINT64);
        public string ULINT => nameof(ULINT);
        public string USINT => nameof(USINT);
        public string WriteCoeEntryNotSupportedType => nameof(WriteCoeEntryNotSupportedType);
    }
}
