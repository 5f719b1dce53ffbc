/*
 * Lists a device's variable triggers and lets the user add, edit and delete them through a dialog.
 * CfgMasterTriggerViewModel builds one TriggerViewModel row per trigger in the device's trigger
 * configuration and passes the old and new lists to ListSelectionHelper, which decides whether the
 * list and its selection are replaced. Each row's Edit and Delete commands call back into its
 * Parent, which shows TriggerEditDialogViewModel or a confirmation box and then changes the device
 * model. While Online is true, adding and deleting are refused and edits are also sent on through
 * the device view model. The list is rebuilt on connection and trigger-tab notifications, at once
 * if the view is active, otherwise on its next activation.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using EcResources;
using SeldaLor;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    //============================================================================================================
    // TriggerViewModel
    //============================================================================================================

    public class TriggerViewModel : ViewModelBase, ListSelectionHelper.IItem
    {
        //========================= COMMANDS

        private RelayCommand _editCommand = null;
        private RelayCommand _deleteCommand = null;

        public System.Windows.Input.ICommand EditCommand 
        { 
            get
            {
                if (_editCommand == null)
                {
                    // Both commands are created once on first access and ask the Parent's rules
                    // whenever their state is queried.
                    _editCommand = new RelayCommand (
                        (param) => Edit(),
                        (param) => CanEdit);
                }
                return _editCommand;
            } 
        }

        public System.Windows.Input.ICommand DeleteCommand
        { 
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand (
                        (param) => Delete(),
                        (param) => CanDelete);
                }
                return _deleteCommand;
            }
        }

        //===========================

        public bool CanUpdate
        {
            // Same answer as CanEdit, so a row may be updated exactly when it may be edited.
            get { return CanEdit; }
        }

        public bool CanEdit 
        {
            // Needs Parent to be set; true whenever the row has a trigger, online or not.
            get { return Parent.CanEditTrigger(VariableTriggers); }
        }

        public bool CanDelete
        {
            // Unlike CanEdit, this is also false while the parent is Online.
            get { return Parent.CanDeleteTrigger(VariableTriggers); }
        }

        //======================= IMPLEMENTATION DATA

        public CfgMasterTriggerViewModel Parent { get; set; }
        /// <summary>
        /// The device's own trigger object: EditTrigger writes the dialog results straight into it,
        /// and DeleteTrigger removes it.
        /// </summary>
        public EcDeviceCfgTrigger.VariableTrigger VariableTriggers { get; set; }
        public uint Id { get; set; }
        public string LeftOperand { get; set; }
        public string Operator { get; set; }
        /// <summary>
        /// Holds either the right variable's name or the compare value, as chosen in
        /// CreateTriggersList.
        /// </summary>
        public object RightOperand { get; set; }
        public bool CompareWithValue { get; set; }
        public bool Enable { get; set; }
        public bool DoNotStop { get; set; }

        //===========================

        public string ToListSelectionItem()
        {
            // The list helper matches rows by this text, the left variable name and the trigger Id,
            // so two triggers with the same left variable stay apart.
            return string.Format("{0}#{1}", VariableTriggers.LeftVariable, VariableTriggers.Id);
        }

        /// <summary>
        /// Delegates to ListSelectionHelper.CopyItemProperties with the incoming item and this row;
        /// the parent's helper is created with SupportUpdateListSelection set.
        /// </summary>
        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            ListSelectionHelper.CopyItemProperties(item, this, null);
        }


        //======================================================================================== ACTION

        private void Edit()
        {
            // Passes the whole row, since the dialog is filled from both the row's fields and its
            // trigger.
            Parent.EditTrigger(this);
        }

        private void Delete()
        {
            // Passes only the trigger object, which is what the device removes.
            Parent.DeleteTrigger(VariableTriggers);
        }
    }


    //============================================================================================================
    // CfgMasterTriggerViewModel
    //============================================================================================================

    public class CfgMasterTriggerViewModel : ViewModelBase
    {
        //============================================================= VM SECTION (MODEL DEPENDENCIES AEREA)

        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// _id numbers new triggers and starts at 0 in every instance. Before each new trigger it is
        /// raised past the Ids of the triggers that already exist.
        /// </summary>
        private readonly EcDevice _device;
        /// <summary>
        /// Compares each newly built list with the one shown and carries the selection across
        /// rebuilds.
        /// </summary>
        private ListSelectionHelper _triggerSelectionHelper;
        private ObservableCollection<TriggerViewModel> _triggers;
        private TriggerViewModel _selectedTrigger = null;
        /// <summary>
        /// Starts true in the constructor, so the first OnActivation builds the list.
        /// </summary>
        private bool _isRefreshPending = false;
        private uint _id = 0;

        public ListSelectionHelper TriggerSelectionHelper { get { return _triggerSelectionHelper; } }
        public ObservableCollection<TriggerViewModel> Triggers 
        {
            get { return _triggers; }
            set
            {
                if (_triggers != value)
                {       
                    _triggers = value;
                    OnPropertyChanged("Triggers");
                }
            }
        }
        public TriggerViewModel SelectedTrigger 
        {
            get { return _selectedTrigger; }
            set
            {
                if (_selectedTrigger != value)
                {
                    _selectedTrigger = value;
                    OnPropertyChanged("SelectedTrigger");
                }
            }
        }
        /// <summary>
        /// Set from outside; it blocks adding and deleting and makes edits also go to the device.
        /// </summary>
        public bool Online { get; set; }


        //======================================================================================== ACTIONS

        public CfgMasterTriggerViewModel(DeviceViewModel deviceVm)
        {
            _triggerSelectionHelper = new ListSelectionHelper { SupportUpdateListSelection = true };
            _deviceVm = deviceVm;
            _device = deviceVm.Device;
            _isRefreshPending = true;
            Online = false;
            _id = 0;
        }

        //======================================================================================== COMMANDS

        private RelayCommand _newTriggerCommand = null;

        public System.Windows.Input.ICommand NewTriggerCommand
        {
            get
            {
                // Created on first access; CanNewTrigger keeps it disabled while Online.
                return _newTriggerCommand ??
                    (_newTriggerCommand = new RelayCommand((param) => NewTrigger(),
                        (param) => CanNewTrigger));
            }
        }


        ////////////////////////////////////////////////////// PUBLIC METHODS

        public void Update()
        {
            ObservableCollection<TriggerViewModel> triggers = CreateTriggersList();
            // The new list replaces the shown one only when the helper reports true; the selection
            // is then taken from the helper, since the rows are new objects.
            if (TriggerSelectionHelper.Update(Triggers, triggers, SelectedTrigger))
            {
                Triggers = triggers;
                SelectedTrigger = TriggerSelectionHelper.SelectedItem as TriggerViewModel;
            }
        }

        public ObservableCollection<TriggerViewModel> CreateTriggersList()
        {
            ObservableCollection<TriggerViewModel> tivmList = new ObservableCollection<TriggerViewModel>();

            // One row per trigger, in the device's order; each row keeps a reference to its
            // trigger so edits and deletes act on it.
            foreach (EcDeviceCfgTrigger.VariableTrigger trigger in _device.Trigger.VariableTriggers)
            {
                // RightOperand takes the right variable when one is set, else the compare value;
                // the cast to object gives both branches of the conditional a common type.
                tivmList.Add(new TriggerViewModel
                {
                    Parent = this,
                    VariableTriggers = trigger,
                    LeftOperand = trigger.LeftVariable,
                    Operator = EcDeviceCfgTrigger.OperatorToString(trigger.Operator, true),
                    RightOperand = trigger.RightVariable != null ? trigger.RightVariable : (object)trigger.RightOperand,
                    CompareWithValue = trigger.CompareWithValue,
                    Enable = trigger.Enable,
                    DoNotStop = trigger.DoNotStop,
                    Id = trigger.Id
                });
            }
            return tivmList;
        }


        //======================================================================================== TRIGGER

        public bool CanNewTrigger
        {
            get 
            {
                // Adding is refused while Online; offline it is always allowed.
                if (Online)
                    return false;
                return true; 
            }
        }

        public void NewTrigger()
        {
            // The dialog starts with the trigger enabled and DoNotStop off.
            TriggerEditDialogViewModel tvm = new TriggerEditDialogViewModel(_deviceVm);
            tvm.Enable = true;
            tvm.DoNotStop = false;
            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            dialogService.ShowDialog(_deviceVm.MainDialogVm, tvm);
            // Any result other than zero leaves the device unchanged.
            if (tvm.DialogResult != 0)
                return;

            // Set before the device changes, so the helper treats the next Update as an added row.
            TriggerSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            EcDeviceCfgTrigger.VariableTrigger trigger = new EcDeviceCfgTrigger.VariableTrigger();
            trigger.LeftVariable = tvm.LeftVariable;
            // Only the enabled right-hand side is stored and the other is set to null;
            // CompareWithValue below records which one was chosen.
            trigger.RightVariable = tvm.IsRightVariableEnabled ? tvm.RightVariable : null;
            trigger.RightOperand = tvm.IsRightValueEnabled ? tvm.RightValue : null;
            trigger.Operator = tvm.SelectedOperator.Operator;
            trigger.Enable = tvm.Enable;
            trigger.DoNotStop = tvm.DoNotStop;
            // Raises _id past every existing Id. Example: Ids 0 and 3 with _id at 0 give _id 4, so
            // the new trigger gets 4 and _id becomes 5; a later add with Ids 0, 3 and 4 leaves 5
            // in place and uses it.
            foreach (EcDeviceCfgTrigger.VariableTrigger existing in _device.Trigger.VariableTriggers)
                if (existing.Id >= _id) _id = existing.Id + 1;
            trigger.Id = _id++;
            trigger.CompareWithValue = tvm.IsRightValueEnabled;
            _device.Trigger.AddTrigger(trigger);
        }

        public bool CanEditTrigger(EcDeviceCfgTrigger.VariableTrigger trigger)
        {
            // A null trigger is the only case refused; unlike deleting, editing is allowed while
            // Online.
            if (trigger == null)
                return false;
            
            return true; 
        }

        public void EditTrigger(TriggerViewModel vvm)
        {
            // Repeats the command's check, so a call for a row without a trigger does nothing.
            if (!CanEditTrigger(vvm.VariableTriggers))
                return;

            TriggerEditDialogViewModel tvm = new TriggerEditDialogViewModel(_deviceVm);
            tvm.Online = this.Online;
            tvm.EditMode = true;
            tvm.LeftVariable = vvm.LeftOperand;
            tvm.RightVariable = vvm.VariableTriggers.RightVariable;
            // Which right-hand side is enabled is inferred from which field is non-null; the
            // stored CompareWithValue is not read here.
            tvm.IsRightVariableEnabled = vvm.VariableTriggers.RightVariable != null;
            tvm.RightValue = vvm.VariableTriggers.RightOperand;
            tvm.IsRightValueEnabled = vvm.VariableTriggers.RightOperand != null;
            tvm.Enable = vvm.Enable;
            tvm.DoNotStop = vvm.DoNotStop;
            // Selects the first dialog operator equal to the trigger's operator; if none matches,
            // SelectedOperator is left as the dialog set it.
            foreach (TriggerEditDialogViewModel.TriggerOperatorVm op in tvm.Operators)
            {
                if (op.Operator == vvm.VariableTriggers.Operator)
                {
                    tvm.SelectedOperator = op;
                    break;
                }
            }

            IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
            dialogService.ShowDialog(_deviceVm.MainDialogVm, tvm);
            // As in NewTrigger, only a zero result applies the changes.
            if (tvm.DialogResult != 0)
                return;

            // Results go into the existing trigger object; the row's copied fields such as
            // LeftOperand change only when Update rebuilds the list.
            vvm.VariableTriggers.LeftVariable = tvm.LeftVariable;
            vvm.VariableTriggers.RightVariable = tvm.IsRightVariableEnabled ? tvm.RightVariable : null;
            vvm.VariableTriggers.RightOperand = tvm.IsRightValueEnabled ? tvm.RightValue : null;
            vvm.VariableTriggers.Operator = tvm.SelectedOperator.Operator;
            vvm.VariableTriggers.Enable = tvm.Enable;
            vvm.VariableTriggers.DoNotStop = tvm.DoNotStop;
            vvm.VariableTriggers.CompareWithValue = tvm.IsRightValueEnabled;

            // Reports the edit to the trigger configuration; while Online the changed trigger is
            // also sent through the device view model.
            _device.Trigger.EditTrigger();
            if (Online)
                _deviceVm.EditTrigger(vvm.VariableTriggers);
        }

        public bool CanDeleteTrigger(EcDeviceCfgTrigger.VariableTrigger trigger)
        {
            // Deleting is refused while Online or for a row without a trigger.
            if (Online)
                return false;

            if (trigger == null)
                return false;
            
            return true;
        }

        public void DeleteTrigger(EcDeviceCfgTrigger.VariableTrigger trigger)
        {
            // Only Yes removes the trigger; No and Cancel both leave it in place.
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_deviceVm.MainDialogVm, LangMan[1854].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                // Recorded before removal, as in the add case, for the helper's next Update.
                TriggerSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;
                _device.Trigger.RemoveTrigger(trigger);
            }
        }


        ////////////// GENERIC NOTIFICATIONS

        /// <see cref="ViewModelBase"/>
        public override void OnActivation()
        {
            // Rebuilds only when a refresh is pending, which includes the first activation after
            // construction.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }


        /// <see cref="ViewModelBase"/>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Without a main dialog the notification is dropped and no refresh is marked pending.
            if (_deviceVm.MainDialogVm == null)
                return;

            // Connection and trigger-tab changes both rebuild the list: now if this view is
            // active, otherwise on its next activation.
            if ((code == NotificationCode.EConnected) ||
                (code == NotificationCode.EOnTriggerTabChanged))
            {
                if (_deviceVm.MainDialogVm.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    _isRefreshPending = true;
                }
            }
        }
    }
}
