using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcResources.Logger;
using EcViewModel.DialogsVM;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;




namespace EcViewModel.ItemVM
{
    /// <summary>
    // The CfgSettingView xml Filter viewmodel class
    /// </summary>
    public class CfgXmlFilterViewModel : ViewModelBase
    {
        #region fields

        /// <summary>
        // A reference to the main window
        /// </summary>
        private readonly MainDialogViewModel _mainDialogVm;
        
        /// <summary>
        // A reference to the current slave
        /// </summary>
        private readonly EcSlave _slave;

        /// <summary>
        // A reference to the current device
        /// </summary>
        private readonly DeviceViewModel _deviceVm;

        /// <summary>
        /// An observable collection for the single filters
        /// </summary>
        private ObservableCollection<Filter> _filterCollection;


        /// <summary>
        // A reference to the first selected item
        /// </summary>
        private Filter _selectedFirstItem;

        /// <summary>
        // A reference to the second selected item
        /// </summary>
        private Filter _selectedSecondItem;

        /// <summary>
        // A reference to the third selected item
        /// </summary>
        private Filter _selectedThirdItem;

        /// <summary>
        // A reference to the fourth selected item
        /// </summary>
        private Filter _selectedFourthItem;

        /// <summary>
        /// A referenc to the selected setting item
        /// </summary>
        private object _selectedSetting;

        /// <summary>
        // A flag that indicates weather an update is pending
        /// </summary>
        private bool _isRefreshPending;

        /// <summary>
        /// Index of the first item for selecting it (after Update())
        /// </summary>
        private int _indexOfFirstItem;

        /// <summary>
        /// Index of the second item for selecting it (after Update())
        /// </summary>
        private int? _indexOfSecondItem;

        /// <summary>
        /// Index of the third item for selecting it (after Update())
        /// </summary>
        private int? _indexOfThirdItem;

        /// <summary>
        /// Index of the fourth item for selecting it (after Update())
        /// </summary>
        private int? _indexOfFourthItem;


        #endregion

        #region commands

        /// <summary>
        // A command that performs a scan for this filter
        /// </summary>
        private ICommand _scanCommand;

        /// <summary>
        // A command that performs an add filter 1
        /// </summary>
        private ICommand _addFilter1Command;

        /// <summary>
        // A command that performs an add filter 2
        /// </summary>
        private ICommand _addFilter2Command;

        /// <summary>
        // A command that performs an add filter 3
        /// </summary>
        private ICommand _addFilter3Command;

        /// <summary>
        // A command that performs a remove filter 1
        /// </summary>
        private ICommand _removeFilter1Command;

        /// <summary>
        // A command that performs a remove filter 3
        /// </summary>
        private ICommand _removeFilter3Command;

        /// <summary>
        // A command that performs a remove filter 4
        /// </summary>
        private ICommand _removeFilter4Command;

        /// <summary>
        // A command that performs a copy
        /// </summary>
        private ICommand _copyCommand;

        /// <summary>
        // A command that performs a rename filter 1
        /// </summary>
        private ICommand _renameFilter1Command;

        /// <summary>
        // A command that performs a rename filter 3
        /// </summary>
        private ICommand _renameFilter3Command;

        /// <summary>
        // A command that performs a rename filter 4
        /// </summary>
        private ICommand _renameFilter4Command;

        #endregion

        /// <summary>
        // Ctor
        /// </summary>
        public CfgXmlFilterViewModel(MainDialogViewModel mainVm, DeviceViewModel deviceVm, EcSlave slave)
        {
            _mainDialogVm = mainVm;
            _slave = slave;
            _deviceVm = deviceVm;
            // The tree is built on the first activation, not in the constructor.
            _isRefreshPending = true;

            FilterCollection = new ObservableCollection<Filter>();
        }

        #region properties

        /// <summary>
        /// The list of available settings of the current selected filter
        /// </summary>
        public ObservableCollection<Setting> SettingsList
        {
            get
            {
                // The settings of a fourth-level selection take priority over those of the second
                // level. The third and first levels have no settings list of their own here.
                if (SelectedFourthItem != null)
                    return SelectedFourthItem.FilterSettings;
                if (SelectedSecondItem != null)
                    return SelectedSecondItem.FilterSettings;
                return null;
            }
        }

        /// <summary>
        /// Gets or sets an observable collection of Gateway Filters
        /// </summary>
        public ObservableCollection<Filter> FilterCollection
        {
            get { return _filterCollection; }
            set
            {
                if (_filterCollection != value)
                {
                    _filterCollection = value;
                    OnPropertyChanged("FilterCollection");
                    // A new tree changes which settings are reachable, so bindings to SettingsList
                    // are told to refresh too.
                    OnPropertyChanged("SettingsList");
                }
            }
        }

        /// <summary>
        // Gets or sets the first selected item
        /// </summary>
        public Filter SelectedFirstItem
        {
            get { return _selectedFirstItem; }
            set { if (_selectedFirstItem != value) { _selectedFirstItem = value; OnPropertyChanged("SelectedFirstItem"); OnPropertyChanged("SettingsList"); } }
        }

        /// <summary>
        // Gets or sets the second selected item
        /// </summary>
        public Filter SelectedSecondItem
        {
            get { return _selectedSecondItem; }
            set { if (_selectedSecondItem != value) { _selectedSecondItem = value; OnPropertyChanged("SelectedSecondItem"); OnPropertyChanged("SettingsList"); }}
        }

        /// <summary>
        // Gets or sets the third selected item
        /// </summary>
        public Filter SelectedThirdItem
        {
            get { return _selectedThirdItem; }
            set { if (_selectedThirdItem != value) { _selectedThirdItem = value; OnPropertyChanged("SelectedThirdItem"); OnPropertyChanged("SettingsList"); } }
        }

        /// <summary>
        // Gets or sets the fourth selected item
        /// </summary>
        public Filter SelectedFourthItem
        {
            get { return _selectedFourthItem; }
            set { if(_selectedFourthItem != value) { _selectedFourthItem = value; OnPropertyChanged("SelectedFourthItem"); OnPropertyChanged("SettingsList"); } }
        }

        /// <summary>
        /// Gets or sets the selected setting item
        /// </summary>
        public object SelectedSetting
        {
            get { return _selectedSetting; }
            set
            {
                if (_selectedSetting != value)
                {
                    _selectedSetting = value;
                    OnPropertyChanged("SelectedSetting");
                    OnPropertyChanged("SettingsList");
                }
            }
        }
        


        /// <summary>
        // Gets a flag that indicates if the
        /// ScanCommand can be executed
        /// </summary>
        public bool CanScan
        {
            get
            {
                EcGateway gateway = _slave.Gateway;
                // CanScan repeats the checks made in Scan, so the command is enabled only when a
                // scan could actually start.
                if (gateway == null || !((EcGatewayDevice)gateway).GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.EFilterScan))
                    return false;

                EcEniGatewayDevice.OdAction scanAction = ((EcGatewayDevice)gateway).GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.EScanModules);
                if (scanAction == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanAddFilter1 can be executed
        /// </summary>
        public bool CanAddFilter1
        {
            get
            {
                // Adding top filters is offered only for the EL6751 gateway, and only while fewer
                // than 127 top filters exist.
                if (_slave.Gateway is EcGatewayEl6751 && FilterCollection.Count < 127)
                    return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanAddFilter2 can be executed
        /// </summary>
        public bool CanAddFilter2
        {
            get
            {
                // The "Settings" entry is a fixed node that cannot take new children.
                if (SelectedSecondItem == null || SelectedSecondItem.Name.Equals("Settings"))
                    return false;
                return true;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanAddFilter3 can be executed
        /// </summary>
        public bool CanAddFilter3
        {
            get
            {
                if (SelectedThirdItem == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanRemove Filter1 can be executed
        /// </summary>
        public bool CanRemoveFilter1
        {
            get
            {
                if (SelectedFirstItem != null && !SelectedFirstItem.ReadOnly && FilterCollection != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanRemove Filter3 can be executed
        /// </summary>
        public bool CanRemoveFilter3
        {
            get
            {
                if (SelectedThirdItem != null && !SelectedThirdItem.ReadOnly && FilterCollection != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanRemove Filter4 can be executed
        /// </summary>
        public bool CanRemoveFilter4
        {
            get
            {
                if (SelectedFourthItem != null && !SelectedFourthItem.ReadOnly && !(SelectedFourthItem.Name.Equals("Settings")) && FilterCollection != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanCopy can be executed
        /// </summary>
        public bool CanCopy
        {
            get
            {
                // The entry named after the gateway itself cannot be copied.
                if (SelectedFirstItem != null && !SelectedFirstItem.Name.Equals(_slave.Gateway.Name))
                    return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanRename Filter1 can be executed
        /// </summary>
        public bool CanRenameFilter1
        {
            get
            {
                if (SelectedFirstItem != null && !SelectedFirstItem.ReadOnly)
                    return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanRename Filter3 can be executed
        /// </summary>
        public bool CanRenameFilter3
        {
            get
            {
                    // "Filter" nodes at the third level keep their name.
                    if (SelectedThirdItem != null && !SelectedThirdItem.ReadOnly && !(SelectedThirdItem.Name.Equals("Filter")))
                return true;
                return false;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the, CanRename Filter4 can be executed
        /// </summary>
        public bool CanRenameFilter4
        {
            get
            {
                // "Settings" nodes keep their name.
                if (SelectedFourthItem != null && !SelectedFourthItem.ReadOnly && !(SelectedFourthItem.Name.Equals("Settings")))
                    return true;
                return false;
            }
        }
        
        /// <summary>
        // Gets a flag that indicates if the
        /// AddVariableCommand can be executed
        /// </summary>
        public bool CanAddVariable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        // Gets a flag that indicates if the
        /// RemoveVariableCommand can be executed
        /// </summary>
        public bool CanRemoveVariable
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region commands

        /// <summary>
        // Gets a reference to the Scan command
        /// </summary>
        public ICommand ScanCommand
        {
            get
            {
                // Each command is created once and kept, so bindings reuse the same instance. Its
                // CanExecute reads the matching Can... property on every query.
                return _scanCommand ??
                    (_scanCommand = new RelayCommand(param => Scan(), param => CanScan));
            }
        }

        /// <summary>
        // Gets a reference to the AddFilter1 command
        /// </summary>
        public ICommand AddFilter1Command
        {
            get
            {
                return _addFilter1Command ??
                    (_addFilter1Command = new RelayCommand(param => AddFilter1(), param => CanAddFilter1));
            }
        }

        /// <summary>
        // Gets a reference to the AddFilter2 command
        /// </summary>
        public ICommand AddFilter2Command
        {
            get
            {
                return _addFilter2Command ??
                    (_addFilter2Command = new RelayCommand(param => AddFilter2(), param => CanAddFilter2));
            }
        }

        /// <summary>
        // Gets a reference to the AddFilter3 command
        /// </summary>
        public ICommand AddFilter3Command
        {
            get
            {
                return _addFilter3Command ??
                    (_addFilter3Command = new RelayCommand(param => AddFilter3(), param => CanAddFilter3));
            }
        }

        /// <summary>
        // Gets a reference to the RemoveFilter1 command
        /// </summary>
        public ICommand RemoveFilter1Command
        {
            get
            {
                return _removeFilter1Command ??
                    (_removeFilter1Command = new RelayCommand(param => RemoveFilter1(), param => CanRemoveFilter1));
            }
        }

        /// <summary>
        // Gets a reference to the RemoveFilter3 command
        /// </summary>
        public ICommand RemoveFilter3Command
        {
            get
            {
                return _removeFilter3Command ??
                    (_removeFilter3Command = new RelayCommand(param => RemoveFilter3(), param => CanRemoveFilter3));
            }
        }

        /// <summary>
        // Gets a reference to the RemoveFilter4 command
        /// </summary>
        public ICommand RemoveFilter4Command
        {
            get
            {
                return _removeFilter4Command ??
                    (_removeFilter4Command = new RelayCommand(param => RemoveFilter4(), param => CanRemoveFilter4));
            }
        }

        /// <summary>
        // Gets a reference to the Copy command
        /// </summary>
        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand ??
                    (_copyCommand = new RelayCommand(param => Copy(), param => CanCopy));
            }
        }

        /// <summary>
        // Gets a reference to the RenameFilter1 command
        /// </summary>
        public ICommand RenameFilter1Command
        {
            get
            {
                return _renameFilter1Command ??
                    (_renameFilter1Command = new RelayCommand(param => RenameFilter1(), param => CanRenameFilter1));
            }
        }

        /// <summary>
        // Gets a reference to the RenameFilter3 command
        /// </summary>
        public ICommand RenameFilter3Command
        {
            get
            {
                return _renameFilter3Command ??
                    (_renameFilter3Command = new RelayCommand(param => RenameFilter3(), param => CanRenameFilter3));
            }
        }

        /// <summary>
        // Gets a reference to the RenameFilter4 command
        /// </summary>
        public ICommand RenameFilter4Command
        {
            get
            {
                return _renameFilter4Command ??
                    (_renameFilter4Command = new RelayCommand(param => RenameFilter4(), param => CanRenameFilter4));
            }
        }

        #endregion

        #region methods

        #region public
        /// <summary>
        // Performs the needed actions if the viewmodel becomes active
        /// </summary>
        public override void OnActivation()
        {
            OnActivationInternal();
        }

        /// <summary>
        // Perform a soft update of the UI
        /// </summary>
        public override void OnRefresh()
        {
            // Clearing the collection and setting the pending flag forces OnActivationInternal to
            // rebuild the tree, even if it has been built before.
            FilterCollection = new ObservableCollection<Filter>();
            _isRefreshPending = true;
            OnActivationInternal();
        }

        /// <summary>
        // Actual code to handle an activation
        /// </summary>
        private void OnActivationInternal()
        {
            // The flag makes repeated activations rebuild the tree only once until the next
            // refresh or notification.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        /// <summary>
        // Is raised when a notification is raised
        /// </summary>
        /// <param name="code">The notification code</param>
        /// <param name="data">Data associated with the notification code (maybe null)</param>
        /// <param name="msg">Additional notification message (maybe null or empty)</param>
        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            // Scan and copy results change the filter tree on the gateway. An inactive view only
            // marks itself stale, and it rebuilds when it becomes active again.
            if (code == NotificationCode.EOnXmlSlaveChanged || code == NotificationCode.EOnXmlSlaveChanged)
            {
                // Check if this dialog is active
                if (_mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                    Update();
                else
                    _isRefreshPending = true;
            }
        }

        /// <summary>
        /// Reads all necessary informations
        /// </summary>
        public void Update()
        {
            // Update rebuilds the whole view tree from the gateway's filter data. Top filters,
            // sub-filters and two further levels of children are copied, and deeper levels are not
            // shown. Only visible settings and visible sub-entries are taken over.
            EcEniGatewayDevice.GatewayFilterData gatewayFilterData = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            // If the gateway returns no filter data, the current tree and selection stay as they
            // are.
            if (gatewayFilterData == null)
                return;

            ObservableCollection<Filter> filterCollection = new ObservableCollection<Filter>();
            // Go through all Filters
            foreach (var filter in gatewayFilterData.FilterCollection)
            {
                Filter currentFilter = new Filter { Name = filter.Name, ReadOnly = filter.ReadOnly };
                filterCollection.Add(currentFilter);

                // Go through all Sub-Filters
                foreach (var subFilter in filter.FilterChildrenCollection)
                {
                    Filter currentSubFilter = new Filter { Name = subFilter.Name, ReadOnly = subFilter.ReadOnly };
                    currentFilter.FilterChildrenCollection.Add(currentSubFilter);

                    // Go through all settings of the SubFilter
                    foreach (var setting in subFilter.FilterSettings)
                    {
                        if(setting.Visible)
                        {
                            Setting subSettingItem = new Setting { FilterSetting = setting };

                            foreach (var subSetting in setting.SubEntries.Where(subSetting => subSetting.Visible))
                            {
                                SubSetting subSettingSubItem = new SubSetting(this) { SubEntry = subSetting };
                                // Each sub-setting loads its enum values as it is built, so the
                                // editor offers the choices as soon as the tree appears.
                                subSettingSubItem.ReadEnumValues();
                                subSettingItem.SubSettings.Add(subSettingSubItem);
                            }

                            currentSubFilter.FilterSettings.Add(subSettingItem);
                        }
                    }

                    // Go through all Filters of the SubFilter
                    foreach (var deeperChildFilter in subFilter.FilterChildrenCollection)
                    {
                        Filter deeperChildFilterItem = new Filter { Name = deeperChildFilter.Name, ReadOnly = deeperChildFilter.ReadOnly };
                        currentSubFilter.FilterChildrenCollection.Add(deeperChildFilterItem);

                        // Go through all settings of the subFilter's SubFilter
                        foreach (var setting in deeperChildFilter.FilterSettings)
                        {
                            if (setting.Visible)
                            {
                                Setting subSettingItem = new Setting { FilterSetting = setting };

                                foreach (var subSetting in setting.SubEntries.Where(subSetting => subSetting.Visible))
                                {
                                    SubSetting subSettingSubItem = new SubSetting(this) { SubEntry = subSetting };
                                    subSettingSubItem.ReadEnumValues();
                                    subSettingItem.SubSettings.Add(subSettingSubItem);
                                }

                                deeperChildFilterItem.FilterSettings.Add(subSettingItem);
                            }
                        }
                        foreach (var deeperdeeperChildFilter in deeperChildFilter.FilterChildrenCollection)
                        {
                            Filter deeperdeeperChildFilterItem = new Filter { Name = deeperdeeperChildFilter.Name, ReadOnly = deeperdeeperChildFilter.ReadOnly };
                            deeperChildFilterItem.FilterChildrenCollection.Add(deeperdeeperChildFilterItem);

                            // Go through all settings of the subFilter's SubFilter
                            foreach (var setting in deeperdeeperChildFilter.FilterSettings)
                            {
                                if (setting.Visible)
                                {
                                    Setting subSettingItem = new Setting { FilterSetting = setting };

                                    foreach (var subSetting in setting.SubEntries.Where(subSetting => subSetting.Visible))
                                    {
                                        SubSetting subSettingSubItem = new SubSetting(this) { SubEntry = subSetting };
                                        subSettingSubItem.ReadEnumValues();
                                        subSettingItem.SubSettings.Add(subSettingSubItem);
                                    }

                                    deeperdeeperChildFilterItem.FilterSettings.Add(subSettingItem);
                                }
                            }
                        }
                    }
                }
            }
            // The tree is replaced as a whole, and the saved indices reselect the same path in the
            // rebuilt tree. Descent stops at the first level whose index is null, -1 or past the
            // end of its children, and deeper levels are left as they were.
            FilterCollection = filterCollection;
            SelectedFirstItem = FilterCollection.ElementAtOrDefault(Math.Max(_indexOfFirstItem, 0));
            if(SelectedFirstItem != null && _indexOfSecondItem != null && _indexOfSecondItem != -1 && SelectedFirstItem.FilterChildrenCollection.Count > _indexOfSecondItem)
            {
                SelectedSecondItem = SelectedFirstItem.FilterChildrenCollection[(int)_indexOfSecondItem];
                if (_indexOfThirdItem != null && _indexOfThirdItem != -1 && SelectedSecondItem.FilterChildrenCollection.Count > _indexOfThirdItem)
                {
                    SelectedThirdItem = SelectedSecondItem.FilterChildrenCollection[(int)_indexOfThirdItem];
                    if (_indexOfFourthItem != null && _indexOfFourthItem != -1 && SelectedThirdItem.FilterChildrenCollection.Count > _indexOfFourthItem)
                    {
                        SelectedFourthItem = SelectedThirdItem.FilterChildrenCollection[(int)_indexOfFourthItem];
                    }
                }
            }
        }

        /// <summary>
        /// Writes the given value to a subEntry
        /// </summary>
        /// <param name="subEntry">The subEntry where the value has to be written to</param>
        /// <param name="newValue">The value that has to be written</param>
        /// <returns>false if something went wrong otherwise true</returns>
        public bool WriteItemValue(EcEniGatewayDevice.OdSubEntry subEntry, object newValue)
        {
            // Read the filters
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            if (filters == null)
                return false;

            // The CAN interface mode can be switched on only while the gateway holds fewer than
            // two top-level filters. With two or more filters and the current value "0", the
            // change is logged and refused before anything is written.
            if (filters.FilterCollection.Count >= 2 && subEntry.Name == "Use as CAN Interface" && subEntry.Value == "0")
            {
                LogManager.GlobalLogger.LogError("You can just use it as a CAN Interface if you have not added any modules yet.");
                return false;
            }

            string errorMessage;
            // Free values are validated before any write. Enum values skip validation because they
            // can only come from the enum list.
            if ((subEntry.EnumValues == null || subEntry.EnumValues.Count == 0) && !EcEniGatewayDevice.ValidateOdSubEntryValue(subEntry, newValue, out errorMessage))
            {
                ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogVm, string.Format(LangMan[3905].Text, errorMessage), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Enum-backed entries receive the index of the chosen item, not the value itself. The
            // index is mapped to the stored value here, so newValue must be an int within
            // EnumValues. For example, index 2 stores EnumValues[2].Value.
            if (subEntry.EnumValues != null && subEntry.EnumValues.Count > 0)
            {
                int index = (int)newValue;
                subEntry.Value = subEntry.EnumValues[index].Value;
                newValue = subEntry.Value;
            }

            // Write all settings in the subEntry
            if (!((EcGatewayDevice)_slave.Gateway).WriteFilterData(filters, subEntry, newValue.ToString()))
                return false;
            // Store the xml file
            if (!((EcGatewayDevice)_slave.Gateway).WriteFilterData(filters, false))
                return false;

            // Check if the interface mode was set to CAN
            if (subEntry.Name == "Use as CAN Interface" && subEntry.Value == "1")
            {
                // Increase the number of filters
                var filterNumber = filters.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of Filter"));
                if (filterNumber != null)
                {
                    WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
                }
            }
            
            return true;
        }



        /// <summary>
        // Scans for modules
        /// </summary>
        public void Scan()
        {
            EcGateway gateway = _slave.Gateway;
            if (gateway == null || !((EcGatewayDevice)gateway).GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.EFilterScan))
                return;

            EcEniGatewayDevice.OdAction scanAction = ((EcGatewayDevice)gateway).GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.EScanModules);
            if (scanAction == null)
                return;

            // The GUI is refreshed only after a scan that succeeded. A failed or cancelled scan
            // leaves the view unchanged.
            if (!_deviceVm.PdoOrMdpScan(_slave, DeviceViewModel.EScanType.EScanGatewayModules, scanAction))
                return;

            _mainDialogVm.ForceGuiRefresh();
        }

        /// <summary>
        /// AddFilter1
        /// </summary>
        public void AddFilter1()
        {
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            if (filters == null)
                return;

            // The stored index points one past the current top filter, so the entry added next to
            // it is selected after the refresh. For example, with index 3 selected, index 4 is
            // reselected.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem) + 1;
            _indexOfSecondItem = null;
            _indexOfThirdItem = null;
            _indexOfFourthItem = null;

            // Top filters are added by raising the "Number of Modules" count, which is always kept
            // in the second settings group of the first child of the first top filter. The write
            // then creates the new entry.
            var filterNumber = filters.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of Modules"));
            if (filterNumber != null)
            {
                WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
            }
        }

        /// <summary>
        /// Copy
        /// </summary>
        public void Copy()
        {
            if (((EcGatewayDevice)_slave.Gateway).ReadFilterData() == null)
                return;

            // The copy keeps the current top filter selected, because the new entry arrives only
            // through a later notification.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = null;
            _indexOfThirdItem = null;
            _indexOfFourthItem = null;

            // Copying is triggered by writing 1 to the "Copy" action entry that sits beside the
            // first sub-entry of the selected filter's settings. The copied filter arrives later
            // through the OnGatewayFilterCopySuccessful notification.
            var copyAction = SelectedFirstItem.FilterChildrenCollection[0].FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Copy"));
            if (copyAction != null)
            {
                WriteItemValue(copyAction, 1);
            }
        }

        /// <summary>
        /// AddFilter2
        /// </summary>
        public void AddFilter2()
        {
            // Read the filters
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            if (filters == null)
                return;

            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            // The path is saved down to the second level, so that branch is selected again after
            // the count grows.
            _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
            _indexOfThirdItem = null;
            _indexOfFourthItem = null;

            // A second-level entry grows by raising the matching count in its top filter's first
            // settings group. The count is chosen by the entry's name: "TxPDOs", "RxPDOs" or
            // "SDOs".
            if (SelectedSecondItem.Name.Equals("TxPDOs"))
            {
                var filterNumber = filters.FilterCollection[_indexOfFirstItem].FilterChildrenCollection[0].FilterSettings[0].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of TxPDOs"));
                if (filterNumber != null)
                {
                    WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
                    return;
                }
            }
            else if (SelectedSecondItem.Name.Equals("RxPDOs"))
            {
                var filterNumber = filters.FilterCollection[_indexOfFirstItem].FilterChildrenCollection[0].FilterSettings[0].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of RxPDOs"));
                if (filterNumber != null)
                {
                    WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
                    return;
                }
            }
            else if (SelectedSecondItem.Name.Equals("SDOs"))
            {
                var filterNumber = filters.FilterCollection[_indexOfFirstItem].FilterChildrenCollection[0].FilterSettings[0].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of SDOs"));
                if (filterNumber != null)
                {
                    WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
                    return;
                }
            }
            else if (SelectedSecondItem.Name.Equals("Filter"))
            {
                // "Filter" entries are counted in the gateway-wide "Number of Filter" setting, so
                // the first top filter is used whatever top filter is selected.
                var filterNumber = filters.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of Filter"));
                if (filterNumber != null)
                {
                    WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
                }
            }      
        }

        /// <summary>
        /// AddFilter3
        /// </summary>
        public void AddFilter3()
        {
            // Read the filters
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            if (filters == null)
                return;

            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
            _indexOfThirdItem = SelectedSecondItem.FilterChildrenCollection.IndexOf(SelectedThirdItem);
            _indexOfFourthItem = null;

            // The "Number of Variables" count is looked up in the first child of the selected
            // third-level entry, in that child's first settings group.
            var filterNumber = filters.FilterCollection[_indexOfFirstItem].FilterChildrenCollection[(int)_indexOfSecondItem].FilterChildrenCollection[(int)_indexOfThirdItem].FilterChildrenCollection[0].FilterSettings[0].SubEntries.FirstOrDefault(s => s.Name.Equals("Number of Variables"));
            if (filterNumber != null)
            {
                WriteItemValue(filterNumber, uint.Parse(filterNumber.Value) + 1);
            }
        }

        /// <summary>
        /// RemoveFilter1
        /// </summary>
        public void RemoveFilter1()
        {
            // Read the filters
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

           if (filters == null)
               return;

            // The stored index points to the entry before the removed one, so the neighbour above
            // it is selected after the refresh. Removing the entry at index 0 stores -1.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem) - 1;
            _indexOfSecondItem = null;
            _indexOfThirdItem = null;
            _indexOfFourthItem = null;

            // Removal is requested by writing 1 to the "Remove" entry. That entry sits next to the
            // first sub-entry of the first setting of the first child of the selected filter.
            var removeAction = SelectedFirstItem.FilterChildrenCollection[0].FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Remove"));
            if (removeAction != null)
            {
                WriteItemValue(removeAction, 1);
            }
            // Right after the write, the selection is set back to the first top filter, and the
            // next Update may replace it.
            SelectedFirstItem = FilterCollection[0];
        }

        /// <summary>
        /// RemoveFilter3
        /// </summary>
        public void RemoveFilter3()
        {
            // Read the filters
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            if (filters == null)
                return;

            // The third-level index is cleared because the selected third-level entry no longer
            // exists after removal. The second level stays selected.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
            _indexOfThirdItem = null;
            _indexOfFourthItem = null;

            var removeAction = SelectedThirdItem.FilterChildrenCollection[0].FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Remove"));
            if (removeAction != null)
            {
                WriteItemValue(removeAction, 1);
            }
            SelectedFirstItem = FilterCollection[0];
        }

        /// <summary>
        /// RemoveFilter4
        /// </summary>
        public void RemoveFilter4()
        {
            // Read the filters
            EcEniGatewayDevice.GatewayFilterData filters = ((EcGatewayDevice)_slave.Gateway).ReadFilterData();

            if (filters == null)
                return;

            // The fourth-level index is cleared because the entry at that level is the one being
            // removed. The third-level entry stays selected.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
            _indexOfThirdItem = SelectedSecondItem.FilterChildrenCollection.IndexOf(SelectedThirdItem);
            _indexOfFourthItem = null;

            // Fourth-level entries carry their own settings, so the "Remove" entry is reached from
            // the selected item directly and not through a child.
            var removeAction = SelectedFourthItem.FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Remove"));
            if (removeAction != null)
            {
                WriteItemValue(removeAction, 1);
            }
            SelectedFirstItem = FilterCollection[0];
        }

        /// <summary>
        /// Rename Filter1
        /// </summary>
        public void RenameFilter1()
        {
            // Only the top-level index is kept, so the renamed filter is selected again after the
            // refresh.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = null;
            _indexOfThirdItem = null;
            _indexOfFourthItem = null;

            var renameFilter = new TraceVariableEditDialogViewModel { Name = SelectedFirstItem.Name, EditMode = true , Filter = true};
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_mainDialogVm, renameFilter);

            // The name is written only when the dialog closes with DialogResult OK. Any other
            // result leaves the name unchanged.
            if (renameFilter.DialogResult != DialogResultType.OK)
                return;

            // An unchanged name causes no write.
            if (!renameFilter.Name.Equals(SelectedFirstItem.Name))
            {
                var filterName = SelectedFirstItem.FilterChildrenCollection[0].FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Name"));
                if (filterName != null)
                {
                    WriteItemValue(filterName, renameFilter.Name);
                }
            }
        }

        /// <summary>
        ///Rename Filter3
        /// </summary>
        public void RenameFilter3()
        {
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
            _indexOfThirdItem = SelectedSecondItem.FilterChildrenCollection.IndexOf(SelectedThirdItem);
            _indexOfFourthItem = null;

            var renameFilter = new TraceVariableEditDialogViewModel { Name = SelectedThirdItem.Name, EditMode = true, Filter = true };
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_mainDialogVm, renameFilter);

            if (renameFilter.DialogResult != DialogResultType.OK)
                return;

            if (!renameFilter.Name.Equals(SelectedThirdItem.Name))
            {
                var filterName = SelectedThirdItem.FilterChildrenCollection[0].FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Name"));
                if (filterName != null)
                {
                    WriteItemValue(filterName, renameFilter.Name);
                }
            }
        }

        /// <summary>
        /// Rename Filter4
        /// </summary>
        public void RenameFilter4()
        {
            // The full four-level path is stored, so the renamed fourth-level entry is selected
            // again after the refresh.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
            _indexOfThirdItem = SelectedSecondItem.FilterChildrenCollection.IndexOf(SelectedThirdItem);
            _indexOfFourthItem = SelectedThirdItem.FilterChildrenCollection.IndexOf(SelectedFourthItem);

            var renameFilter = new TraceVariableEditDialogViewModel { Name = SelectedFourthItem.Name, EditMode = true, Filter = true };
            ServiceLocator.Resolve<IDialogService>().ShowDialog(_mainDialogVm, renameFilter);

            if (renameFilter.DialogResult != DialogResultType.OK)
                return;

            if (!renameFilter.Name.Equals(SelectedFourthItem.Name))
            {
                // Fourth-level entries hold the "Name" entry in their own settings rather than in
                // a child.
                var filterName = SelectedFourthItem.FilterSettings[0].SubSettings[0].SubEntry.Parent.SubEntries.FirstOrDefault(s => s.Name.Equals("Name"));
                if (filterName != null)
                {
                    WriteItemValue(filterName, renameFilter.Name);
                }
            }
        }

        /// <summary>
        /// SelectionHelper to save the current selected Item, needed for selecting the item after updating
        /// </summary>
        public void SelectionHelper()
        {
            // The path of the current selection is saved as indices, so Update can reselect it
            // after the tree is rebuilt. Deeper indices are saved only while the levels above them
            // are selected. Indices for unselected levels keep their earlier values.
            _indexOfFirstItem = FilterCollection.IndexOf(SelectedFirstItem);
            if (SelectedSecondItem != null)
            {
                _indexOfSecondItem = SelectedFirstItem.FilterChildrenCollection.IndexOf(SelectedSecondItem);
                if (SelectedThirdItem != null)
                {
                    _indexOfThirdItem = SelectedSecondItem.FilterChildrenCollection.IndexOf(SelectedThirdItem);
                    if (SelectedFourthItem != null)
                        _indexOfFourthItem = SelectedThirdItem.FilterChildrenCollection.IndexOf(SelectedFourthItem);
                }
            }
        }
        #endregion

        #endregion
    }
}
