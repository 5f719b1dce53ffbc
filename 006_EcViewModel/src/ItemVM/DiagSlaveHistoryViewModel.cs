/*
 * Shows the diagnosis message history of an EtherCAT slave, or of the device itself when no slave
 * is given, and lets the user run history tasks and export the list. The history is read on two
 * paths that both end in UpdateItemsIfChanged. The scheduler job's handler reads in the background
 * and then applies the result with GUI access. Update reads synchronously behind a progress
 * dialog. UpdateItemsIfChanged refreshes the filter flags, the Mode text and the task list, and
 * replaces Items only when the entries differ. ExecuteTask turns the selected Task into one
 * EcSlaveDiagHistory write and reloads on success, and Export writes the listed rows to a chosen
 * file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SeldaLor;
using static SeldaLor.EcScheduler;
using EcViewModel.DialogService;
using EcResources.Language;
using EcEniEngine;
using EcViewResources;
using EcViewModel.TreeVM;
using EcViewModel.DialogsVM;
using System.Drawing;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveHistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Each member's integer value also selects its display text in Task, so the order matters:
        /// ENone is 0 and EAcknowledgeAllMessages is 13.
        /// </summary>
        public enum EAction
        {
            ENone,
            EEnableInfoMessages,
            EDisableInfoMessages,
            EEnableWarningMessages,
            EDisableWarningMessages,
            EEnableErrorMessages,
            EDisableErrorMessages,
            EEnableEmergencyMessages,
            EDisableEmergencyMessages,
            EEnableAcknowledgeMode,
            EDisableAcknowledgeMode,
            EClearAllMessages,
            EClearAcknowledgedMessages,
            EAcknowledgeAllMessages
        }

        private readonly MainDialogViewModel _mainVm;
        private readonly DeviceViewModel _deviceVm;
        private readonly EcSlave _slave;

        private bool _showInfoMessages;
        private bool _showWarningMessages;
        private bool _showErrorMessages;
        private bool _showEmergencyMessages;

        private string _mode;
        private string _messageCount;
        /// <summary>
        /// The lists built in this class always start with the ENone entry, which CanExecuteTask
        /// and ExecuteTask treat as nothing to run.
        /// </summary>
        private List<Task> _tasks;
        private Task _selectedTask;
        private ObservableCollection<DiagSlaveHistoryViewModelItem> _items;

        private RelayCommand _executeTaskCommand;
        private RelayCommand _exportCommand;

        /// <summary>
        /// Blocks re-entry into Update while its progress dialog runs; the scheduler job path does
        /// not check it.
        /// </summary>
        private bool _updateInProgress;
        /// <summary>
        /// Created in the constructor, started from OnGenericDeviceNotification and removed in
        /// OnDispose; it is null after disposal, which stops further starts.
        /// </summary>
        private SeldaLor.EcScheduler.Job _job;

        #region Commands

        public ICommand ExportCommand
        {
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(param => this.Export(), param => this.CanExport)); }
        }

        public ICommand ExecuteTaskCommand
        {
            get { return _executeTaskCommand ?? (_executeTaskCommand = new RelayCommand(param => this.ExecuteTask(), param => this.CanExecuteTask)); }
        }

        public bool CanExport
        {
            // Becomes true once the first successful read sets Items; before that Export would
            // have no rows to iterate.
            get { return _items != null; }
        }

        public bool CanExecuteTask
        {
            get 
            {
                // A task can run only when one other than the first entry (ENone) is chosen; with
                // only that entry, as after construction, nothing can run.
                if (SelectedTask == null || Tasks == null || Tasks.Count <= 1)
                    return false;

                return SelectedTask != Tasks[0];
            }
        }

        #endregion

        #region Properties

        public bool ShowInfoMessages
        {
            get { return _showInfoMessages; }
            set
            {
                if (_showInfoMessages != value)
                {
                    _showInfoMessages = value;
                    // The matching Text property is raised too, because its value is derived from
                    // this flag; the other three flags follow the same pattern.
                    OnPropertyChanged("ShowInfoMessages");
                    OnPropertyChanged("ShowInfoMessagesText");
                }
            }
        }

        public bool ShowWarningMessages
        {
            get { return _showWarningMessages; }
            set
            {
                if (_showWarningMessages != value)
                {
                    _showWarningMessages = value;
                    OnPropertyChanged("ShowWarningMessages");
                    OnPropertyChanged("ShowWarningMessagesText");
                }
            }
        }

        public bool ShowErrorMessages
        {
            get { return _showErrorMessages; }
            set
            {
                if (_showErrorMessages != value)
                {
                    _showErrorMessages = value;
                    OnPropertyChanged("ShowErrorMessages");
                    OnPropertyChanged("ShowErrorMessagesText");
                }
            }
        }

        public bool ShowEmergencyMessages
        {
            get { return _showEmergencyMessages; }
            set
            {
                if (_showEmergencyMessages != value)
                {
                    _showEmergencyMessages = value;
                    OnPropertyChanged("ShowEmergencyMessages");
                    OnPropertyChanged("ShowEmergencyMessagesText");
                }
            }
        }

        public string ShowInfoMessagesText
        {
            get
            {
                if (_showInfoMessages)
                    return LangMan[105804].Text;// "Enabled";
                return LangMan[105805].Text;// "Disabled";
            }
        }

        public string ShowWarningMessagesText
        {
            get
            {
                if (_showWarningMessages)
                    return LangMan[105804].Text;// "Enabled";
                return LangMan[105805].Text;// "Disabled";
            }
        }

        public string ShowErrorMessagesText
        {
            get
            {
                if (_showErrorMessages)
                    return LangMan[105804].Text;// "Enabled";
                return LangMan[105805].Text;// "Disabled";
            }
        }

        public string ShowEmergencyMessagesText
        {
            get
            {
                if (_showEmergencyMessages)
                    return LangMan[105806].Text;// "Acknowledged";
                return LangMan[105807].Text;// "Unacknowledged";
            }
        }

        public string Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged("Mode");
                }
            }
        }

        public List<Task> Tasks
        {
            get { return _tasks; }
            set
            {
                if (_tasks != value)
                {
                    _tasks = value;
                    OnPropertyChanged("Tasks");
                }
            }
        }

        public Task SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                if (_selectedTask != value)
                {
                    _selectedTask = value;
                    OnPropertyChanged("SelectedTask");
                }
            }
        }

        public ObservableCollection<DiagSlaveHistoryViewModelItem> Items
        {
            get { return _items; }
            set
            {
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        public string MessageCount
        {
            get { return _messageCount; }
            set
            {
                if (_messageCount != value)
                {
                    _messageCount = value;
                    OnPropertyChanged("MessageCount");
                }
            }
        }

        #endregion

        /// <summary>
        /// Pairs an action with its localized text; ToString returns that text, so converting a
        /// Task to a string shows it.
        /// </summary>
        public class Task
        {
            public EAction Action { get; private set; }

            public string Text { get; private set; }

            public Task(EAction action)
            {
                Action = action;
                // The text entry is 5940 plus the enum value, e.g. ENone gives 5940 and
                // EClearAllMessages (11) gives 5951.
                Text = EcLanguageManager.Instance[5940 + (int)action].Text;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        #region Scheduler

        /// <summary>
        /// Splits one scheduled refresh into two phases: the device read without GUI access, then
        /// applying the result with GUI access. _diagHistory carries the result from the first
        /// phase to the second.
        /// </summary>
        private class JobHandler : IJobHandler
        {
            private readonly DiagSlaveHistoryViewModel _vm;
            private EcSlaveDiagHistory _diagHistory;

            public JobHandler(DiagSlaveHistoryViewModel vm)
            {
                _vm = vm;
            }

            public void OnProcessWithoutGuiAccess()
            {
                _diagHistory = ReadItemsInBackground(_vm);
            }

            public void OnProcessWithGuiAccess()
            {
                // A failed read stores null here, so the view keeps its current content.
                if (_diagHistory == null)
                    return;

                _vm.UpdateItemsIfChanged(_diagHistory);
            }
        }

        #endregion

        public DiagSlaveHistoryViewModel(MainDialogViewModel mainVm, DeviceViewModel deviceVm, EcSlave slave = null)
        {
            // The job is only created here, not started, and is bound to this instance through the
            // handler.
            _job = deviceVm.Scheduler.CreateJob(new JobHandler(this));

            _mainVm = mainVm;
            _deviceVm = deviceVm;
            _slave = slave;

            Mode = LangMan[5935].Text;// "Unknown";
            // Until the first read only the no-op task exists, so ExecuteTask is disabled.
            Tasks = new List<Task> { new Task(EAction.ENone) };
            SelectedTask = Tasks[0];
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            if (_job != null)
            {
                // The job is removed from the device scheduler and the field is nulled, so
                // OnGenericDeviceNotification no longer starts it.
                _deviceVm.Scheduler.RemoveJob(_job);
                _job = null;
            }
        }

        public override void OnActivation()
        {
            base.OnActivation();

            // Only a view with no entries yet loads on activation. The update is queued on the
            // current thread's dispatcher, so it runs after OnActivation returns rather than
            // inside it.
            if ((Items == null) || (Items.Count == 0))
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { this.Update(); }), null);
        }

        public override void OnRefresh()
        {
            // A refresh reads synchronously behind a progress dialog, unlike the periodic job.
            Update();
        }

        public void Export()
        {
            SaveFileDialogViewModel saveFileDialog = new SaveFileDialogViewModel();
            saveFileDialog.FileName = "history";
            saveFileDialog.Title = EcLanguageManager.Instance[105802].Text;// "Select a file";
            saveFileDialog.Filter = EcLanguageManager.Instance[105803].Text;// "Text files (*.txt)|*.txt|All files (*.*)|*.*";

            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            // A false result ends Export before anything is written.
            if (dialogService.ShowSaveFileDialog(_mainVm, saveFileDialog) == false)
                return;

            string outputFileName = saveFileDialog.FileName;

            var exportedData = new List<string[]>();
            // The first row is a fixed, untranslated header, and each item then adds one row with
            // the same five columns in the same order. Acknowledged, Icon and SubIndex are not
            // exported.
            List<string> headerItem = new List<string>() { "Type", "Time", "ID", "Code", "Message" };
            exportedData.Add(headerItem.ToArray());
            foreach (DiagSlaveHistoryViewModelItem item in _items)
            {
                List<string> sl = new List<string>();
                sl.Add(item.Type);
                sl.Add(item.Time);
                sl.Add(item.MsgId);
                sl.Add(item.DiagCode);
                sl.Add(item.Message);
                exportedData.Add(sl.ToArray());
            }

            // Writing the file is left to ExportDiagHistory; a false result only shows a message
            // box.
            if (EcSlaveDiagHistory.ExportDiagHistory(exportedData, outputFileName) == false)
            {
                dialogService.ShowMessageBox
                (
                    _mainVm,
                    LangMan[5955].Text, //Export diag history failed
                    EcDefaultSettings.ProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
        }

        /// <summary>
        /// Turns the selected Task into one write to the device or slave. On success the selection
        /// is reset and the history is reloaded, so the task list shows the new state.
        /// </summary>
        public void ExecuteTask()
        {
            Task task = SelectedTask;
            if (task == null || task.Action == EAction.ENone)
                return;

            // t stays 0 when no case below matches, and the check after the switch treats that as
            // nothing to do. enable stays false for the clear and acknowledge actions.
            EcSlaveDiagHistory.ETask t = 0;
            bool enable = false;

            switch (task.Action)
            {
                case EAction.EEnableInfoMessages:
                case EAction.EDisableInfoMessages:
                    t = EcSlaveDiagHistory.ETask.ESetInfoMessages;
                    // Each enable/disable pair maps to the same write task; the flag records which
                    // of the two was chosen.
                    enable = task.Action == EAction.EEnableInfoMessages;
                    break;

                case EAction.EEnableWarningMessages:
                case EAction.EDisableWarningMessages:
                    t = EcSlaveDiagHistory.ETask.ESetWarningMessages;
                    enable = task.Action == EAction.EEnableWarningMessages;
                    break;

                case EAction.EEnableErrorMessages:
                case EAction.EDisableErrorMessages:
                    t = EcSlaveDiagHistory.ETask.ESetErrorMessages;
                    enable = task.Action == EAction.EEnableErrorMessages;
                    break;

                case EAction.EEnableEmergencyMessages:
                case EAction.EDisableEmergencyMessages:
                    t = EcSlaveDiagHistory.ETask.ESetEmergencyMessages;
                    enable = task.Action == EAction.EEnableEmergencyMessages;
                    break;

                case EAction.EEnableAcknowledgeMode:
                case EAction.EDisableAcknowledgeMode:
                    t = EcSlaveDiagHistory.ETask.ESetAcknowledgeMode;
                    enable = task.Action == EAction.EEnableAcknowledgeMode;
                    break;

                case EAction.EClearAllMessages:
                case EAction.EClearAcknowledgedMessages:
                    t = EcSlaveDiagHistory.ETask.EClearMessages;
                    break;

                case EAction.EAcknowledgeAllMessages:
                    t = EcSlaveDiagHistory.ETask.EAcknowledgeAllMessages;
                    break;
            }

            if (t == 0)
                return;

            IDevice dev;
            // Without a slave the write goes to the device with address 0; with a slave it goes to
            // the slave's device at the slave's address, cast to ushort.
            if (_slave != null)
                dev = _slave.Device;
            else
                dev = _deviceVm.Device;

            ushort address = 0;
            if (_slave != null)
                address = (ushort)_slave.Address;

            if (EcSlaveDiagHistory.Write(dev, address, t, enable))
            {
                // Resetting to the first entry makes CanExecuteTask false until the user picks
                // again.
                SelectedTask = Tasks[0];
                Update();
            }
            else
            {
                _deviceVm.ShowMasterError(5933);// "Executing task failed"
            }
        }

        /// <summary>
        /// Reads the history of a connected device synchronously and applies it. It returns without
        /// change while another Update is running or when the device is missing or not connected.
        /// </summary>
        public void Update()
        {
            if (_updateInProgress)
                return;

            if (_deviceVm == null || _deviceVm.Device == null || !_deviceVm.Device.IsConnected)
                return;

            _updateInProgress = true;
            EcSlaveDiagHistory diagHistory = null;
            // The read runs inside the progress dialog helper. Its result is taken from the
            // captured local after Show returns and is null when the read failed.
            ProgressDialogViewModelHelper.Show
            (
                _mainVm,
                LangMan[5934].Text,
                () => { diagHistory = ReadItemsInBackground(this); },
                false,
                false
            );
            _updateInProgress = false;

            if (diagHistory != null)
                UpdateItemsIfChanged(diagHistory);
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Only the slowest cyclic notification drives the periodic refresh, and only for the
            // active view.
            if (code == NotificationCode.ECyclicSlowest)
            {
                if (_mainVm.IsActiveView(this) == false)// if this view is not the active view
                    return;

                // Integer division truncates: a sleep time of 2500 ms gives 2 s, and anything
                // under 1000 ms gives 0.
                int intervalInS = _deviceVm.Device.GetSleepTimeInMs(NotificationCode.ECyclicSlowest) / 1000;

                // The job starts only when no progress operation is running, the job still exists
                // and the scheduler reports it stopped for that interval; otherwise the
                // notification is ignored.
                if (!EcProgress.IsRunning() && _job != null && _deviceVm.Scheduler.IsJobStopped(_job, intervalInS))
                    _deviceVm.Scheduler.StartJob(_job);
            }
        }

        /// <summary>
        /// Static so the job handler can call it for its instance. It reads from the slave when one
        /// was given, else from the device, and returns null when Read reports failure.
        /// </summary>
        private static EcSlaveDiagHistory ReadItemsInBackground(DiagSlaveHistoryViewModel vm)
        {
            Object deviceOrSlave;
            if (vm._slave == null)
                deviceOrSlave = vm._deviceVm.Device;
            else
                deviceOrSlave = vm._slave;

            var diagHistory = EcSlaveDiagHistory.Create(deviceOrSlave);
            if (diagHistory.Read())
                return diagHistory;

            return null;
        }

        /// <summary>
        /// Builds a fresh collection from every history entry, with a null history giving an empty
        /// one, and then orders it with SortItems.
        /// </summary>
        public static ObservableCollection<DiagSlaveHistoryViewModelItem> CreateItems(DiagSlaveHistoryViewModel vm, EcSlaveDiagHistory history)
        {
            var retItems = new ObservableCollection<DiagSlaveHistoryViewModelItem>();
            if (history == null)
                return retItems;

            foreach (var entry in history.Entries)
            {
                var item = new DiagSlaveHistoryViewModelItem();

                // Types other than info and warning all get the error icon and the error text.
                if (entry.Type == EcSlaveDiagHistory.EType.EInfo)
                    item.Icon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Question);
                else if (entry.Type == EcSlaveDiagHistory.EType.EWarning)
                    item.Icon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Warning);
                else
                    item.Icon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Error);

                if (entry.Type == EcSlaveDiagHistory.EType.EInfo)
                    item.Type = EcLanguageManager.Instance[105810].Text;// "Info";
                else if (entry.Type == EcSlaveDiagHistory.EType.EWarning)
                    item.Type = EcLanguageManager.Instance[105809].Text;// "Warning";
                else
                    item.Type = EcLanguageManager.Instance[105808].Text;// "Error"

                item.SubIndex = entry.MsgId;
                // D3 pads to three digits, e.g. 7 becomes 007; SubIndex keeps the raw number for
                // sorting.
                item.MsgId = String.Format("{0:D3}", entry.MsgId);
                item.DiagCode = entry.DiagCode.ToString();
                // Acknowledged holds localized text, not a bool, and UpdateItemsIfChanged compares
                // it as text.
                item.Acknowledged = EcLanguageManager.Instance[entry.Acknowledged ? 20004 : 20005].Text;
                // This placeholder stays when the entry time is 0.
                item.Time = EcLanguageManager.Instance[5936].Text;// "Device time is unknown";

                // convert time (EtherCAT nanoseconds since 2000 to date)
                if (entry.Time > 0)
                {
                    // Integer division drops the sub-millisecond part: 1,500,000,000 ns becomes
                    // 1500 ms, which is 2000/01/01 00:00:01.500 UTC before conversion to local
                    // time.
                    long ms = (long)(entry.Time / 1000000);
                    DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    epoch = epoch.AddMilliseconds(ms);
                    DateTime localTime = epoch.ToLocalTime();
                    item.Time = localTime.ToString("yyyy/MM/dd HH:mm:ss.fff");
                }

                item.Message = entry.Message;

                retItems.Add(item);
            }

            return SortItems(retItems.ToList(), history.NewestMessage);
        }

        /// <summary>
        /// Puts the item whose SubIndex equals the newest-message number first. Items up to and
        /// including it are sorted descending, followed by the items after it, also descending.
        /// Example: SubIndex 1 to 5 with newest 3 gives 3, 2, 1, 5, 4.
        /// </summary>
        private static ObservableCollection<DiagSlaveHistoryViewModelItem> SortItems(List<DiagSlaveHistoryViewModelItem> itemsList, uint historyNewestMessage)
        {
            // When no item matches, FirstOrDefault yields null and IndexOf gives -1, so the first
            // range is empty and the whole list is sorted descending. An empty list gives two
            // empty ranges.
            int index = itemsList.IndexOf(itemsList.FirstOrDefault(i => i.SubIndex == historyNewestMessage));

            var first = (from DiagSlaveHistoryViewModelItem vmI in itemsList.GetRange(0, index + 1)
                         orderby vmI.SubIndex descending
                         select vmI);

            var second = (from DiagSlaveHistoryViewModelItem vmI in itemsList.GetRange(index + 1, (itemsList.Count) - (index + 1))
                          orderby vmI.SubIndex descending
                          select vmI);

            List<DiagSlaveHistoryViewModelItem> itemList = first.Concat(second).ToList();

            ObservableCollection<DiagSlaveHistoryViewModelItem> itemCollection = new ObservableCollection<DiagSlaveHistoryViewModelItem>();
            foreach (DiagSlaveHistoryViewModelItem el in itemList)
                itemCollection.Add(el);

            return itemCollection;
        }

        /// <summary>
        /// Applies a read result. Flags and Mode are set every time, but Tasks and Items are
        /// replaced only when they differ, so a periodic read with nothing new keeps the bound list
        /// and the user's selection.
        /// </summary>
        private void UpdateItemsIfChanged(EcSlaveDiagHistory diagHistory)
        {
            ObservableCollection<DiagSlaveHistoryViewModelItem> newItems = CreateItems(this, diagHistory);

            // Parameter ungueltig
            if (newItems == null)
                return;

            ShowInfoMessages = diagHistory.ShowInfoMessages;
            ShowWarningMessages = diagHistory.ShowWarningMessages;
            ShowErrorMessages = diagHistory.ShowErrorMessages;
            ShowEmergencyMessages = diagHistory.ShowEmergencyMessages;

            if (diagHistory.BufferOverrun)
                Mode = diagHistory.AcknowledgeMode ? LangMan[5913].Text : LangMan[5912].Text;// "Acknowledge mode with buffer overrun" : "FIFO mode with buffer overrun";
            else
                Mode = diagHistory.AcknowledgeMode ? LangMan[5911].Text : LangMan[5910].Text;// "Acknowledge mode" : "FIFO mode";

            // The list always opens with ENone and then offers the opposite of each current flag,
            // e.g. info messages enabled gives EDisableInfoMessages.
            var tasks = new List<Task>
            { 
                new Task(EAction.ENone),
                new Task(ShowInfoMessages ? EAction.EDisableInfoMessages : EAction.EEnableInfoMessages), 
                new Task(ShowWarningMessages ? EAction.EDisableWarningMessages : EAction.EEnableWarningMessages), 
                new Task(ShowErrorMessages ? EAction.EDisableErrorMessages : EAction.EEnableErrorMessages) 
            };

            // Emergency and acknowledge-mode toggles appear only for a slave view. A device view
            // without acknowledge mode gets five tasks, and a slave view in acknowledge mode gets
            // eight.
            if (_slave != null)
            {
                tasks.Add(new Task(ShowEmergencyMessages ? EAction.EDisableEmergencyMessages : EAction.EEnableEmergencyMessages));
                tasks.Add(new Task(diagHistory.AcknowledgeMode ? EAction.EDisableAcknowledgeMode : EAction.EEnableAcknowledgeMode));
            }

            if (diagHistory.AcknowledgeMode == false)
            {
                tasks.Add(new Task(EAction.EClearAllMessages));
            }
            else
            {
                tasks.Add(new Task(EAction.EAcknowledgeAllMessages));
                // Clearing only acknowledged messages is offered when NewestAckMessage is above 0;
                // otherwise clear-all is offered.
                tasks.Add(new Task((diagHistory.NewestAckMessage > 0) ? EAction.EClearAcknowledgedMessages :
                                                                        EAction.EClearAllMessages));
            }

            // Are the tasks still the old ones?
            bool areTasksEqual = false;
            // areTasksEqual is set true when the count differs or any position holds a different
            // action. Only then are Tasks replaced and the selection reset to ENone.
            if (Tasks == null || Tasks.Count != tasks.Count)
                areTasksEqual = true;

            else if (Tasks.Where((t, i) => t.Action != tasks[i].Action).Any())
                areTasksEqual = true;

            // If not, update Tasks and SelectedTask
            if (areTasksEqual == true)
            {
                Tasks = tasks;
                SelectedTask = Tasks[0];
            }

            // update Items if empty (on start-up) 
            if (_items == null)
            {
                Items = newItems;
                // MessageCount is formatted from the new count and MaximumMessages, and it changes
                // only together with Items.
                MessageCount = String.Format(LangMan[5927].Text, newItems.Count, diagHistory.MaximumMessages);
                return;
            }

            // update Items if different count
            if (_items.Count != newItems.Count)
            {
                Items = newItems;
                MessageCount = String.Format(LangMan[5927].Text, newItems.Count, diagHistory.MaximumMessages);
                return;
            }

            // if both are empty, then nothing changed
            if (newItems.Count == 0 && _items.Count == 0)
                return;

            // check first line as short cut, should handle 99% of the cases
            if (newItems[0].Time.Equals(_items[0].Time) == false ||
                newItems[0].Acknowledged.Equals(_items[0].Acknowledged) == false ||
                newItems[0].Message.Equals(_items[0].Message) == false)
            {
                Items = newItems;
                MessageCount = String.Format(LangMan[5927].Text, newItems.Count, diagHistory.MaximumMessages);
                return;
            }

            // check all lines: check if each items of the current list is also in the list of new items
            foreach (DiagSlaveHistoryViewModelItem item in _items)
            {
                bool found = false;

                foreach (DiagSlaveHistoryViewModelItem newItem in newItems)
                {
                    if (item.Time.Equals(newItem.Time) &&
                        item.Acknowledged.Equals(newItem.Acknowledged) &&
                        item.Message.Equals(newItem.Message))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    Items = newItems;
                    MessageCount = String.Format(LangMan[5927].Text, newItems.Count, diagHistory.MaximumMessages);
                    return;
                }
            }
        }
    }
}
