/*
 * Shows a gateway device's object dictionary as a tree of entries and sub-entries, and writes
 * edits and module-file loads back to the device. The device is the gateway slave passed to the
 * constructor, or the slave's own gateway when none was passed, and every member uses this same
 * fallback. ReadItems builds a new tree, and SelectionHelper.Update decides whether it replaces
 * the shown one. A rebuild happens on activation when a refresh is pending, or when the background
 * thread reports a dictionary change while this view is active. Sub-items call back into
 * WriteItemValue, which rereads all entries, changes one sub-entry and writes the whole list back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using EcViewModel.DialogService;
using SeldaLor;
using EcEniEngine;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// View model behind the gateway dictionary panel; it owns the top-level items and the
    /// selection and expansion state bound to it.
    /// </summary>
    public class CfgXmlSlaveViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainVm;
        /// <summary>
        /// Supplies the gateway device when no gateway slave is given; CanLoadModuleDataFile also
        /// reads its gateway tree.
        /// </summary>
        private readonly EcSlave _slave;
        /// <summary>
        /// Optional; null means the slave's own gateway is the device that is read and written.
        /// </summary>
        private readonly EcGatewaySlave _gatewaySlave;
        /// <summary>
        /// When true, the next activation rebuilds the tree. It starts true so the first activation
        /// reads the device, and it is set again by change notifications that arrive while this
        /// view is inactive.
        /// </summary>
        private bool _isRefreshPending;

        private object _selectedItem;
        private ObservableCollection<CfgXmlSlaveViewModelItem> _items;

        //------------------------------
        // Command Declarations
        //------------------------------
        private RelayCommand _loadModuleDataFileCommand;

        private bool _expandAll;

        //------------------------------
        // Command Handling Functions
        //------------------------------

        public ICommand LoadModuleDataFileCommand
        {
            get
            {
                // Created once on first access; each CanExecute query re-evaluates
                // CanLoadModuleDataFile against the device.
                return _loadModuleDataFileCommand ??
                       (_loadModuleDataFileCommand = new RelayCommand(param => LoadModuleDataFile(), param => CanLoadModuleDataFile));
            }
        }


        /// <summary>
        /// Compares the shown tree with a newly read one and supplies the item to select after a
        /// replacement.
        /// </summary>
        public TreeSelectionHelper SelectionHelper { get; private set; }

        // bound to HierarchicalDataAccessPanel.ItemsSource
        public ObservableCollection<CfgXmlSlaveViewModelItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // Reference comparison, so assigning a freshly read collection always counts as a
                // change.
                if (_items != value)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                    // A new non-empty tree gets its first top-level entry selected.
                    if (_items != null && _items.Count > 0)
                        SelectedItem = _items[0];
                    // The setter only notifies on a real change, so going through false forces two
                    // notifications and makes the panel expand the new tree even when ExpandAll
                    // was already true.
                    ExpandAll = false;
                    ExpandAll = true;
                }
            }
        }

        // bound to HierarchicalDataAccessPanel.SelectedItem
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Reference comparison; an equal but distinct item object still raises the
                // notification.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        // bound to HierarchicalDataAccessPanel.ExpandAll
        public bool ExpandAll
        {
            get
            {
                return _expandAll;
            }
            set
            {
                if (_expandAll != value)
                {
                    _expandAll = value;
                    OnPropertyChanged("ExpandAll");
                }
            }
        }

        /// <summary>
        /// Two localized texts filled in by the constructor, in that order.
        /// </summary>
        public List<string> BoolEnumValues { get; set; }

        public bool ShowLoadModuleDataFile
        {
            get
            {
                // The cast to the base type lets ?? combine a gateway slave with the slave's
                // gateway.
                EcGatewayDevice gatewayDevice = (EcGatewayDevice)_gatewaySlave ?? _slave.Gateway;

                // True only when a device exists, supports the Actions feature and offers a
                // LoadModuleFile action.
                if (gatewayDevice == null || !gatewayDevice.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.Actions))
                    return false;

                EcEniGatewayDevice.OdAction action = gatewayDevice.GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.LoadModuleFile);
                if (action == null)
                    return false;                    

                return true;
            }
        }

        public string LoadModuleDataFileText
        {
            get
            {
                EcGatewayDevice gatewayDevice = (EcGatewayDevice)_gatewaySlave ?? _slave.Gateway;

                if (gatewayDevice == null || !gatewayDevice.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.Actions))
                    return "";

                EcEniGatewayDevice.OdAction action = gatewayDevice.GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.LoadModuleFile);
                if (action == null)
                    return "";

                // e.g. "Select EL6692 Xml-File to open"
                return String.Format(LangMan[3902].Text, action.AddInfo["Name"]);
            }
        }

        /// <summary>
        /// Same device and action checks as ShowLoadModuleDataFile, plus a check of the slave's
        /// gateway tree.
        /// </summary>
        public bool CanLoadModuleDataFile
        {
            get
            {
                EcGatewayDevice gatewayDevice = (EcGatewayDevice)_gatewaySlave ?? _slave.Gateway;

                if (gatewayDevice == null || !gatewayDevice.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.Actions))
                    return false;

                EcEniGatewayDevice.OdAction action = gatewayDevice.GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.LoadModuleFile);
                if (action == null)
                    return false;

                // With a gateway slave, loading is blocked while any gateway tree entry has this
                // slave as its Dst; without one, it is blocked while the gateway tree has any
                // entries.
                if (_gatewaySlave != null)
                {
                    if (_slave.Gateway.Tree.Entries.Any(e => e.Dst == _gatewaySlave))
                        return false;
                }
                else
                {
                    if (_slave.Gateway.Tree.Entries.Count > 0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only stores references; nothing is read from the device until the first activation.
        /// </summary>
        public CfgXmlSlaveViewModel(MainDialogViewModel mainVm, EcSlave slave, EcGatewaySlave gatewaySlave = null)
        {
            BoolEnumValues = new List<String>{LangMan[20015].Text, LangMan[20016].Text};

            SelectionHelper = new TreeSelectionHelper();

            _mainVm = mainVm;
            _slave = slave;
            _gatewaySlave = gatewaySlave;

            _isRefreshPending = true;
            // Set through the field so that no notification is raised before any view is bound.
            _expandAll = true;
        }

        public override void OnActivation()
        {
            OnActivationInternal();
        }

        /// <summary>
        /// Drops the shown tree, marks it stale and rebuilds at once, even when nothing has
        /// changed.
        /// </summary>
        public override void OnRefresh()
        {
            Items = null;
            _isRefreshPending = true;
            OnActivationInternal();
        }

        //---------------------------------------------------------------------
        private void OnActivationInternal()
        {
            // The flag is cleared before Update, so one pending request causes exactly one
            // rebuild.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        // this function is called by the background thread
        public override void OnGenericDeviceNotification(SeldaLor.NotificationCode code, object data, string msg)
        {
            // Only changes to the CoE dictionary or the XML slave concern this view; other codes
            // are ignored.
            if (code == NotificationCode.EOnCoeOdTabChanged || code == NotificationCode.EOnXmlSlaveChanged)
            {
                // While this view is active, the new items are read on the notifying thread and
                // merged. Otherwise the work is deferred through the flag until the next
                // activation.
                if (_mainVm != null && _mainVm.IsActiveView(this))
                {
                    // UpdateItemsIfChanged reads only element 1 of this array.
                    ObservableCollection<CfgXmlSlaveViewModelItem> entries = ReadItems();

// ReSharper disable CoVariantArrayConversion
                    UpdateItemsIfChanged(new object[] { false, entries });
// ReSharper restore CoVariantArrayConversion
                }
                else
                    _isRefreshPending = true;
            }
        }

        //---------------------------------------------------------------------
        private void UpdateItemsIfChanged(Object[] paramList)
        {
            // Element 1 of the array holds the freshly read collection.
            ObservableCollection<CfgXmlSlaveViewModelItem> modified = (ObservableCollection<CfgXmlSlaveViewModelItem>)paramList[1];

            // Forget this call as the cfgxml window is already closed or another one is opened now
            if (!_mainVm.IsActiveView(this))
                return;

            // There is nothing to merge with before the first Update has built a tree, or when
            // nothing was read.
            if (Items == null || modified == null)
                return;

            // first add/remove top-level items
            if (Items.Count != modified.Count)
            {
                // When the number of top-level entries differs (for example 5 shown, 6 read), the
                // whole collection is replaced, but only if SelectionHelper.Update returns true.
                // Its SelectedItem then becomes the new selection.
                if (SelectionHelper.Update(Items, modified, (TreeSelectionHelper.IItem)SelectedItem))
                {
                    Items = modified;
                    SelectedItem = SelectionHelper.SelectedItem;
                }
                return;
            }

            // then add/remove subitems and update Value, ValueAsString, EnumValues, ValueToWrite and TypeAsString
            for (int i = 0; i < modified.Count; i++)
            {
                // A different sub-item count in any entry also replaces the whole tree. Entries
                // before this one may already have been refreshed in place.
                if (CfgXmlSlaveViewModelItem.GetSubItemCount(modified[i]) != CfgXmlSlaveViewModelItem.GetSubItemCount(Items[i]))
                {
                    if (SelectionHelper.Update(Items, modified, (TreeSelectionHelper.IItem)SelectedItem))
                    {
                        Items = modified;
                        SelectedItem = SelectionHelper.SelectedItem;
                    }
                    return;
                }

                // When the shapes match, the shown top-level objects stay in place, so the
                // selection and expansion survive. Only their sub-items are refreshed, and Index
                // and Name of the shown entry are kept.
                CfgXmlSlaveViewModelItem.CopyItem(modified[i], Items[i]);
            }
        }


        //---------------------------------------------------------------------
        public void Update()
        {
            // Full rebuild used by activation; on the first call Items is still null.
            ObservableCollection<CfgXmlSlaveViewModelItem> modified = ReadItems();

// ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (SelectionHelper.Update(Items, modified, (TreeSelectionHelper.IItem)SelectedItem))                       // ReSharper restore ConditionIsAlwaysTrueOrFalse
            {
                // The tree and the selection are only replaced when SelectionHelper.Update reports
                // a change.
                Items = modified;
                SelectedItem = SelectionHelper.SelectedItem;
            }        }

        //---------------------------------------------------------------------
        private ObservableCollection<CfgXmlSlaveViewModelItem> ReadItems()
        {
          ObservableCollection<CfgXmlSlaveViewModelItem> items = new ObservableCollection<CfgXmlSlaveViewModelItem>();

          // Same device fallback as everywhere else in this class.
          EcGatewayDevice odItemReader = (EcGatewayDevice)_gatewaySlave ?? _slave.Gateway;

          // Only visible entries and visible sub-entries become rows, and the order of the device
          // list is kept.
          foreach (EcEniGatewayDevice.OdEntry odentry in odItemReader.ReadOdEntries())
          {
              if (odentry.Visible)
              {
                  CfgXmlSlaveViewModelItem item = new CfgXmlSlaveViewModelItem(this, odentry.Index, odentry.Name);
                  item.SubItems = new ObservableCollection<CfgXmlSlaveViewModelSubItem>();

                  foreach (EcEniGatewayDevice.OdSubEntry subentry in odentry.SubEntries)
                  {
                      if (subentry.Visible)
                      {
                          // Value, ValueToWrite and ValueAsString all start as the device's text;
                          // Value is converted below according to the type.
                          CfgXmlSlaveViewModelSubItem subItem = new CfgXmlSlaveViewModelSubItem(item)
                          {
                              SubIndex = odentry.SubEntries.IndexOf(subentry),
                              SubIndexAsString = String.Format("{0}", (UInt32)odentry.SubEntries.IndexOf(subentry)),
                              Name = subentry.Name,
                              Value = subentry.Value,
                              ValueToWrite = subentry.Value,
                              EnumValues = subentry.EnumValues,
                              ValueAsString = subentry.Value,
                              TypeAsString = EcEniGatewayDevice.OdDatatypeToString(subentry.DataType),
                              IsEditable = !subentry.ReadOnly
                          };

                          // if the subentry has a physical unit, add it to the name of the subentry.
                          // e.g subentry with name "Version" gets "Version (ms)"
                          if (!String.IsNullOrEmpty(subentry.Unit))
                              subItem.Name += String.Format(" ({0})", subentry.Unit);

                          // for the ComboBox the value is the index of the current enum value
                          if (subentry.EnumValues != null && subentry.EnumValues.Count > 0)
                          {
                              // With no matching value, index 0 is shown. Example: enum values
                              // "0", "5", "7" with device value "5" give 1.
                              int selected = 0;
                              foreach (EcEniGatewayDevice.OdEnumEntry enumEntry in subentry.EnumValues)
                              {
                                  if (enumEntry.Value.Equals(subentry.Value))
                                  {
                                      selected = subentry.EnumValues.IndexOf(enumEntry);
                                      break;
                                  }
                              }
                              subItem.Value = selected;
                          }
                          else
                          {
                              // Int and UInt values become numbers, and Parse throws on text that
                              // is not a number in range. Any other type keeps Value as the device
                              // text.
                              if (subentry.DataType == EcEniGatewayDevice.OdDataType.Int)
                              {
                                  subItem.Value = Int32.Parse(subItem.ValueAsString);
                              }
                              else if (subentry.DataType == EcEniGatewayDevice.OdDataType.UInt)
                              {
                                  subItem.Value = UInt32.Parse(subItem.ValueAsString);
                              }
                              // create a combo-box with values "True" and "False" written as bool
                              else if (subentry.DataType == EcEniGatewayDevice.OdDataType.Bool)
                              {
                                  subItem.EnumValues = new List<EcEniGatewayDevice.OdEnumEntry> { new EcEniGatewayDevice.OdEnumEntry { Name = "False", Value = "0" }, new EcEniGatewayDevice.OdEnumEntry { Name = "True", Value = "1" } };
                                  // Value still holds the device text here, so "1" maps to index 1
                                  // and anything else to 0.
                                  subItem.Value = subItem.Value.Equals("1") ? 1 : 0;
                              }
                          }
                          item.SubItems.Add(subItem);
                      }
                  }
                  // An entry whose sub-entries are all hidden is still added, with an empty
                  // sub-item list.
                  items.Add(item);
              }
          }

          return items;
      }


        //---------------------------------------------------------------------
        public bool WriteItemValue(uint index, int subIndex, object newValue)
        {
            // Same device fallback as ReadItems, so writes go to the device that the tree was read
            // from.
            EcGatewayDevice odItemReader = (EcGatewayDevice)_gatewaySlave ?? _slave.Gateway;

            // The whole list is reread because WriteOdEntries takes all entries; only the one
            // sub-entry below is changed before it is written back.
            List<EcEniGatewayDevice.OdEntry> odentries = odItemReader.ReadOdEntries();

            // find the Index
            EcEniGatewayDevice.OdEntry odentry = odentries.FirstOrDefault(e => e.Index == index);
            // An index that is not on the device returns false without a message.
            if (odentry == null)
                return false;

            // write the SubEntry, needs references
            // note: in case of enum newValue is the index of the enum value
            EcEniGatewayDevice.OdSubEntry subentry = odentry.SubEntries[subIndex];

            // check the value entered by the user
            string errorMsg;
            // Only non-enum sub-entries are validated, using the value's text. On failure a
            // message box shows the validator's text, and nothing is written.
            if ((subentry.EnumValues == null || subentry.EnumValues.Count == 0) && !EcEniGatewayDevice.ValidateOdSubEntryValue(subentry, newValue.ToString(), out errorMsg))
            {
                // write error message
                IDialogService dlgService = DialogService.ServiceLocator.Resolve<IDialogService>();
                dlgService.ShowMessageBox(_mainVm, String.Format(LangMan[3905].Text, errorMsg), EcDefaultSettings.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (subentry.EnumValues != null && subentry.EnumValues.Count > 0)
            {
                // For enums, newValue is the combo index, and the stored text is that enum entry's
                // Value. Example: index 2 writes EnumValues[2].Value.
                int index1 = (int) newValue;
                subentry.Value = subentry.EnumValues[index1].Value;
            }
            else
                subentry.Value = newValue.ToString();

            // send values to device
            return odItemReader.WriteOdEntries(odentries, false /* don't write no fixed entries */);
        }

        //---------------------------------------------------------------------
        public void LoadModuleDataFile()
        {
            // Repeats the device and action checks of CanLoadModuleDataFile, except the gateway
            // tree check, and returns silently when they fail.
            EcGatewayDevice gatewayDevice = (EcGatewayDevice)_gatewaySlave ?? _slave.Gateway;

            if (gatewayDevice == null || !gatewayDevice.GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature.Actions))
                return;

            EcEniGatewayDevice.OdAction action = gatewayDevice.GetOdActions().FirstOrDefault(a => a.Name == EcEniGatewayDevice.EGatewayAction.LoadModuleFile);
            if (action == null)
                return;

            IOpenFileDialog dlg = new OpenFileDialogViewModel();
            dlg.FileName = "";
            // The dialog title and filter come from the action's AddInfo "Name" and "Extensions".
            dlg.Title = String.Format(LangMan[3902].Text, action.AddInfo["Name"]);
            // e.g. "Xml-File|EL6692.xml"
            dlg.Filter = String.Format(LangMan[3903].Text, action.AddInfo["Name"], action.AddInfo["Extensions"]);

            IDialogService dlgService = DialogService.ServiceLocator.Resolve<IDialogService>();
            // A cancelled dialog or an empty file name leaves the device untouched.
            if (!dlgService.ShowOpenFileDialog(_mainVm, dlg))
                return;

            if (String.IsNullOrEmpty(dlg.FileName))
                return;

            List<EcEniGatewayDevice.OdEntry> odentries = gatewayDevice.ReadOdEntries();

            // find the Index
            EcEniGatewayDevice.OdEntry odentry = odentries.FirstOrDefault(e => e.Index == action.OdIndex);
            if (odentry == null)
                return;

            odentry.SubEntries[action.OdSubIndex].Value = dlg.FileName;
            // The result of the write is not checked here.
            gatewayDevice.WriteOdEntries(odentries, false);
        }
    }
}
