using System.Collections.Generic;
using System.IO;
namespace EcEniEngine
{
	public enum EcEniEngineCode
	{
		EDebug,
		None,
		/// <summary>
		/// Codes are banded by hundreds: status 1xx, info 2xx, warnings 3xx, errors 4xx; the band
		/// of a value gives its severity.
		/// </summary>
		EStatBase = 100,
		EStatUpdateDependenciesStarted,
		EStatUpdateDependenciesStopped,
		EStatEniErrorsOccurred,
		EInfBase = 200,
		EInfEniErrorsSolved,
		EInfUnableToHandleCoeOdObject,
		EInfDatatypeNotFound,
		EInfDuplicateEsiDeviceFound,
		PropertyChanged,
		PropertyChanging,
		MultiChannelLoggingNotification,
		EniFilenameChanged,
		EniNameChanged,
		ConfiguredDeviceAddressChanged,
		ConfiguredDeviceAddressChanging,
		GroupAddedToEni,
		GroupRemovedFromEni,
		ExposedModuleRemovedFromMaster,
		SlaveRemovedFromEni,
		SlaveInfoNotAvailable,
		SdoInfoNotFound,
		EWrnBase = 300,
		EWrnProcessingExtModuleFailed,
		EWrnAddingEsiFileFailed,
		EWrnDeletingEsiFileFailed,
		EWrnExportingEsiFileFailed,
		EWrnDuplicateOdObj,
		EWrnAddingEsiReferenceFailed,
		EWrnDcOversamplingNotSupported,
		EWrnEsiDeviceGroupNotFound,
		EWrnParsingEsiFileFailed,
		EWrnDuplicateEsiDeviceInEsiFound,
		EWrnEniImportCheckSettings,
		EWrnCoeOdDatatypeIsNotDeclared,
		EWrnCoeOdBaseTypeNameIsNotDeclared,
		EWrnEniImportCheckSlaves,
		EWrnInSyncMgrNotDef,
		EWrnOutSyncMgrNotDef,
		EWrnParsingExtModuleFailed,
		EWrnMaxSyncManagerSize,
		EWrnMinSyncManagerSize,
		/// <summary>
		/// Pinned at 321 rather than following on at 320, so 320 is unused; keep this fixed value
		/// when adding warnings.
		/// </summary>
		EWrnProtocolIsNotSupportedFromMaster = 321,
		NoEmiFolderFound,
		NoEmi,
		NotFinishedYet,
		PartialSlave,
		WcTolerance,
		WcPartial,
		CycTimeCheckingFails,
		EErrBase = 400,
		EErrFileNotFound,
		EErrWritingEniFileFailed,
		EErrNoMailboxInSyncMgrConfigured,
		EErrNoMailboxOutSyncMgrConfigured,
		EErrCreateAlignPdoUndefInSyncMgr,
		EErrCreateAlignPdoUndefOutSyncMgr,
		EErrMailBoxInSyncMgrNotDef,
		EErrSyncMgrIdxOfFmmuIsOutOfBounds,
		EErrInvalidSyncMgrConfig,
		EErrProcessingXMLSchemaFailed,
		EErrCompilingXMLSchemaFailed,
		EErrReadingEsiFileFailed,
		EErrLoadingEsiFileCacheFailed,
		EErrReadingEsiDirectoryFailed,
		EErrEvalVersionExpired,
		EErrRestrictedVersionWithoutEniExport,
		EErrOverlappingOffsets,
		EErrMasterHasNoDcSupport,
		EErrParsingEniFileFailed,
		EErrLrwActivatedForSlaveOfGroup,
		EErrSlaveCfgData,
		EErrNoEsiEntryFoundInCache,
		EErrSlavesWithSamePhyAddressFound,
		EErrVariableWithSameNameFound,
		EErrSlavesWithSameNameFound,
		EErrCopySlaveFailed,
		EErrSlavesWithSameStationAliasAddressFound,
		/// <summary>
		/// Follows on from the error band, so appending error codes here keeps earlier values
		/// stable.
		/// </summary>
		EErrProtocolIsNotSupportedFromMaster,
		InternalError,
		FileParseFailed,
		ImportSlaveDescrError,
		MultipleMasters,
		IoDataOverlapping,
		InvalidSm2Size,
		ProcessImageSizeExceeded,
		EcEcatGatewayModuleAddSlaveCannotLoadGsdFile,
		EEcEniEngineEbiCreateSlaveFailed,
		EErrNoDefaultTextStyleName,
		EErrNoDefaultTextStyleNameForTooltip
	}
	public enum EcValidateType
	{
		/// <summary>
		/// EUndefined is zero, so a default-initialised value means no comparison has been chosen.
		/// </summary>
		EUndefined,
		EEqual,
		ENotEqual,
		EEqualOrGreater,
		EEqualOrLower,
		EGreater,
		ELower,
		ENotCompared
	}
	public interface IEcDataIo
	{
		Stream GetReadEsiStream(string esiName);

		/// <summary>
		/// The reference is resolved relative to the referrer file, not to a fixed root.
		/// </summary>
		Stream GetReadRelativeFileStream(string reference, string referrer);

		HashSet<string> GetEsiSet();

		bool AddEsiReference(string esiName, string reference);

		Stream GetReadSchemaStream(string schemaName);

		/// <summary>
		/// Streams from the GetRead and Create methods are handed back through here rather than
		/// disposed directly.
		/// </summary>
		void ReleaseStream(Stream stream);

		Stream GetReadEmiStream(string emiName);

		HashSet<string> GetEmiSet();

		Stream CreateEmi(string emiName);

		string GetSchemaPath();
	}
}
