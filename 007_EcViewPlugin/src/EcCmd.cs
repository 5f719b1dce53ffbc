/*
 * Lists the commands a plugin can pass to the host through ExecuteCmd, together with an object
 * array of arguments. Members carry implicit values from zero in declaration order, so inserting
 * or reordering one changes the numbers of every later member.
 */
namespace EcViewPlugin
{
    public enum EcCmd
    {
        ELoadConfiguration,
        EExportEni,
        EExportProcessVariables,
        EScanBus,
        EEnableDiagMode,
        EExit,
        EHideToolBar,
        ESetEmiFeature,
        ESetGlobalEmiFeature,
        EGetEditCustomProperties,
        EUpdateDependencies,
        ELogMsg,
        ESetViewModelSettings,
        EGetDirPath,
        ELoadEmiFromStream,
        ENewConfiguration,
        EAddBlockedSlaveRule,
        EGetViewModelSettings,
        EGetOemLicenseData,
        EGetEmiFeature,
        EEnableGatewayMasters,
        EExportEbi,
        EGetSubWorkspaces,
        EEnableS2SInCycle,
        EGetSelectedTreeNode,
        EGetLanguageId,
        EFoeDownload,
        EFoeUpload,
        EGetSlaveState,
        ESdoUpload,
        EPluginApiVersion,
        EExportExi,
    };
}
