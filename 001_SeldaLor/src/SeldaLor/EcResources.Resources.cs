using SeldaLor;

namespace EcResources
{
    /// <summary>
    /// Resource texts and names of the core. Texts return their own name (as the hidden string tables do);
    /// EMI property keys are the names EcEmi writes for the same properties; file names and format
    /// strings carry the placeholders their callers fill.
    /// </summary>
    internal static partial class Resources
    {
        /// <summary>
        /// The IDX values read from the string tables must stay equal to the keys EcEmi writes for
        /// the same properties, or stored properties are no longer found.
        /// </summary>
        public static string AUTO_PDO_UPLOAD_IDX => AppStrings.ResourceStrings.gG();
        public static string DEVICE_ASSIGNED_NETWORK_ADAPTER_IDX => AppStrings.ResourceStrings.GM();
        public static string DefaultTask => nameof(DefaultTask);
        /// <summary>
        /// Two placeholders after the name: Format with "a" and "b" gives "DevProjectTemplateScan a
        /// b"; string.Format throws when fewer arguments are passed than the placeholders use.
        /// </summary>
        public static string DevProjectTemplateScan => nameof(DevProjectTemplateScan) + " {0} {1}";
        public static string Dev_DefaultMasterName => nameof(Dev_DefaultMasterName);
        /// <summary>
        /// Three parts joined by underscores: arguments 1, 2 and 3 give "1_2_3".
        /// </summary>
        public static string Dev_DeviceId => "{0}_{1}_{2}";
        public static string Dev_General_Connect_Failed => nameof(Dev_General_Connect_Failed);
        public static string Dev_General_Connect_Failed_EoE => nameof(Dev_General_Connect_Failed_EoE);
        public static string Dev_IdentificationValueDatatype => za.aoq.iZ();
        public static string Dev_InvalidTopology_HcGroupParent => nameof(Dev_InvalidTopology_HcGroupParent);
        public static string Dev_InvalidTopology_PortTypeMismatch => nameof(Dev_InvalidTopology_PortTypeMismatch);
        public static string Dev_ScanForPdos_Success => nameof(Dev_ScanForPdos_Success) + " {0} {1}";
        public static string Dev_SetSlaveStateFailed => nameof(Dev_SetSlaveStateFailed) + " {0} {1}";
        public static string Distance => nameof(Distance);
        public static string ERROR_ARGUMENT_INVALID_DEVICE => nameof(ERROR_ARGUMENT_INVALID_DEVICE);
        public static string ERROR_ARGUMENT_NULL => nameof(ERROR_ARGUMENT_NULL);
        public static string ERROR_ARGUMENT_UNABLE_TO_CREATE => nameof(ERROR_ARGUMENT_UNABLE_TO_CREATE);
        public static string ERR_COPY_FILE => nameof(ERR_COPY_FILE);
        /// <summary>
        /// Three placeholders, each separated from the name and from the others by one space.
        /// </summary>
        public static string EcDevice_EEPROMNotFormattedAccordingToEtherCATStandard => nameof(EcDevice_EEPROMNotFormattedAccordingToEtherCATStandard) + " {0} {1} {2}";
        public static string EcDevice_SuccessfullyCreatedSlaveFromBus => nameof(EcDevice_SuccessfullyCreatedSlaveFromBus) + " {0}";
        public static string EcMasterDevice_Name => nameof(EcMasterDevice_Name);
        public static string EcMasterMinVersionHW07 => nameof(EcMasterMinVersionHW07);
        public static string EcMasterMinVersionSourceMac => nameof(EcMasterMinVersionSourceMac);
        /// <summary>
        /// "Master" gives "Master.emi"; string.Format writes a null argument as empty, giving
        /// ".emi".
        /// </summary>
        public static string EmiFileName => "{0}.emi";
        /// <summary>
        /// Numbered variant: "Master" and 2 give "Master_2.emi".
        /// </summary>
        public static string EmiNumberedFileName => "{0}_{1}.emi";
        public static string EttcE1453 => nameof(EttcE1453);
        public static string EttcE1454 => nameof(EttcE1454);
        public static string EttcE1455 => nameof(EttcE1455);
        public static string EttcE1456 => nameof(EttcE1456);
        public static string EttcE1457 => nameof(EttcE1457);
        public static string EttcE1458 => nameof(EttcE1458);
        public static string EttcE1459 => nameof(EttcE1459);
        public static string INF_COPY_FILE_TO => nameof(INF_COPY_FILE_TO);
        public static string INIT_CMDS_RETRIES_IDX => AppStrings.ResourceStrings.Gj();
        public static string Info_AdjustEni => nameof(Info_AdjustEni);
        public static string MADE_CHANGES => nameof(MADE_CHANGES);
        public static string MASTER_ACCEPT_THIRD_PARTY_FRAMES_IDX => AppStrings.ResourceStrings.go();
        public static string MASTER_ALIAS_ADDRESSING_IDX => AppStrings.ResourceStrings.gI();
        /// <summary>
        /// Unlike the neighbouring IDX keys, this one, MASTER_KEEP_ALIVE_TIME_IDX,
        /// MASTER_TARGET_AMS_NET_ID_IDX and MASTER_TIMEOUT_IDX return their own name.
        /// </summary>
        public static string MASTER_BACKUP_SOURCE_PORT_IDX => nameof(MASTER_BACKUP_SOURCE_PORT_IDX);
        public static string MASTER_CONTINUOUS_RUNTIME_MEASUREMENT_IDX => AppStrings.ResourceStrings.Gk();
        public static string MASTER_COPY_ENI_PATH_IDX => AppStrings.ResourceStrings.gM();
        public static string MASTER_CREATE_ALIAS_SLAVE_NAME_IDX => AppStrings.ResourceStrings.gj();
        public static string MASTER_CYCLE_TIME_IDX => AppStrings.ResourceStrings.Ci();
        public static string MASTER_CYCLE_TIME_SPEC_IDX => AppStrings.ResourceStrings.GH();
        public static string MASTER_DIAGNOSIS_CYCLE_TIME_IDX => AppStrings.ResourceStrings.GI();
        public static string MASTER_DIAG_DCM_IDX => AppStrings.ResourceStrings.GJ();
        public static string MASTER_DIAG_DCM_SPEC_IDX => AppStrings.ResourceStrings.gc();
        public static string MASTER_FEATURE_CYCLIC_FRAME_COUNTER_IDX => AppStrings.ResourceStrings.Gh();
        public static string MASTER_FEATURE_CYCLIC_FRAME_COUNTER_IDX_DEFAULT_VALUE_IDX => AppStrings.ResourceStrings.CG();
        public static string MASTER_FEATURE_CYCLIC_FRAME_COUNTER_SPEC_IDX => AppStrings.ResourceStrings.ga();
        public static string MASTER_FEATURE_CYCLIC_FRAME_LAYOUT_IDX => AppStrings.ResourceStrings.FJ();
        public static string MASTER_FEATURE_PROCESS_IMAGE_LAYOUT_IDX => AppStrings.ResourceStrings.Fi();
        public static string MASTER_IP_IDX => AppStrings.ResourceStrings.gp();
        public static string MASTER_KEEP_ALIVE_TIME_IDX => nameof(MASTER_KEEP_ALIVE_TIME_IDX);
        public static string MASTER_NAME_IDX => AppStrings.ResourceStrings.Gz();
        public static string MASTER_REQUEST_STATE_IDX => AppStrings.ResourceStrings.Gi();
        public static string MASTER_REQUEST_STATE_SPEC_IDX => AppStrings.ResourceStrings.gB();
        public static string MASTER_SKIP_DC_SETUP_IDX => AppStrings.ResourceStrings.GK();
        public static string MASTER_SOURCE_PORT_IDX => AppStrings.ResourceStrings.gq();
        public static string MASTER_SYNC_WINDOW_IDX => AppStrings.ResourceStrings.GL();
        public static string MASTER_SYSTEM_TIME_64BIT_IDX => AppStrings.ResourceStrings.Gl();
        public static string MASTER_TARGET_AMS_NET_ID_IDX => nameof(MASTER_TARGET_AMS_NET_ID_IDX);
        public static string MASTER_TIMEOUT_IDX => nameof(MASTER_TIMEOUT_IDX);
        public static string MDP_INIT_SETTINGS_IDX => AppStrings.ResourceStrings.gF();
        public static string MULTIPLE_TEMPLATES => nameof(MULTIPLE_TEMPLATES);
        public static string MasterUnit_ReadDataFromMasterFailed => nameof(MasterUnit_ReadDataFromMasterFailed) + " {0} {1}";
        public static string Master_STATION_ADDRESS_START_IDX => AppStrings.ResourceStrings.ge();
        /// <summary>
        /// Three placeholders, filled in the order of the arguments.
        /// </summary>
        public static string McEcMasterStateIs => nameof(McEcMasterStateIs) + " {0} {1} {2}";
        public static string McGetStateNotFoundWithin => nameof(McGetStateNotFoundWithin) + " {0}";
        /// <summary>
        /// NONE returns the text "NONE" and SYMBOL_EMPTY returns its own name, so neither of them
        /// equals an empty string.
        /// </summary>
        public static string NONE => nameof(NONE);
        public static string NetCfgFilterValueName => nameof(NetCfgFilterValueName);
        public static string NetCfgPrefix1 => nameof(NetCfgPrefix1);
        public static string NetCfgPrefix2 => nameof(NetCfgPrefix2);
        public static string ONLY_ONE_TEMPLATE => nameof(ONLY_ONE_TEMPLATE);
        /// <summary>
        /// Each operator has a word entry and a _SYMBOL entry, and both return their own name; a
        /// symbol entry yields the member name, not an operator character.
        /// </summary>
        public static string PROPERTY_TRIGGER_OPERATOR_AND => nameof(PROPERTY_TRIGGER_OPERATOR_AND);
        public static string PROPERTY_TRIGGER_OPERATOR_AND_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_AND_SYMBOL);
        public static string PROPERTY_TRIGGER_OPERATOR_EQUAL => nameof(PROPERTY_TRIGGER_OPERATOR_EQUAL);
        public static string PROPERTY_TRIGGER_OPERATOR_EQUAL_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_EQUAL_SYMBOL);
        public static string PROPERTY_TRIGGER_OPERATOR_GREATER => nameof(PROPERTY_TRIGGER_OPERATOR_GREATER);
        public static string PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL => nameof(PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL);
        public static string PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_GREATEREQUAL_SYMBOL);
        public static string PROPERTY_TRIGGER_OPERATOR_GREATER_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_GREATER_SYMBOL);
        public static string PROPERTY_TRIGGER_OPERATOR_NOTEQUAL => nameof(PROPERTY_TRIGGER_OPERATOR_NOTEQUAL);
        public static string PROPERTY_TRIGGER_OPERATOR_NOTEQUAL_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_NOTEQUAL_SYMBOL);
        public static string PROPERTY_TRIGGER_OPERATOR_SMALLER => nameof(PROPERTY_TRIGGER_OPERATOR_SMALLER);
        public static string PROPERTY_TRIGGER_OPERATOR_SMALLEREQUAL => nameof(PROPERTY_TRIGGER_OPERATOR_SMALLEREQUAL);
        public static string PROPERTY_TRIGGER_OPERATOR_SMALLEREQUAL_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_SMALLEREQUAL_SYMBOL);
        public static string PROPERTY_TRIGGER_OPERATOR_SMALLER_SYMBOL => nameof(PROPERTY_TRIGGER_OPERATOR_SMALLER_SYMBOL);
        public static string Remote_Failed => nameof(Remote_Failed);
        public static string Remote_Success => nameof(Remote_Success);
        public static string SLX350_MASTER_NAME => nameof(SLX350_MASTER_NAME);
        public static string SYMBOL_EMPTY => nameof(SYMBOL_EMPTY);
        public static string SYSTRAY_NOTIFY_ANY => nameof(SYSTRAY_NOTIFY_ANY);
        public static string SYSTRAY_NOTIFY_NOTIFIER => nameof(SYSTRAY_NOTIFY_NOTIFIER);
        public static string SYSTRAY_NOTIFY_RECORDER => nameof(SYSTRAY_NOTIFY_RECORDER);
        public static string SYSTRAY_NOTIFY_SCANNER => nameof(SYSTRAY_NOTIFY_SCANNER);
        public static string SYSTRAY_NOTIFY_SDC_DIAGBIT => nameof(SYSTRAY_NOTIFY_SDC_DIAGBIT);
        public static string SYSTRAY_NOTIFY_SDC_SCANBIT => nameof(SYSTRAY_NOTIFY_SDC_SCANBIT);
        public static string SYSTRAY_NOTIFY_SDC_STATE => nameof(SYSTRAY_NOTIFY_SDC_STATE);
        public static string SYSTRAY_NOTIFY_SLAVE_DIAGMESG => nameof(SYSTRAY_NOTIFY_SLAVE_DIAGMESG);
        public static string SaveSnapshotFailed => nameof(SaveSnapshotFailed);
        /// <summary>
        /// One placeholder: 7 gives "TextDpV0SlaveFormat 7".
        /// </summary>
        public static string TextDpV0SlaveFormat => nameof(TextDpV0SlaveFormat) + " {0}";
        public static string TextEl6731Master => nameof(TextEl6731Master);
        public static string TextModuleFormat => nameof(TextModuleFormat) + " {0} {1}";
        public static string UNKNOWN_PROPERTY_ARGUMENT => nameof(UNKNOWN_PROPERTY_ARGUMENT);
        public static string UnableToOpenEmiFile => nameof(UnableToOpenEmiFile) + " {0}";
    }
}
