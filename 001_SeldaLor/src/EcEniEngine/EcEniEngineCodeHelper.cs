using System.Resources;
using SeldaLor;

namespace EcEniEngine
{
	/// <summary>
	/// Turns engine status codes into localized display text. Each code maps to one resource
	/// accessor, so the wording comes from the resource file, not from this code.
	/// </summary>
	public static class EcEniEngineCodeHelper
	{
		/// <summary>
		/// The log message of the code: the one of the same name; EUnknown for codes that have
		/// none.
		/// </summary>
		public static EcResources.Logger.LogMsg GetLogMsg(this EcEniEngineCode input)
		{
			EcResources.Logger.LogMsg logMsg;
			return System.Enum.TryParse(input.ToString(), out logMsg) ? logMsg : EcResources.Logger.LogMsg.EUnknown;
		}

		/// <summary>
		/// This is an extension method, so it can be called as code.GetName() on any
		/// EcEniEngineCode value. It always returns a string and never throws for an unmapped code.
		/// </summary>
		public static string GetName(this EcEniEngineCode input)
		{
			// The cases follow the prefixes of the code names: debug, status, info, warning, then
			// error. Any new enum member needs its own case here, or it will show the generic
			// Unknown text.
			switch (input)
			{
			case EcEniEngineCode.EDebug:
				return AppStrings.ResourceStrings.Debug();
			case EcEniEngineCode.EStatUpdateDependenciesStarted:
				return AppStrings.ResourceStrings.UpdateDependenciesStarted();
			case EcEniEngineCode.EStatUpdateDependenciesStopped:
				return AppStrings.ResourceStrings.UpdateDependenciesStopped();
			case EcEniEngineCode.EStatEniErrorsOccurred:
				return AppStrings.ResourceStrings.EniErrorsOccurred();
			case EcEniEngineCode.EInfEniErrorsSolved:
				return AppStrings.ResourceStrings.EniErrorsSolved();
			case EcEniEngineCode.EInfUnableToHandleCoeOdObject:
				return AppStrings.ResourceStrings.UnableToHandleCoeOdObject();
			case EcEniEngineCode.EInfDatatypeNotFound:
				return AppStrings.ResourceStrings.DatatypeNotFound();
			case EcEniEngineCode.EInfDuplicateEsiDeviceFound:
				return AppStrings.ResourceStrings.DuplicateEsiDeviceFound();
			case EcEniEngineCode.EWrnProcessingExtModuleFailed:
				return AppStrings.ResourceStrings.ProcessingExtModuleFailed();
			case EcEniEngineCode.EWrnAddingEsiFileFailed:
				return AppStrings.ResourceStrings.AddingEsiFileFailed();
			case EcEniEngineCode.EWrnDeletingEsiFileFailed:
				return AppStrings.ResourceStrings.DeletingEsiFileFailed();
			case EcEniEngineCode.EWrnExportingEsiFileFailed:
				return AppStrings.ResourceStrings.ExportingEsiFileFailed();
			case EcEniEngineCode.EWrnDuplicateOdObj:
				return AppStrings.ResourceStrings.DuplicateOdObj();
			case EcEniEngineCode.EWrnAddingEsiReferenceFailed:
				return AppStrings.ResourceStrings.AddingEsiReferenceFailed();
			case EcEniEngineCode.EWrnDcOversamplingNotSupported:
				return AppStrings.ResourceStrings.DcOversamplingNotSupported();
			case EcEniEngineCode.EWrnEsiDeviceGroupNotFound:
				return AppStrings.ResourceStrings.EsiDeviceGroupNotFound();
			case EcEniEngineCode.EWrnParsingEsiFileFailed:
				return AppStrings.ResourceStrings.ParsingEsiFileFailed();
			case EcEniEngineCode.EWrnDuplicateEsiDeviceInEsiFound:
				return AppStrings.ResourceStrings.DuplicateEsiDeviceInEsiFound();
			case EcEniEngineCode.EWrnEniImportCheckSettings:
				return AppStrings.ResourceStrings.EniImportCheckSettings();
			case EcEniEngineCode.EWrnCoeOdDatatypeIsNotDeclared:
				return AppStrings.ResourceStrings.CoeOdDatatypeIsNotDeclared();
			case EcEniEngineCode.EWrnCoeOdBaseTypeNameIsNotDeclared:
				return AppStrings.ResourceStrings.CoeOdBaseTypeNameIsNotDeclared();
			case EcEniEngineCode.EWrnEniImportCheckSlaves:
				return AppStrings.ResourceStrings.EniImportCheckSlaves();
			case EcEniEngineCode.EWrnInSyncMgrNotDef:
				return AppStrings.ResourceStrings.InSyncMgrNotDef();
			case EcEniEngineCode.EWrnOutSyncMgrNotDef:
				return AppStrings.ResourceStrings.OutSyncMgrNotDef();
			case EcEniEngineCode.EWrnParsingExtModuleFailed:
				return AppStrings.ResourceStrings.ParsingExtModuleFailed();
			case EcEniEngineCode.EWrnMaxSyncManagerSize:
				return AppStrings.ResourceStrings.MaxSyncManagerSize();
			case EcEniEngineCode.EWrnMinSyncManagerSize:
				return AppStrings.ResourceStrings.MinSyncManagerSize();
			// The warning and the error for an unsupported master protocol share one resource
			// string, so their text alone cannot tell the two codes apart.
			case EcEniEngineCode.EWrnProtocolIsNotSupportedFromMaster:
				return AppStrings.ResourceStrings.ProtocolIsNotSupportedFromMaster();
			case EcEniEngineCode.EErrFileNotFound:
				return AppStrings.ResourceStrings.FileNotFound();
			case EcEniEngineCode.EErrWritingEniFileFailed:
				return AppStrings.ResourceStrings.WritingEniFileFailed();
			case EcEniEngineCode.EErrNoMailboxInSyncMgrConfigured:
				return AppStrings.ResourceStrings.NoMailboxInSyncMgrConfigured();
			case EcEniEngineCode.EErrNoMailboxOutSyncMgrConfigured:
				return AppStrings.ResourceStrings.NoMailboxOutSyncMgrConfigured();
			case EcEniEngineCode.EErrCreateAlignPdoUndefInSyncMgr:
				return AppStrings.ResourceStrings.CreateAlignPdoUndefInSyncMgr();
			case EcEniEngineCode.EErrCreateAlignPdoUndefOutSyncMgr:
				return AppStrings.ResourceStrings.CreateAlignPdoUndefOutSyncMgr();
			case EcEniEngineCode.EErrMailBoxInSyncMgrNotDef:
				return AppStrings.ResourceStrings.MailBoxInSyncMgrNotDef();
			case EcEniEngineCode.EErrSyncMgrIdxOfFmmuIsOutOfBounds:
				return AppStrings.ResourceStrings.SyncMgrIdxOfFmmuIsOutOfBounds();
			case EcEniEngineCode.EErrInvalidSyncMgrConfig:
				return AppStrings.ResourceStrings.InvalidSyncMgrConfig();
			case EcEniEngineCode.EErrProcessingXMLSchemaFailed:
				return AppStrings.ResourceStrings.ProcessingXMLSchemaFailed();
			case EcEniEngineCode.EErrCompilingXMLSchemaFailed:
				return AppStrings.ResourceStrings.CompilingXMLSchemaFailed();
			case EcEniEngineCode.EErrReadingEsiFileFailed:
				return AppStrings.ResourceStrings.ReadingEsiFileFailed();
			case EcEniEngineCode.EErrLoadingEsiFileCacheFailed:
				return AppStrings.ResourceStrings.LoadingEsiFileCacheFailed();
			case EcEniEngineCode.EErrReadingEsiDirectoryFailed:
				return AppStrings.ResourceStrings.ReadingEsiDirectoryFailed();
			case EcEniEngineCode.EErrEvalVersionExpired:
				return AppStrings.ResourceStrings.EvalVersionExpired();
			case EcEniEngineCode.EErrRestrictedVersionWithoutEniExport:
				return AppStrings.ResourceStrings.RestrictedVersionWithoutEniExport();
			case EcEniEngineCode.EErrOverlappingOffsets:
				return AppStrings.ResourceStrings.OverlappingOffsets();
			case EcEniEngineCode.EErrMasterHasNoDcSupport:
				return AppStrings.ResourceStrings.MasterHasNoDcSupport();
			case EcEniEngineCode.EErrParsingEniFileFailed:
				return AppStrings.ResourceStrings.ParsingEniFileFailed();
			case EcEniEngineCode.EErrLrwActivatedForSlaveOfGroup:
				return AppStrings.ResourceStrings.LrwActivatedForSlaveOfGroup();
			case EcEniEngineCode.EErrSlaveCfgData:
				return AppStrings.ResourceStrings.SlaveCfgData();
			case EcEniEngineCode.EErrNoEsiEntryFoundInCache:
				return AppStrings.ResourceStrings.NoEsiEntryFoundInCache();
			case EcEniEngineCode.EErrSlavesWithSamePhyAddressFound:
				return AppStrings.ResourceStrings.SlavesWithSamePhyAddressFound();
			case EcEniEngineCode.EErrVariableWithSameNameFound:
				return AppStrings.ResourceStrings.VariableWithSameNameFound();
			case EcEniEngineCode.EErrSlavesWithSameNameFound:
				return AppStrings.ResourceStrings.SlavesWithSameNameFound();
			case EcEniEngineCode.EErrCopySlaveFailed:
				return AppStrings.ResourceStrings.CopySlaveFailed();
			case EcEniEngineCode.EErrSlavesWithSameStationAliasAddressFound:
				return AppStrings.ResourceStrings.SlavesWithSameStationAliasAddressFound();
			case EcEniEngineCode.EErrProtocolIsNotSupportedFromMaster:
				return AppStrings.ResourceStrings.ProtocolIsNotSupportedFromMaster();
			// The default covers every unlisted member and any integer cast to EcEniEngineCode
			// that has no named member, so a caller always gets text to display.
			default:
				return AppStrings.ResourceStrings.Unknown();
			}
		}
	}
}
