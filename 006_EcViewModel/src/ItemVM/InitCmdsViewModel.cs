using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The start-up commands of a slave (CoE, SoE, EoE, AoE) as one list. CoE and SoE commands can
    /// be added, copied, edited, moved and deleted; EoE and AoE commands are only shown.
    /// </summary>
    public class InitCmdsViewModel : ViewModelBase
    {
        private readonly DeviceViewModel _deviceVm;
        private ObservableCollection<InitCmdsViewModelItem> _items = new ObservableCollection<InitCmdsViewModelItem>();
        private InitCmdsViewModelItem _selectedItem;
        /// <summary>
        /// Set when a relevant notification arrives while the view is not active. The next
        /// activation then rebuilds the list once.
        /// </summary>
        private bool _isRefreshPending;
        private RelayCommand _newCoeCommand;
        private RelayCommand _newSoeCommand;
        private RelayCommand _copyCommand;

        public InitCmdsViewModel(DeviceViewModel deviceVm, EcSlave slave, MainDialogViewModel mainVm)
        {
            _deviceVm = deviceVm;
            Slave = slave;
            MainVm = mainVm;
            ListSelectionHelper = new ListSelectionHelper { SupportUpdateListSelection = true };
            // The list is filled on construction, so it does not wait for the first activation.
            Update();
        }

        public EcSlave Slave { get; private set; }

        public MainDialogViewModel MainVm { get; private set; }

        public ListSelectionHelper ListSelectionHelper { get; private set; }

        /// <summary>
        /// The CoE object dictionary entries of the slave, offered when a CoE command is edited.
        /// </summary>
        public IEnumerable<EcSlaveCfgCoe.OdEntry> OdCache
        {
            // Null when the slave has no CoE configuration.
            get { return Slave.CoeData != null ? Slave.CoeData.OdEntries : null; }
        }

        public ObservableCollection<InitCmdsViewModelItem> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public InitCmdsViewModelItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Setting the same item again raises no change.
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public bool CanAddCoe
        {
            // A CoE command can only be added when the ENI slave supports CoE. The same rule holds
            // for SoE below.
            get { return !IsDisposing && Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe); }
        }

        public bool CanAddSoe
        {
            get { return !IsDisposing && Slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ESoe); }
        }

        public ICommand NewCoeCommand
        {
            get { return _newCoeCommand ?? (_newCoeCommand = new RelayCommand(param => NewCoe(null), param => CanAddCoe)); }
        }

        public ICommand NewSoeCommand
        {
            get { return _newSoeCommand ?? (_newSoeCommand = new RelayCommand(param => NewSoe(null), param => CanAddSoe)); }
        }

        /// <summary>
        /// Adds a new command that starts with the values of the selected one.
        /// </summary>
        public ICommand CopyCommand
        {
            get { return _copyCommand ?? (_copyCommand = new RelayCommand(param => Copy(), param => CanCopy)); }
        }

        public bool CanCopy
        {
            get
            {
                // Only CoE and SoE rows can be copied, and only while their protocol may be added.
                // EoE and AoE rows are never copyable.
                return SelectedItem != null &&
                       ((SelectedItem is InitCmdsViewModelCoeItem && CanAddCoe) || (SelectedItem is InitCmdsViewModelSoeItem && CanAddSoe));
            }
        }

        private void NewCoe(object itemToCopy)
        {
            // Set before the new item is created, so that the selection logic of the following
            // list update treats the change as an addition.
            ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            new InitCmdsViewModelCoeItem { Parent = this }.New(itemToCopy);
        }

        private void NewSoe(object itemToCopy)
        {
            ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EAddedItem;
            new InitCmdsViewModelSoeItem { Parent = this }.New(itemToCopy);
        }

        private void Copy()
        {
            // Rows of other types do nothing here. CanCopy already excludes them.
            if (SelectedItem is InitCmdsViewModelCoeItem)
                NewCoe(SelectedItem.InitCmdObject);
            else if (SelectedItem is InitCmdsViewModelSoeItem)
                NewSoe(SelectedItem.InitCmdObject);
        }

        /// <summary>
        /// Rebuilds the list from the slave's configuration and keeps the selection.
        /// </summary>
        public void Update()
        {
            if (IsDisposing || Slave == null)
                return;

            // The order is all CoE commands, then SoE, EoE and AoE, each in configuration order.
            // The list keys depend on this order.
            var items = new ObservableCollection<InitCmdsViewModelItem>();
            if (Slave.CoeData != null)
            {
                foreach (EcSlaveCfgCoe.InitCmd cmd in Slave.CoeData.InitCmds)
                {
                    items.Add(new InitCmdsViewModelCoeItem
                    {
                        Parent = this,
                        InitCmdObject = cmd,
                        InfoCommands = Slave.CoeData.InitCmds.AsReadOnly(),
                        CanEdit = !cmd.Fixed && !Slave.CoeData.IsGeneratedOnlyInitCmd(cmd)
                    });
                }
            }
            if (Slave.SoeData != null)
            {
                foreach (EcSlaveCfgSoe.InitCmd cmd in Slave.SoeData.InitCmds)
                {
                    items.Add(new InitCmdsViewModelSoeItem
                    {
                        Parent = this,
                        InitCmdObject = cmd,
                        InfoCommands = Slave.SoeData.InitCmds.AsReadOnly(),
                        CanEdit = !cmd.Fixed
                    });
                }
            }
            if (Slave.EoeData != null)
            {
                foreach (EcSlaveCfgEoe.InitCmd cmd in Slave.EoeData.InitCmds)
                {
                    // EoE and AoE rows keep CanEdit false, so edit and delete stay disabled for
                    // them.
                    items.Add(new InitCmdsViewModelEoeItem { Parent = this, InitCmdObject = cmd, InfoCommands = Slave.EoeData.InitCmds.AsReadOnly() });
                }
            }
            if (Slave.AoeData != null)
            {
                foreach (EcSlaveCfgAoe.InitCmd cmd in Slave.AoeData.InitCmds)
                {
                    items.Add(new InitCmdsViewModelAoeItem { Parent = this, InitCmdObject = cmd, InfoCommands = Slave.AoeData.InitCmds.AsReadOnly() });
                }
            }

            // The list is replaced only when the helper reports a change. The selection is then
            // taken from the helper, so it can follow an added, moved or deleted item.
            if (ListSelectionHelper.Update(Items, items, SelectedItem))
            {
                Items = items;
                SelectedItem = ListSelectionHelper.SelectedItem as InitCmdsViewModelItem;
            }
        }

        public override void OnActivation()
        {
            base.OnActivation();
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Only init-command and tree changes concern this list.
            if (code != NotificationCode.EOnInitCmdTabChanged && code != NotificationCode.EOnUpdateTree)
                return;

            if (MainVm != null && MainVm.IsActiveView(this))
                Update();
            else
                _isRefreshPending = true;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Clears the current list in place. SelectedItem is set through its property, so the
            // change is raised.
            Items.Clear();
            SelectedItem = null;
        }
    }

    /// <summary>
    /// One row of the start-up command list. The protocol rows say how their command is edited,
    /// moved, deleted and how a value typed into the row is written.
    /// </summary>
    public abstract class InitCmdsViewModelItem : ViewModelBase, ListSelectionHelper.IItem
    {
        private RelayCommand _editCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _moveUpCommand;
        private RelayCommand _moveDownCommand;
        private RelayCommand _writeCommand;

        public InitCmdsViewModel Parent { get; set; }

        /// <summary>
        /// The command of the slave configuration this row shows (EcSlaveCfgCoe/Soe/Eoe/Aoe.InitCmd).
        /// </summary>
        public object InitCmdObject { get; set; }

        /// <summary>
        /// Fixed and generated commands are shown but not changed.
        /// </summary>
        public bool CanEdit { get; set; }

        private EcSlaveCfgInitCmd Command
        {
            // Null when the object is not an EcSlaveCfgInitCmd. Name, Transition, Comment and Data
            // are then null.
            get { return InitCmdObject as EcSlaveCfgInitCmd; }
        }

        public string Name
        {
            get { return Command != null ? Command.GenerateName() : null; }
        }

        public string Transition
        {
            get { return Command != null ? EcSlaveCfgInitCmd.TransitionToStr(Command.Transition) : null; }
        }

        public string Comment
        {
            get { return Command != null ? Command.Comment : null; }
        }

        /// <summary>
        /// The data bytes of the command as text.
        /// </summary>
        public string Data
        {
            get { return Command != null ? EcTypeConverter.ConvertByteArrayToString(Command.Data) : null; }
        }

        public virtual string DataAsString
        {
            get { return Data; }
        }

        /// <summary>
        /// The values a typed value can be chosen from, when the object has an enumeration.
        /// </summary>
        public virtual IEnumerable EnumValues
        {
            get { return null; }
        }

        public virtual bool CanChangeValueToWrite
        {
            get { return false; }
        }

        public virtual object ValueToWrite { get; set; }

        public ICommand EditCommand
        {
            get { return _editCommand ?? (_editCommand = new RelayCommand(param => Edit(), param => CanEdit)); }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new RelayCommand(param => Delete(), param => CanEdit)); }
        }

        public ICommand MoveUpCommand
        {
            // The base CanMoveItem returns false, so moving stays disabled unless a protocol row
            // overrides it.
            get { return _moveUpCommand ?? (_moveUpCommand = new RelayCommand(param => Move(-1), param => CanMoveItem(InitCmdObject, -1))); }
        }

        public ICommand MoveDownCommand
        {
            get { return _moveDownCommand ?? (_moveDownCommand = new RelayCommand(param => Move(1), param => CanMoveItem(InitCmdObject, 1))); }
        }

        /// <summary>
        /// Writes the value typed into the row into the command.
        /// </summary>
        public ICommand WriteCommand
        {
            // The base CanChangeValueToWrite is false and the base Write does nothing, so only
            // overriding rows can write.
            get { return _writeCommand ?? (_writeCommand = new RelayCommand(param => Write(), param => CanChangeValueToWrite)); }
        }

        private void Edit()
        {
            if (EditItem(InitCmdObject))
                Parent.Update();
        }

        private void Delete()
        {
            // Set before deleting, even if the delete then fails.
            Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EDeletedItem;
            if (DeleteItem(InitCmdObject))
                Parent.Update();
        }

        private void Move(int step)
        {
            Parent.ListSelectionHelper.LastAction = ListSelectionHelper.ELastAction.EMovedItem;
            if (MoveItem(InitCmdObject, step))
            {
                // The row is updated before the list is rebuilt, so the rebuild sees the moved
                // command.
                UpdateItem();
                Parent.Update();
            }
        }

        /// <summary>
        /// The base returns false for edit, delete and move, which leaves the list unchanged.
        /// </summary>
        protected virtual bool EditItem(object initCmdObject)
        {
            return false;
        }

        protected virtual bool DeleteItem(object initCmdObject)
        {
            return false;
        }

        protected virtual bool MoveItem(object initCmdObject, int step)
        {
            return false;
        }

        protected virtual bool CanMoveItem(object initCmdObject, int step)
        {
            return false;
        }

        protected virtual void UpdateItem()
        {
        }

        protected virtual void Write()
        {
        }

        public string ToListSelectionItem()
        {
            // Key for matching rows across rebuilds: the row type plus the command's list text. A
            // CoE and an SoE command with the same text therefore differ.
            return GetType().Name + ";" + (Command != null ? Command.ToListItem() : string.Empty);
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
            var other = item as InitCmdsViewModelItem;
            if (other == null)
                return;
            // Takes over the command and edit flag of the matching row from the rebuilt list. The
            // empty property name then refreshes every binding of this row.
            InitCmdObject = other.InitCmdObject;
            CanEdit = other.CanEdit;
            OnPropertyChanged(string.Empty);
        }
    }
}
