namespace EcResources.Logger
{
    /// <summary>
    /// Each member without an explicit value is the previous value plus one, so inserting, removing
    /// or reordering a member renumbers every code after it up to the next explicit value. Add new
    /// codes only at the end of a class block or into a known gap.
    /// </summary>
    public enum LogMsg
    {
        // not used message id
        EUnknown = 0,


        // Information class (4000..4099)
        // These message ids can be used if something outstanding happedn or if EtherCAT® state was accomplished.
        EInfBase = 4000,
        /// <summary>
        /// Implicit numbering starts here: EInfStartup is 4001 and the run goes on to
        /// EInfConfigFileVersion at 4008.
        /// </summary>
        EInfStartup,                            // EC-EtherCAT Master V%d.%d.%d.%d successfully started.
        EInfShutdown,                           // EC-EtherCAT Master V%d.%d.%d.%d successfully stopped.
        EInfLoadedConfigFile,                   // Configuration file %s successfully loaded.
        EInfSavedConfigFile,                    // Configuration file %s successfully saved.
        EInfSavedEniFile,                       // EtherCAT® Network Information file %s successfully saved.
        EInfSavedSnapshot,                      // EC-EtherCAT Master V%d.%d.%d.%d successfully saved snapshot @ %s.
        EInfMaxCountOfSnapshotsReached,         // EC-EtherCAT Master V%d.%d.%d.%d successfully saved snapshot @ %s. Deleted oldest snapshot @ %s because only %d snapshots are saved.
        EInfConfigFileVersion,                  // Configuration file has version %d.%d.%d.%d.
        /// <summary>
        /// The explicit value leaves 4009 unassigned. The implicit run after it goes from
        /// EInfUnableToHandleOdObject at 4011 to EInfFoeUpload at 4028.
        /// </summary>
        EInfEniErrorsSolved = 4010,             // EtherCAT® Network Information contained %d error(s). They were successfully solved.
        EInfUnableToHandleOdObject,             // Unable to handle ODObject with structIdent 0x%08x properly.
        EInfDatatypeNotFound,                   // Unable to find datatype with type name %s.
        EInfUnableToHandleCoeOdType,            // Unable to handle ObjectDescription with struct ident 0x%08x.
        EInfAllSlavesAreInOp,                   // All slaves are in Operational.
        EInfEthernetCableConnected,             // Ethernet cable for connection %p was connected.
        EInfMasterStateChanged,                 // Master state changed to %s.
        EInfScannedBus,                         // Ethernet port \"%s\" opened successfully and EtherCAT subnet scanned: %d slaves found.
        EInfSlaveRemoved,                       // Slave removed [#%d @ %u:%u]. \"%s\" detached on port %s of %s [#%d @ %u:%u].
        EInfSlaveAdded,                         // Slave added [#%d @ %u:%u]. \"%s\" attached on port %s of %s [#%d @ %u:%u].
        EInfChangedTopology,                    // Changed the network topology.
        EInfDuplicateEsiDeviceFound,            // ESI Device (Vendor Id: %d, Product Code: %d, Revision Number: %d) is already in ESI Cache (filename: %s). Overwrite it (filename: %s).
        EInfSavedSciFile,                       // Subnet Configuration Information file %s successfully saved.
        EInfSelfScanSuccessful,                 // Subnet Configuration and EtherCAT® Network Information File successfully created from the current network topology.
        EInfCoeDownload,                        // CoE download successful.
        EInfCoeUpload,                          // CoE upload successful.
        EInfTrigger,                            // Diagnosis successfully triggered.
        EInfFoeDownload,                        // FoE download successful.
        EInfFoeUpload,                          // FoE upload successful.
        NetworkInfo_3,                          // Network information of a device and its port.
        DedicatedOpenProgressEnr,               // A dedicated project is being opened.


        // Warning class (4100..4199)
        // These message ids can be used if something outstanding happened. The application should be fail-safe anyway 
        // (e.g. exceed memory, lost module). Usually the master will try to recover automatically (e.g. lost module). 
        EWrnBase = 4100,
        /// <summary>
        /// EWrnTopologyWasNotUpdated is 4101. The explicit value on the next line skips 4102 to
        /// 4105.
        /// </summary>
        EWrnTopologyWasNotUpdated,              // EC-EtherCAT Master was not able to update complete network topology. There might be lost slaves! The return code was %d (0x%08x).
        /// <summary>
        /// Pinned at 4106, so the following members count up from it. EWrnPdoUploadFailed ends the
        /// run at 4119.
        /// </summary>
        EWrnEsiDeviceGroupNotFound = 4106,      // ESI Device Group with Name %s and Type %s not found.
        EWrnProcessingExtModuleFailed,          // Unable to process External Modul with Module Ident 0x%08x properly.
        EWrnVariableWithSameNameFound,          // Unable to process variable %s. There is already a variable with the same name in the EtherCAT® Network Information.
        EWrnAddingEsiFileFailed,                // Reading ESI file %s failed.
        EWrnDeletingEsiFileFailed,              // Deleting ESI file %s failed.
        EWrnExportingEsiFileFailed,             // Exporting ESI file %s failed.
        EWrnBusMismatch,                        // The bus found in the EtherCAT® network differs from the one in the EtherCAT® Network Information.
        EWrnDuplicateOdObj,                     // Import of duplicate object 0x%04x.%x (Name: %s)!
        EWrnAddingEsiReferenceFailed,           // Unable to process reference (%s) properly.
        EWrnSlaveHasUnexpectedState,            // Slave 0x%04x has unexpected state 0x%x instead of 0x%x. Check PreOP-SafeOPTimeout and WaitStateOpTimeout if SlaveDiagnosisMandatory is enabled for this slave.
        EWrnMdpScanFailed,                      // All Modules could not be scanned. Please confirm if the Slave belongs to the Modular Device Profile and a connection could be established.
        EWrnDeletingEmiFileFailed,              // Deleting Slave Information Interface file %s failed.
        EWrnConfigFileFromOtherComputer,        // Configuration File used a different media access controller than the one used by EC-Engineer. This will lead into following editing restrictions: EtherCAT® Subnet cannot be changed; Override psID is always switched off.
        EWrnPdoUploadFailed,                    // Starting PDO upload failed. Is communication working?
        /// <summary>
        /// Pinned at 4121, which leaves 4120 unassigned. EWrnProtocolIsNotSupportedFromMaster ends
        /// this run at 4140.
        /// </summary>
        EWrnDcOversamplingNotSupported = 4121,  // Universal EC-Engineer version used. Using DC oversampling but no support for this feature in EC-Master. EtherCAT devices are not started.
        EWrnEniImportCheckSettings,             // Check the following settings after import: %s.
        EWrnOdDatatypeIsNotDeclared,            // Variable %s: Datatype %s is not declared.
        EWrnParsingEsiFileFailed,               // Reading ESI file %s failed.
        EWrnOdBaseTypeNameIsNotDeclared,        // Variable %s: BaseTypeName %s is not declared.
        EWrnDuplicateEsiDeviceInEsiFound,       // Filename: %s Reading ESI Device (Vendor Id: %d, Product Code: %d, Revision Number: %d) failed. ESI Device is already in ESI Cache.
        EWrnEniImportCheckSlaves,               // Check the settings of all imported slaves after import.
        EWrnInSyncMgrNotDef,                    // Slave 0x%04x: SyncMgr channel %d is not configured for direction In. PDO configuration may fail or behave undefined in some cases.
        EWrnOutSyncMgrNotDef,                   // Slave 0x%04x: SyncMgr channel %d is not configured for direction Out. PDO configuration may fail or behave undefined in some cases.
        EWrnDeviceUsesOldEmiFile,               // Device type %s in ESI file is already known to EC-Engineer.
        EWrnConfigFileFromOtherProductVersion,  // Configuration File was created with other PRODUCT! Current PRODUCT is: 0x%04x, File's PRODUCT is: 0x%04x.
        EWrnLineCrossed,                        // There are no free ports left for EtherCAT® subnet with number of connectors: %d
        EWrnLineCrossedUnsupported,             // There are not supported Line Crossings in the subnet configuration
        EWrnWrongMdpSlotNr,                     // Slave 0x%04x: Unable to get module config properly from slave because of incorrect SlotNr in module list.
        EWrnParsingExtModuleFailed,             // Unable to process External Module with Module Ident 0x%08x properly.
        EWrnMaxSyncManagerSize,                 // Sync Manager %d: Size %u is higher than maximum %u!
        EWrnMinSyncManagerSize,                 // Sync Manager %d: Size %u is lower than minimum %u!
        EWrnDuplicatePdoEntry,                  // PDO entry 0x%04x/0x%02x is allocated more than once.
        EWrnMdpRegisterDoesNotExist,            // Slave 0x%04x: Unable to get module config properly from slave because register 0x%x does not exist.
        EWrnProtocolIsNotSupportedFromMaster,   // Slave %d does not support scanning and creating an EtherCAT® network!
        /// <summary>
        /// Pinned at 4142, which leaves 4141 unassigned. The block then runs to
        /// EWrnCrc32ContainsInvalidWhiteSpaces at 4149, inside the 4100..4199 range.
        /// </summary>
        EWrnVariableNotForced = 4142,           // Unable to process variable %s. The EtherCAT® Master does not support forced variables.
        EWrnPluginNotCompletelySupported,       // Using a device type is not supported by the application!
        EWrnMboxStateChangeIsNotSupported,      // EC-EtherCAT Master is using polling for discovering slave state change. It is recommended to use off line notification instead of polling. Please contact the EC-EtherCAT Master vendor for a new platform optimized EC-EtherCAT Master version.
        /// <summary>
        /// 4145 to 4147 share their texts with the error codes 4261 to 4263. The code number is the
        /// only thing that tells the warning and error classes apart for the same port counters.
        /// </summary>
        EWrnSlaveInvalidFrameDetected,          // Invalid frame count of %d on port %d of slave 0x%04x detected. Is cabling ok?
        EWrnSlaveRxErrorDetected,               // Rx error count of %d detected on port %d of slave 0x%04x. Is cabling ok?
        EWrnSlaveLostLinkDetected,              // Lost link counter of %d detected on port %d of slave 0x%04x. Slave lost link state while port was open!
        EWrnUnsecureRasServer,                  // Unsecure RAS server detected (IP Address: %s Port: %d).
        /// <summary>
        /// This is the last warning. A new warning added below it would get 4150. More than 99
        /// warnings would run past 4199 into the error range, and no check in the enum stops that.
        /// </summary>
        EWrnCrc32ContainsInvalidWhiteSpaces,    // Checksum value contains invalid white spaces. CRC32 check will fail!

        // Error class (4200..4299)
        // These message ids can be used if something outstanding happened. The application is not fail-safe in this case 
        // (e.g. could not create mailbox transfer object, could not create DC control loop). 
        // Usually the master should be restarted if this happens. 
        EErrBase = 4200,
        /// <summary>
        /// EErrInternal is 4201. The error run counts up to EErrNoEsiEntryFoundInCache at 4205.
        /// </summary>
        EErrInternal,                           // This is an internal error, please contact the EC-EtherCAT® Master vendor. File   : %s Line   : %d
        EErrSavingConfigFile,                   // Saving configuration file %s failed.
        EErrLoadingConfigFile,                  // Loading configuration file %s failed.
        EErrInCompatibleConfigFileVersion,      // Configuration File was created with a different version.
        EErrNoEsiEntryFoundInCache,             // No ESI entry found for device %s (%s).
        
        
        /// <summary>
        /// Pinned at 4209, so 4206 to 4208 are unassigned. The blank lines above stand for this gap
        /// and hold no members.
        /// </summary>
        EErrWritingEniFileFailed = 4209,        // Saving EtherCAT® Network Information file %s failed.
        EErrFailedToDetermineSlavePort,         // Unable to determine port of slave %d attached to parent %d. This issue is usually solved by a new device state. Please contact the device vendor.
        EErrNoMailboxInSyncMgrConfigured,       // Unable to export CoE configuration of slave %d. Slave has no SyncManager configured as mailbox input!
        EErrNoMailboxOutSyncMgrConfigured,      // Unable to export CoE configuration of slave %d. Slave has no SyncManager configured as mailbox output!
        EErrCreateAlignPdoUndefInSyncMgr,       // Unable to process SyncManager parameter after ENI import for slave %d. SyncManager %d is configured as mailbox or process data Out and it is defined as an Sync Manager for PDO alignment with Undefined Mailbox or Process Data Out type.
        EErrCreateAlignPdoUndefOutSyncMgr,      // Unable to process SyncManager parameter after ENI import for slave %d. SyncManager %d is configured as mailbox or process data In and it is defined as an Sync Manager for PDO alignment with Undefined Mailbox or Process Data In type.
        EErrMailBoxInSyncMgrNotDef,             // Slave %d mailbox in SyncMgr %d is not defined.
        EErrSyncMgrIdxOfFmmuIsOutOfBounds,      // Unable to import FMMU configuration for slave 0x%04x.  SyncMgr index %d is higher than maximum sync manager count %d!
        EErrSavingSnapshot,                     // EC-EtherCAT Master was not able to save snapshot @ %s.
        /// <summary>
        /// Pinned at 4219, so 4218 is unassigned. EErrSavingSnapshot on the line above is 4217.
        /// </summary>
        EErrInvalidSyncMgrConfig = 4219,        // Slave 0x%04x: Cannot create process data image because of conflicting syncmanager channels!
        EErrProcessingXMLSchemaFailed,          // Processing XML Schema with target namespace %s failed.
        EErrCompilingXMLSchemaFailed,           // Compiling XML Schema failed.
        EErrReadingEsiFileFailed,               // Error reading ESI file %s.
        EErrLoadingEsiFileCacheFailed,          // Loading the ESI file cache failed.
        EErrReadingEsiDirectoryFailed,          // Search of ESI file %s failed.
        EErrLrwActivatedForSlaveOfGroup,        // Using LRW command.
        /// <summary>
        /// Pinned at 4227, so 4226 is unassigned. EErrLrwActivatedForSlaveOfGroup on the line above
        /// is 4225.
        /// </summary>
        EErrInvalidIpAddress = 4227,            // Invalid IP Address.
        EErrEvalVersionExpired,                 // EC-EtherCAT Master V%d.%d.%d.%d evaluation version expired @ %s.
        EErrNoEsiModuleFoundInCache,            // No ESI module entry found for module %s (%s).
        EErrRestrictedVersionWithoutEniExport,  // Restricted EC-Master version without module configuration support found. Please export the module configuration to EtherCAT Network Information File format. 
        EErrOverlappingOffsets,                 // Overlapping process image data found at bit offset %u!

        /// <summary>
        /// The blank line above does not break the numbering. EErrSlavesWithSamePhyAddressFound
        /// continues at 4232, right after EErrOverlappingOffsets at 4231.
        /// </summary>
        EErrSlavesWithSamePhyAddressFound,      // Slaves with same physical address found.
        EErrMasterHasNoDcSupport,               // Master has no DC support but at least one slave uses SyncMode distributed clock.
        EErrVariableWithSameNameFound,          // Unable to process variable %s. There is a variable with the same name in the EtherCAT® Network Information but without physical address.
        EErrCoeEmergency,                       // CoE emergency message received. ErrorCode: 0x%02x ErrorReg: 0x%02x

        /// <summary>
        /// The count also carries across this blank line: EErrParsingEniFileFailed is 4236, after
        /// EErrCoeEmergency at 4235.
        /// </summary>
        EErrParsingEniFileFailed,               // Parsing EtherCAT® Network Information file %s failed.
        EErrCopySlaveFailed,                    // Copying slave failed.
        EErrCreateMailboxTransferBufferFailed,  // EC-EtherCAT Master was not able to create mailbox transfer buffer for slave %d due to insufficient memory!
        EErrNotAllSlavesAreInOp,                // Not all slaves are in Operational. Please check bus.
        EErrEthernetCableNotConnected,          // Ethernet cable is not connected. Please check cabling.
        EErrChangingTopologyFailed,             // Changing EtherCAT® topology failed.
        /// <summary>
        /// Same text as the warning at 4140 but a different code, 4242. The two members also have
        /// different names.
        /// </summary>
        EErrProtocolIsNotSupportedFromMaster,   // Protocol %d is not supported from master!
        EErrSlavesWithSameNameFound,            // Slaves with same name found.
        EErrSlavesWithSameStationAliasAddressFound, // Slaves with same station alias address found.
        EErrMasterNoMemory,                     // EC-EtherCAT Master ran out of internal resources. Use a computer system with higher memory.
        EErrMasterTimeout,                      // EC-EtherCAT Master took to long or the network connection was interrupted. If you have interrupts disabled, eval, or production SW, reboot your computer. 
        EErrMasterInsertMailBox,                // EC-EtherCAT Master could not send internal mailbox frame! There may be not enough free memory in the driver or there is too much traffic (broadcast) on the network. Please contact your vendor for a new driver with isolated mailbox buffer.
        EErrMasterMasterCoreInaccessible,       // EC-EtherCAT Master cannot access the Master Core anymore; check if the computer running EC-Simulator has been switched to standby or hibernate state.
        EErrSlaveIsNotSupportedFromMaster,      // Device %s is not supported from master!
        EErrConvertingProjectFailed,            // Converting project file failed.
        EErrUnconnectedSlaveFound,              // EtherCAT® network contains slaves without connection to master.
        EErrInvalidTopology,                    // Invalid topology. (Supported topology is line, tree and star)
        /// <summary>
        /// EErrMaxNumberOfSlavesExceeded is 4253, so the pinned value on the next code leaves 4254
        /// unassigned.
        /// </summary>
        EErrMaxNumberOfSlavesExceeded,          // Max number of slaves was exceeded!

        /// <summary>
        /// Pinned at 4255. From here the run goes up to EErrPluginIsNotSupported at 4259.
        /// </summary>
        EErrNewerConfigFileVersion = 4255,      // Configuration File was created with a newer version of EC-Engineer.
        EErrInvalidS2SInCycleFound,             // Invalid S2S in cycle found. 
        EErrParsingFileFailed,                  // Error parsing file %s.
        EErrFrameLoss,                          // Observed communication loss of slave 0x%04x at port %d! Is cabling ok?
        EErrPluginIsNotSupported,               // This EC-EtherCAT Plug-in version is not supported by EC-Engineer.
        /// <summary>
        /// Pinned at 4261, so 4260 is unassigned. The three slave counter errors are 4261 to 4263.
        /// They mirror the warnings at 4145 to 4147.
        /// </summary>
        EErrSlaveInvalidFrameDetected = 4261,   // Invalid frame count of %d on port %d of slave 0x%04x detected. Is cabling ok?
        EErrSlaveRxErrorDetected,               // Rx error count of %d detected on port %d of slave 0x%04x. Is cabling ok?         
        /// <summary>
        /// EErrSlaveLostLinkDetected is 4263. Later additions count on from here and must stay at or
        /// below 4299 to remain in the error range.
        /// </summary>
        EErrSlaveLostLinkDetected,              // Lost link counter of %d detected on port %d of slave 0x%04x. Slave lost link state while port was open!
        EErrMasterSlaveError,                   // EC-EtherCAT Master reported a slave error.
    }
}
