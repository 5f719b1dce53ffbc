using SeldaLor;
using EcViewModel.DialogService;
using EcViewModel.DialogsVM;
using EcViewModel.TreeVM;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// View model of configuration, device - preferences - notification trigger section.
    /// </summary>
    public class CfgMasterNotificationTriggerViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Parent device view model.
        /// </summary>
        private readonly DeviceViewModel _deviceVm;

        /// <summary>
        /// Device that the notifications trigger belonged to.
        /// </summary>
        private readonly EcDevice _device;

        /// <summary>
        /// Trigger view model collection object.
        /// </summary>
        private ObservableCollection<NotificationTriggerViewModel> _triggers;

        /// <summary>
        /// Selected trigger view model object.
        /// </summary>
        private NotificationTriggerViewModel _selectedTrigger;

        /// <summary>
        /// Flag used to keep track if view needs to be refreshed on next activation.
        /// </summary>
        private bool _isRefreshPending;

        /// <summary>
        /// New trigger command object.
        /// </summary>
        private RelayCommand _newTriggerCommand;

        /// <summary>
        /// ID assigned to the next new notifications trigger.
        /// </summary>
        private int _id;

        #endregion Members

        #region Properties

        /// <summary>
        /// Selection helper for <see cref="NotificationTriggerViewModel"/>.
        /// </summary>
        public ListSelectionHelper TriggerSelectionHelper { get; private set; }

        /// <summary>
        /// Trigger view model colelction property.
        /// </summary>
        public ObservableCollection<NotificationTriggerViewModel> Triggers
        {
            get { return this._triggers; }
            set
            {
                if (this._triggers != value)
                {
                    this._triggers = value;
                    this.OnPropertyChanged("Triggers");
                }
            }
        }

        /// <summary>
        /// Selected trigger view model property.
        /// </summary>
        public NotificationTriggerViewModel SelectedTrigger
        {
            get { return this._selectedTrigger; }
            set
            {
                if (this._selectedTrigger != value)
                {
                    this._selectedTrigger = value;
                    this.OnPropertyChanged("SelectedTrigger");
                }
            }
        }

        /// <summary>
        /// Flag that indicates whether set to online or offline.
        /// </summary>
        public bool Online { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Overloaded construtor of the configuration trigger view model.
        /// </summary>
        /// <param name="deviceVm">Device viewmodel.</param>
        public CfgMasterNotificationTriggerViewModel(DeviceViewModel deviceVm)
        {
            this.TriggerSelectionHelper = new ListSelectionHelper();
            this.TriggerSelectionHelper.SupportUpdateListSelection = true;
            this._deviceVm = deviceVm;
            this._device = deviceVm.Device;
            // Starting with a pending refresh makes the first activation build the trigger list,
            // since the constructor leaves Triggers null.
            this._isRefreshPending = true;
            this.Online = false;
            // Ids count up from zero for triggers added during this view model's lifetime; the
            // counter is raised past the ids of triggers already on the device before each add.
            this._id = 0;
        }

        #endregion Constructors

        #region Command Handlers

        /// <summary>
        /// Gets command for creating a new trigger.
        /// </summary>
        public ICommand NewTriggerCommand
        {
            get
            {
                if (this._newTriggerCommand == null)
                {
                    this._newTriggerCommand = new RelayCommand(
                        delegate { this.NewTrigger(); },
                        delegate { return this.CanNewTrigger; });
                }
                return this._newTriggerCommand;
            }
        }

        #endregion Command Handlers

        #region Methods

        /// <summary>
        /// Refresh the <see cref="CfgMasterNotificationTriggerViewModel.Triggers"/> based on device
        /// <see cref="EcDeviceCfgTrigger"/>.
        /// </summary>
        public void Update()
        {
            ObservableCollection<NotificationTriggerViewModel> newCollection = this.CreateTriggersList();

            // The selection helper decides whether the list actually changed and picks which item
            // stays selected, using LastAction set by add or delete; the collection is only
            // replaced when it reports a change.
            if (this.TriggerSelectionHelper.Update(this.Triggers, newCollection, this.SelectedTrigger))
            {
                this.Triggers = newCollection;
                // The helper may return a different item instance than the old selection, for
                // example the newly added or the neighbour of a deleted item, so selection is
                // re-taken from it.
                this.SelectedTrigger = this.TriggerSelectionHelper.SelectedItem as NotificationTriggerViewModel;
            }
        }

        /// <summary>
        /// Create trigger view model collection.
        /// </summary>
        /// <returns>Refreshed trigger view model collection.</returns>
        public ObservableCollection<NotificationTriggerViewModel> CreateTriggersList()
        {
            ObservableCollection<NotificationTriggerViewModel> list = new ObservableCollection<NotificationTriggerViewModel>();

            foreach (var trigger in this._device.Trigger.NotificationTriggers)
            {
                // Each wrapper copies Slave, Notification, Enable and DoNotStop at build time and
                // keeps NotificationTriggers as the live model object; edits write to the model,
                // and the copies only catch up on the next Update.
                list.Add(new NotificationTriggerViewModel
                {
                    Slave = trigger.Slave,
                    Notification = trigger.Notification,
                    Parent = this,
                    NotificationTriggers = trigger,
                    Enable = trigger.Enable,
                    DoNotStop = trigger.DoNotStop,
                    Id = trigger.Id
                });
            }

            return list;
        }

        /// <summary>
        /// Gets whether there is a new trigger view model can be created.
        /// </summary>
        public bool CanNewTrigger
        {
            get
            {
                // Adding triggers is only allowed offline.
                if (this.Online)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Creates a new trigger from the edit dialog and adds it to the device.
        /// </summary>
        public void NewTrigger()
        {
            var editDialog = new NotificationTriggerEditDialogViewModel(this._deviceVm);
            editDialog.Enable = true;
            editDialog.DoNotStop = false;

            ServiceLocator.Resolve<IDialogService>().ShowDialog(this._deviceVm.MainDialogVm, editDialog);

            // The dialog is treated as confirmed only when DialogResult is OK; any other result
            // aborts without changing the device.
            if (editDialog.DialogResult != DialogResultType.OK)
                return;

            // LastAction is set before AddTrigger so the refresh triggered by the device can
            // select the added item.
            this.TriggerSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;

            EcDeviceCfgTrigger.NotificationTrigger trigger = new EcDeviceCfgTrigger.NotificationTrigger();
            trigger.Slave = editDialog.SelectedSlave;
            trigger.Notification = editDialog.SelectedNotification;
            trigger.Enable = editDialog.Enable;
            trigger.DoNotStop = editDialog.DoNotStop;
            foreach (var existing in this._device.Trigger.NotificationTriggers)
            {
                if (existing.Id >= this._id)
                {
                    this._id = existing.Id + 1;
                }
            }

            // The post-increment hands out the current value and advances the counter.
            trigger.Id = this._id++;

            // The list is not updated here; it refreshes through a later device notification that
            // calls Update.
            this._device.Trigger.AddTrigger(trigger);
        }

        /// <summary>
        /// Gets whether edit trigger can be done.
        /// </summary>
        /// <param name="trigger">Trigger instance.</param>
        /// <returns>True if trigger is not null.</returns>
        public bool CanEditTrigger(EcDeviceCfgTrigger.NotificationTrigger trigger)
        {
            return trigger != null;
        }

        /// <summary>
        /// Changes notificaion trigger.
        /// </summary>
        public void EditTrigger(NotificationTriggerViewModel vvm)
        {
            // Editing is permitted online too, unlike add and delete; the dialog receives the
            // Online flag so it can restrict itself.
            if (!this.CanEditTrigger(vvm.NotificationTriggers))
            {
                return;
            }

            NotificationTriggerEditDialogViewModel editDialog = new NotificationTriggerEditDialogViewModel(this._deviceVm);
            editDialog.Online = this.Online;
            editDialog.EditMode = true;
            editDialog.SelectedSlave = vvm.Slave;
            editDialog.SelectedNotification = vvm.Notification;
            editDialog.Enable = vvm.Enable;
            editDialog.DoNotStop = vvm.DoNotStop;

            ServiceLocator.Resolve<IDialogService>().ShowDialog(this._deviceVm.MainDialogVm, editDialog);

            // As in NewTrigger, only an OK result applies the changes.
            if (editDialog.DialogResult != DialogResultType.OK)
                return;

            // The model object is mutated in place; the view model's own copied fields stay stale
            // until Update rebuilds the list.
            vvm.NotificationTriggers.Slave = editDialog.SelectedSlave;
            vvm.NotificationTriggers.Notification = editDialog.SelectedNotification;
            vvm.NotificationTriggers.Enable = editDialog.Enable;
            vvm.NotificationTriggers.DoNotStop = editDialog.DoNotStop;
            // EditTrigger takes no arguments, so it can only signal that the already mutated
            // trigger collection changed.
            this._device.Trigger.EditTrigger();
        }

        /// <summary>
        /// Gets whether delete trigger operation can be done.
        /// </summary>
        /// <param name="trigger">Trigger instance.</param>
        /// <returns>True if trigger is not null and not online.</returns>
        public bool CanDeleteTrigger(EcDeviceCfgTrigger.NotificationTrigger trigger)
        {
            if (this.Online)
            {
                return false;
            }

            return trigger != null;
        }

        /// <summary>
        /// Removes the trigger.
        /// </summary>
        /// <param name="trigger">Trigger instance.</param>
        public void DeleteTrigger(EcDeviceCfgTrigger.NotificationTrigger trigger)
        {
            // Only an explicit Yes deletes; No, Cancel or closing the box leave the trigger in
            // place.
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(this._deviceVm.MainDialogVm, LangMan[1854].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // LastAction must be set before RemoveTrigger so the next Update can move the
                // selection to a remaining item.
                this.TriggerSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;

                this._device.Trigger.RemoveTrigger(trigger);
            }
        }

        /// <summary>
        /// Pushes updates if needed.
        /// </summary>
        public override void OnActivation()
        {
            if (this._isRefreshPending == true)
            {
                this._isRefreshPending = false;
                this.Update();
            }
        }

        /// <summary>
        /// Handles generic device notifications.
        /// </summary>
        /// <param name="code">Notification code.</param>
        /// <param name="data">Additional data.</param>
        /// <param name="msg">Notification message.</param>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Without a main dialog the notification is dropped entirely and no pending refresh is
            // recorded.
            if (this._deviceVm.MainDialogVm == null)
                return;

            // Only slave-loaded and settings-applied notifications can change the trigger set;
            // others are ignored.
            if (code == NotificationCode.EOnUpdateTree || code == NotificationCode.EOnTriggerTabChanged)
            {
                if (this._deviceVm.MainDialogVm.IsActiveView(this))
                {
                    this.Update();
                }
                else
                {
                    this._isRefreshPending = true;
                }
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Trigger view model of the notification trigger.
    /// </summary>
    public class NotificationTriggerViewModel : ViewModelBase, ListSelectionHelper.IItem
    {
        #region Members

        /// <summary>
        /// Stores reference to the Edit command.
        /// </summary>
        private RelayCommand _editCommand;

        /// <summary>
        /// Stores reference to the Delete command.
        /// </summary>
        private RelayCommand _deleteCommand;

        #endregion

        #region CommandHandlers

        /// <summary>
        /// Gets the Edit command.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return this._editCommand ?? (this._editCommand = new RelayCommand(
                        delegate { this.Edit(); },
                        delegate { return this.CanEdit; }));
            }
        }

        /// <summary>
        /// Gets the Delete command.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return this._deleteCommand ?? (this._deleteCommand = new RelayCommand(
                        delegate { this.Delete(); },
                        delegate { return this.CanDelete; }));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets whether edit trigger can be conducted.
        /// </summary>
        public bool CanUpdate
        {
            // CanUpdate is what the selection helper checks and simply mirrors CanEdit.
            get { return this.CanEdit; }
        }

        /// <summary>
        /// Gets whether edit trigger can be conducted.
        /// </summary>
        public bool CanEdit
        {
            get { return this.Parent.CanEditTrigger(this.NotificationTriggers); }
        }

        /// <summary>
        /// Gets whether delete trigger can be conducted.
        /// </summary>
        public bool CanDelete
        {
            get { return this.Parent.CanDeleteTrigger(this.NotificationTriggers); }
        }

        /// <summary>
        /// Parent configuration view model owning the trigger.
        /// </summary>
        public CfgMasterNotificationTriggerViewModel Parent { get; set; }

        /// <summary>
        /// Notification trigger instance.
        /// </summary>
        public EcDeviceCfgTrigger.NotificationTrigger NotificationTriggers { get; set; }

        /// <summary>
        /// ID of the notifications trigger.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Notification slave instance.
        /// </summary>
        public EcDeviceCfgTrigger.NotificationSlave Slave { get; set; }

        /// <summary>
        /// Notification instance.
        /// </summary>
        public string Notification { get; set; }

        /// <summary>
        /// Flag that indicates whether the notification trigger operation is enabled.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Flag that indicates whether the stack should or should not stop when there is a trigger.
        /// </summary>
        public bool DoNotStop { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the text of the item used for list selection.
        /// </summary>
        /// <returns>Name of the trigger's slave and the trigger Id.</returns>
        public string ToListSelectionItem()
        {
            // Throws when the trigger or its Slave is null; the item text is the slave's name and
            // the trigger Id, so two triggers on the same slave stay apart.
            return string.Format("{0}#{1}", this.NotificationTriggers.Slave.Name, this.NotificationTriggers.Id);
        }

        /// <summary>
        /// Updates the selected item.
        /// </summary>
        /// <param name="item">Item instance.</param>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            // Called by the selection helper to copy values from the freshly built item into this
            // existing instance, so the bound row object survives a refresh.
            ListSelectionHelper.CopyItemProperties(item, this);
        }

        /// <summary>
        /// Edits selected trigger.
        /// </summary>
        private void Edit()
        {
            this.Parent.EditTrigger(this);
        }

        /// <summary>
        /// Deletes selected trigger.
        /// </summary>
        private void Delete()
        {
            this.Parent.DeleteTrigger(this.NotificationTriggers);
        }

        #endregion Methods
    }
}
