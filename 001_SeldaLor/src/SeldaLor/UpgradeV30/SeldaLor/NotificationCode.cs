#pragma warning disable 1591

namespace SeldaLor.UpgradeV30.SeldaLor
{
    public enum NotificationCode
    {
        EUnknown = 0,
        EMasterUnknown = 1,
        EMasterInfo = 2,
        EMasterWarn = 3,
        EMasterError = 4,
        EBusScanFinished = 5,
        EMasterStateChanged = 6,
        ESlaveStateChanged = 7,
        EBusTopologyChanged = 8,
        EConnected = 9,
        EDisconnected = 10,
        ECyclic = 11,
        ECyclicSlower = 12,
        ECyclicSlowest = 13,
        ECoeEmergencyError = 14,
        EConnectionLost = 15,
        EProcessDataChanged = 16,
        EOnPluginNotify = 17,
        EOnSaveSnapshot = 18,
        /// <summary>
        /// After 19 the numbering goes straight on to EOnAddDevice at 20; SeldaLor.NotificationCode
        /// gives 20 to other names, so there 20 reads as EOnJobTaskStopped.
        /// </summary>
        EOnPerformanceMeasured = 19,
        EOnAddDevice = 20,
        EOnRemoveDevice = 21,
        EOnAddSlave = 22,
        EOnRemoveSlave = 23,
        EOnEnableSlave = 24,
        EOnDisableSlave = 25,
        EOnMoveSlave = 26,
        EOnAssignSlot= 27,
        EOnClearSlot = 28,
        EOnAssignAndMoveSlot = 29,
        EOnClearAndMoveSlot = 30,
        EOnMoveModule = 31,
        EOnCopyModule = 32,
        EOnEditPdo = 33,
        EOnAddGroup = 34,
        EOnEditGroup = 35,
        EOnRemoveGroup = 36,
        EOnApplySlaveLink = 37,
        EOnClearSlaveLink = 38,
        EOnXmlSlaveChanged = 39,
        EOnUpdateTree = 40,
        EOnDcTabChanged = 41,
        EOnHcTabChanged = 42,
        EOnPdoTabChanged = 43,
        EOnCoeOdTabChanged = 44,
        EOnSoeOdTabChanged = 45,
        EOnEoeTabChanged = 46,
        EOnInitCmdTabChanged = 47,
        EOnVariablesTabChanged = 48,
        EOnMdpTabChanged = 49,
        EOnSettingsTabChanged = 50,
        EOnSlaveCopyTabChanged = 51,
        EOnTraceDataTabChanged = 52,
        EOnGeneralTabChanged = 53,
        /// <summary>
        /// No member here is numbered above 54.
        /// </summary>
        EOnCyclicTasksTabChanged = 54,
    }
}
