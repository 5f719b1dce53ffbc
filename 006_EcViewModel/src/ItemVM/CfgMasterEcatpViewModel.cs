/*
 * Builds the power view for one device: the slaves flagged as Us power supplies, in bus order, and
 * for the selected supply one row per supplied slave with formatted load, voltage and current
 * values plus status brushes. PowerSupplier and DependingSlaves build new collections from the
 * device's current settings on every read, so each binding refresh shows current data. Setting
 * SelectedPowerSupply raises change notifications for itself and for DependingSlaves, so the
 * dependent list is read again. Validate checks every supply's slaves and either selects the first
 * supply with a problem or shows an information dialog.
 */
using SeldaLor;
using EcEniEngine;
using EcResources;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Logger = EcResources.Logger;

namespace EcViewModel.ItemVM
{
    public class CfgMasterEcatpViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies Device for all list building and the owner window for the Validate dialog; it
        /// is assigned only in the constructor.
        /// </summary>
        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// Replaced on each read of PowerSupplier; the field holds only the most recently built
        /// list.
        /// </summary>
        private ObservableCollection<CfgMasterEcatpViewModelItem> _powerSupplies;
        /// <summary>
        /// Replaced on each read of DependingSlaves, like _powerSupplies.
        /// </summary>
        private ObservableCollection<CfgMasterEcatpViewModelItem> _dependingSlaves;
        private CfgMasterEcatpViewModelItem _selectedPowerSupply;

        #region Validate

        private ICommand _validateCommand;
        public ICommand ValidateCommand
        {
            // Validate can always run; it has no enabled condition.
            get { return _validateCommand ?? (_validateCommand = new RelayCommand(param => Validate(), param => true)); }
        }

        #endregion

        public EcDevice Device { get { return _deviceVm.Device; } }

        /// <summary>
        /// Each read walks the slaves in bus order and keeps only those whose PowerSupplyUs setting
        /// is true, producing new item instances every time. Only Slave and Name are filled on
        /// these items.
        /// </summary>
        public ObservableCollection<CfgMasterEcatpViewModelItem> PowerSupplier
        {
            get
            {
                _powerSupplies = new ObservableCollection<CfgMasterEcatpViewModelItem>();
                foreach (var powerSupply in Device.ProcessImage.GetSlavesInBusOrder())
                {
                    if (powerSupply.SettingsData.Settings.PowerSupplyUs)
                    {
                        var cfgMasterEcatpViewModelItem = new CfgMasterEcatpViewModelItem
                        {
                            Slave = powerSupply,
                            Name = powerSupply.Name
                        };
                        _powerSupplies.Add(cfgMasterEcatpViewModelItem);
                    }
                }
                return _powerSupplies;
            }
        }

        public ObservableCollection<CfgMasterEcatpViewModelItem> DependingSlaves
        {
            get
            {
                _dependingSlaves = new ObservableCollection<CfgMasterEcatpViewModelItem>();
                // SelectedPowerSupply falls back to the first supply; with no power supplies on
                // the bus the list stays empty.
                if (SelectedPowerSupply == null)
                    return _dependingSlaves;
                // The supply's own ENI slave is passed to GetAllSuppliedSlaves, and every slave it
                // returns becomes one row.
                List<EcEniSlave> allSuppliedSlaves = SelectedPowerSupply.Slave.GetAllSuppliedSlaves(SelectedPowerSupply.Slave.EniSlave);
                foreach (var slave in allSuppliedSlaves)
                {
                    // Voltages are rounded to two decimals before formatting, so 23.456 becomes
                    // 23.46; currents are rounded to three decimals, so 0.12345 shows as 0.123.
                    // The brushes start transparent and are overwritten below.
                    var cfgMasterEcatpViewModelItem = new CfgMasterEcatpViewModelItem
                    {
                        Name = slave.Name,
                        SelectedLoadTypeUs = GetLoadTypeAsString(slave.SettingsData.Settings.CurrentTypeUs),
                        SelectedLoadTypeUp = GetLoadTypeAsString(slave.SettingsData.Settings.CurrentTypeUp),
                        LoadUs = slave.SettingsData.Settings.LoadUs.ToString(),
                        LoadUp = slave.SettingsData.Settings.LoadUp.ToString(),
                        ActualVoltageUs = string.Format("{0:f}", Math.Round(slave.SettingsData.Settings.ActualVoltageUs, 2)),
                        ActualVoltageUp = string.Format("{0:f}", Math.Round(slave.SettingsData.Settings.ActualVoltageUp, 2)),
                        CurrentUs = Math.Round(slave.SettingsData.Settings.DisplayCurrentUs, 3).ToString(),
                        CurrentUp = Math.Round(slave.SettingsData.Settings.DisplayCurrentUp, 3).ToString(),
                        ColorUs = new SolidColorBrush(Colors.Transparent),
                        ColorIs = new SolidColorBrush(Colors.Transparent),
                        ColorUp = new SolidColorBrush(Colors.Transparent),
                        ColorIp = new SolidColorBrush(Colors.Transparent)
                    };
                    // A disabled load shows "---" for both value and type. Because "---" matches
                    // no case in the switch below, no unit is appended.
                    if (!slave.SettingsData.Settings.UsLoadEnable)
                    {
                        cfgMasterEcatpViewModelItem.LoadUs = "---";
                        cfgMasterEcatpViewModelItem.SelectedLoadTypeUs = "---";
                    }
                    if (!slave.SettingsData.Settings.UpLoadEnable)
                    {
                        cfgMasterEcatpViewModelItem.LoadUp = "---";
                        cfgMasterEcatpViewModelItem.SelectedLoadTypeUp = "---";
                    }

                    // The unit follows the load type: W for a switching regulator, A for an LDO, Ω
                    // for a resistor. For example, a LoadUs of "5" with type "LDO" becomes "5 A".
                    // An unknown type maps to "" and gets no unit.
                    switch (cfgMasterEcatpViewModelItem.SelectedLoadTypeUs)
                    {
                        case "Sw Regulator":
                            cfgMasterEcatpViewModelItem.LoadUs = cfgMasterEcatpViewModelItem.LoadUs + " W";
                            break;
                        case "LDO":
                            cfgMasterEcatpViewModelItem.LoadUs = cfgMasterEcatpViewModelItem.LoadUs + " A";
                            break;
                        case "Resistor":
                            cfgMasterEcatpViewModelItem.LoadUs = cfgMasterEcatpViewModelItem.LoadUs + " Ω";
                            break;
                    }
                    switch (cfgMasterEcatpViewModelItem.SelectedLoadTypeUp)
                    {
                        case "Sw Regulator":
                            cfgMasterEcatpViewModelItem.LoadUp = cfgMasterEcatpViewModelItem.LoadUp + " W";
                            break;
                        case "LDO":
                            cfgMasterEcatpViewModelItem.LoadUp = cfgMasterEcatpViewModelItem.LoadUp + " A";
                            break;
                        case "Resistor":
                            cfgMasterEcatpViewModelItem.LoadUp = cfgMasterEcatpViewModelItem.LoadUp + " Ω";
                            break;
                    }
                    // A slave that is itself flagged as a supply keeps transparent voltage
                    // brushes. Any other slave turns red when its actual voltage is below its
                    // configured minimum, and light green otherwise, including when the two are
                    // equal.
                    if (slave.SettingsData.Settings.PowerSupplyUs)
                    {
                        cfgMasterEcatpViewModelItem.ColorUs = new SolidColorBrush(Colors.Transparent);
                        cfgMasterEcatpViewModelItem.ColorUp = new SolidColorBrush(Colors.Transparent);
                    }
                    else
                    {
                        cfgMasterEcatpViewModelItem.ColorUs = slave.SettingsData.Settings.MinVoltageUs > slave.SettingsData.Settings.ActualVoltageUs ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.LightGreen);
                        cfgMasterEcatpViewModelItem.ColorUp = slave.SettingsData.Settings.MinVoltageUp > slave.SettingsData.Settings.ActualVoltageUp ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.LightGreen);
                    }

                    // The current brushes turn red only when the displayed current is above 3;
                    // exactly 3 stays light green. Validate uses the same limit.
                    cfgMasterEcatpViewModelItem.ColorIs = 3 < slave.SettingsData.Settings.DisplayCurrentUs ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.LightGreen);
                    cfgMasterEcatpViewModelItem.ColorIp = 3 < slave.SettingsData.Settings.DisplayCurrentUp ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.LightGreen);
                    _dependingSlaves.Add(cfgMasterEcatpViewModelItem);
                }
                return _dependingSlaves;
            }
        }

        public CfgMasterEcatpViewModelItem SelectedPowerSupply
        {
            // The first supply in bus order is chosen lazily when nothing is selected. The read
            // gives null if there are no supplies.
            get { return _selectedPowerSupply ?? (_selectedPowerSupply = PowerSupplier.FirstOrDefault()); }
            set
            {
                // Notifications fire only on a real change. Raising DependingSlaves makes the view
                // read the rows again for the new supply.
                if (_selectedPowerSupply != value)
                {
                    _selectedPowerSupply = value;
                    OnPropertyChanged("SelectedPowerSupply");
                    OnPropertyChanged("DependingSlaves");
                }
            }
        }

        public CfgMasterEcatpViewModel(DeviceViewModel deviceVm)
        {
            if (Logger.InternalError.AssertArgument(deviceVm != null, "CfgMasterDcViewModel: deviceVm is null"))
                return;

            _deviceVm = deviceVm;
        }

        /// <summary>
        /// Uses the same limits as the brushes: voltage below the minimum on Us or Up, or a
        /// displayed current above 3. Unlike the brushes, the voltage check also applies to slaves
        /// flagged as supplies. At the first failing slave, its supply is selected, which switches
        /// the view to that supply's rows, and the method returns without a dialog.
        /// </summary>
        private void Validate()
        {
            //check if Minimal Voltage is violated
            foreach (CfgMasterEcatpViewModelItem powerSupply in PowerSupplier)
            {
                List<EcEniSlave> allSuppliedSlaves = powerSupply.Slave.GetAllSuppliedSlaves(powerSupply.Slave.EniSlave);
                foreach (var slave in allSuppliedSlaves)
                {
                    if (slave.SettingsData.Settings.MinVoltageUs > slave.SettingsData.Settings.ActualVoltageUs ||
                        slave.SettingsData.Settings.MinVoltageUp > slave.SettingsData.Settings.ActualVoltageUp ||
                        3 < slave.SettingsData.Settings.DisplayCurrentUs ||
                        3 < slave.SettingsData.Settings.DisplayCurrentUp)
                    {
                        //Selecting a Power Supply with an invalid constellation
                        SelectedPowerSupply = powerSupply;
                        // Stops at the first problem, so only one supply is selected even when
                        // several fail.
                        return;
                    }
                }
            }
            //Show the information dialog
            var msgImg = MessageBoxImage.Asterisk;
            // Reached only when no slave of any supply failed; the message text is looked up by
            // index in LangMan.
            var msg = LangMan[1662].Text;
            ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_deviceVm.MainDialogVm, msg, "EtherCAT P",
                    MessageBoxButton.OK, msgImg);
        }

        /// <summary>
        /// The strings returned here must match the case labels in DependingSlaves exactly,
        /// otherwise no unit suffix is added. Any other enum value gives "".
        /// </summary>
        public string GetLoadTypeAsString(EcEniSlaveSettings.CurrentTypes type)
        {
            if (type == EcEniSlaveSettings.CurrentTypes.SwitchingRegulator) return "Sw Regulator";
            if (type == EcEniSlaveSettings.CurrentTypes.LowdropOutRegular) return "LDO";
            if (type == EcEniSlaveSettings.CurrentTypes.Resistor) return "Resistor";
            return "";
        }
    }

    /// <summary>
    /// Holds one row of either list. The properties raise no change notifications, so rows are
    /// rebuilt rather than updated in place. Items built by PowerSupplier set only Slave and Name,
    /// and items built by DependingSlaves set everything except Slave.
    /// </summary>
    public class CfgMasterEcatpViewModelItem : ViewModelBase
    {
        public EcSlave Slave { get; set; }
        public SolidColorBrush ColorUs { get; set; }
        public SolidColorBrush ColorUp { get; set; }
        public SolidColorBrush ColorIs { get; set; }
        public SolidColorBrush ColorIp { get; set; }

        public String Name { get; set; }
        public String SelectedLoadTypeUs { get; set; }
        public String SelectedLoadTypeUp { get; set; }
        public String ActualVoltageUs { get; set; }
        public String ActualVoltageUp { get; set; }
        public String CurrentUs { get; set; }
        public String CurrentUp { get; set; }
        public String LoadUs { get; set; }
        public String LoadUp { get; set; }
    }
}
