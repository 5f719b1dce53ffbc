/*
 * Notification codes with explicit values from 0 to 72, one number per name. Because every number
 * is written out, reordering the lines changes no value, and a new member must take a number that
 * no other member uses.
 */
namespace SeldaLor
{
    public enum NotificationCode
    {
        /// <summary>
        /// Zero is the default of any NotificationCode field, so an unset value reads as EUnknown.
        /// </summary>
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
        /// <summary>
        /// ECyclic, ECyclicSlower and ECyclicSlowest take the three consecutive numbers 11 to 13.
        /// </summary>
        ECyclic = 11,
        ECyclicSlower = 12,
        ECyclicSlowest = 13,
        ECoeEmergencyError = 14,
        EConnectionLost = 15,
        EProcessDataChanged = 16,
        EOnPluginNotify = 17,
        EOnSaveSnapshot = 18,
        EOnPerformanceMeasured = 19,
        EOnJobTaskStopped = 20,
        EEvalExpired = 21,
        EOnTriggerEvent = 22,
        EBadConnection = 23,
        /// <summary>
        /// Values 24 to 48 are named after edits to the device tree.
        /// SeldaLor.UpgradeV30.SeldaLor.NotificationCode numbers the same names from 20, so a plain
        /// integer cast maps 24 to EOnEnableSlave there.
        /// </summary>
        EOnAddDevice = 24,
        EOnRemoveDevice = 25,
        EOnAddSlave = 26,
        EOnRemoveSlave = 27,
        EOnEnableSlave = 28,
        EOnDisableSlave = 29,
        EOnMoveSlave = 30,
        EOnAssignSlot= 31,
        EOnClearSlot = 32,
        EOnAssignAndMoveSlot = 33,
        EOnClearAndMoveSlot = 34,
        EOnMoveModule = 35,
        EOnCopyModule = 36,
        EOnEditPdo = 37,
        EOnAddGroup = 38,
        EOnEditGroup = 39,
        EOnRemoveGroup = 40,
        EOnApplySlaveLink = 41,
        EOnClearSlaveLink = 42,
        EOnXmlSlaveChanged = 43,
        EOnAppendGatewayDevice = 44,
        EOnRemoveGatewayDevice = 45,
        EOnMoveGatewayDevice = 46,
        EOnCopyGatewayDevice = 47,
        EOnUpdateTree = 48,
        /// <summary>
        /// Values 49 to 67 are named after tab changes, one value for each tab.
        /// </summary>
        EOnDcTabChanged = 49,
        EOnHcTabChanged = 50,
        EOnPdoTabChanged = 51,
        EOnCoeOdTabChanged = 52,
        EOnSoeOdTabChanged = 53,
        EOnEoeTabChanged = 54,
        EOnInitCmdTabChanged = 55,
        EOnVariablesTabChanged = 56,
        EOnMdpTabChanged = 57,
        EOnSettingsTabChanged = 58,
        EOnSlaveCopyTabChanged = 59,
        EOnTraceDataTabChanged = 60,
        EOnGeneralTabChanged = 61,
        EOnCyclicTasksTabChanged = 62,
        EOnMotionTabChanged = 63,
        EOnScriptsTabChanged = 64,
        EOnSimulatorTabChanged = 65,
        EOnDaqTabChanged = 66,
        EOnTriggerTabChanged = 67,
        /// <summary>
        /// DAQ recorder notifications (68, 69) and notifications the suite drops from its log (70 to 72).
        /// </summary>
        eNotificationDaqStateChanged = 68,
        eDaqRecorderVariableValues = 69,
        ESlaveStateDriftMonitoring = 70,
        EEapRead = 71,
        EEsiRead = 72,
    }
}
