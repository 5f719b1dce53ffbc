/*
 * Maps each dialog view model type to the window type that shows it, so code holding a view model
 * can find which window to open for it. The table is filled once in the constructor and then only
 * read. Lookup goes by exact type, so a type derived from a listed view model does not match that
 * view model's entry.
 */
using System.Collections.Generic;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;

namespace EcView
{
    public class WindowViewModelMappings : IWindowViewModelMappings
    {
        /// <summary>
        /// Keys are view model types and values are window types. Each key may appear only once,
        /// because a duplicate in the initializer makes Add throw during construction.
        /// </summary>
        private readonly IDictionary<System.Type, System.Type> _mappings;

        public WindowViewModelMappings()
        {
            // The collection initializer calls Add for each pair. A new dialog needs its view
            // model and window pair added here, or looking up that view model fails.
            _mappings = new Dictionary<System.Type, System.Type>
            {
                { typeof (SlaveSelectDialogViewModel), typeof (Dialogs.SlaveSelectDialog) },
                { typeof (PdoEditDialogViewModel), typeof (Dialogs.PdoEditDialog) },
                { typeof (PdoEntryEditDialogViewModel), typeof (Dialogs.PdoEntryEditDialog) },
                { typeof (AboutDialogViewModel), typeof (Dialogs.AboutDialog) },
                { typeof (ProgressDialogViewModel), typeof (Dialogs.ProgressDialog) },
                { typeof (EditEsiFilesDialogViewModel), typeof (Dialogs.EditEsiFilesDialog) },
                { typeof (EditEmiFilesDialogViewModel), typeof (Dialogs.EditEmiFilesDialog) },
                { typeof (EditEmiGroupDialogViewModel), typeof (Dialogs.EditEmiGroupDialog) },
                { typeof (MasterDiffDialogViewModel), typeof (Dialogs.MasterDiffDialog) },
                { typeof (LineCrossedDialogViewModel), typeof (Dialogs.LineCrossedDialog) },
                { typeof (SelectMasterUnitDialogViewModel), typeof (Dialogs.SelectMasterUnitDialog) },
                { typeof (InitCmdEditDialogViewModel), typeof (Dialogs.InitCmdEditDialog) },
                { typeof (SoEInitCmdEditDialogViewModel), typeof (Dialogs.SoEInitCmdEditDialog) },
                { typeof (VariableEditDialogViewModel), typeof (Dialogs.VariableEditDialog) },
                { typeof (ExportVariablesDialogViewModel), typeof (Dialogs.ExportVariablesDialog) },
                { typeof (EoeEndpointDialogViewModel), typeof (Dialogs.EoeEndpointDialog) },
                { typeof (TraceVariableEditDialogViewModel), typeof (Dialogs.TraceVariableEditDialog) },
                { typeof (CyclicTaskEditDialogViewModel), typeof (Dialogs.CyclicTaskEditDialog) },
                { typeof (ChangeSlaveDialogViewModel), typeof (Dialogs.ChangeSlaveDialog) },
                { typeof (EditTopologyDialogViewModel), typeof (Dialogs.EditTopologyDialog) },
                { typeof (ProjectTemplateDialogViewModel), typeof (Dialogs.ProjectTemplateDialog) },
                { typeof (PortSelectDialogViewModel), typeof (Dialogs.PortSelectDialog) },
                { typeof (AliasEditDialogViewModel), typeof (Dialogs.AliasEditDialog) },
                { typeof (MasterSyncUnitEditDialogViewModel), typeof (Dialogs.MasterSyncUnitEditDialog) },
                { typeof (CaptureFileDialogViewModel), typeof (Dialogs.CaptureFileDialog) },
                { typeof (PcapFileDialogViewModel), typeof (Dialogs.PcapFileDialog) },
                { typeof (GroupDialogViewModel), typeof (Dialogs.GroupDialog) },
                { typeof (DaqRecorderEditDialogViewModel), typeof (Dialogs.DaqRecorderEditDialog) },
                { typeof (DaqTriggerEditDialogViewModel), typeof (Dialogs.DaqTriggerEditDialog) },
                { typeof (DaqTriggerSelectVariableDialogViewModel), typeof (Dialogs.DaqTriggerSelectVariableDialog) },
                { typeof (TriggerEditDialogViewModel), typeof (Dialogs.TriggerEditDialog) },
                { typeof (NotificationTriggerEditDialogViewModel), typeof (Dialogs.NotificationTriggerEditDialog) },
                { typeof (UpdateCheckDialogViewModel), typeof (Dialogs.UpdateCheckDialog) },
                { typeof (DiagStatisticDialogViewModel), typeof (Dialogs.DiagStatisticDialog) },
                { typeof (ReportInfoDialogViewModel), typeof (Dialogs.ReportInfoDialog) },
                { typeof (FoeFileDialogViewModel), typeof (Dialogs.FoeFileDialog) },
                { typeof (ConnectionOptionsDialogViewModel), typeof (Dialogs.ConnectionOptionsDialog) }
            };
        }

        /// <summary>
        /// Returns the window type registered for the given view model type.
        /// </summary>
        public System.Type GetWindowTypeFromViewModelType(System.Type viewModelType)
        {
            // A null argument gives null. A type that is not in the table makes the indexer throw
            // KeyNotFoundException instead of returning null, so callers get null only for null
            // input. For example, typeof(AboutDialogViewModel) yields typeof(Dialogs.AboutDialog).
            return viewModelType == null ? null : _mappings[viewModelType];
        }
    }
}
