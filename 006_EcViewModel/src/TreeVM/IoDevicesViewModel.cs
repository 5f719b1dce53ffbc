/*
 * Shows the devices of an EcConfiguration as one tree node and tracks whether that configuration
 * has unsaved changes. Change detection compares a fresh in-memory serialization with a byte
 * snapshot taken at the last load or save, or with the EMI-update snapshot while EmiUpdated is
 * set. Separate snapshots of the configuration, a device's watchlist and its triggers can be
 * backed up before config mode and handed back afterwards. Update keeps the child device view
 * models in step with Configuration.Devices, reusing existing ones and disposing those whose
 * device is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeldaLor;
using EcResources.Language;
using EcViewResources;

namespace EcViewModel.TreeVM
{
    public class IoDevicesViewModel : TreeViewSubItemViewModel
    {
        private byte[] _currentConfig;
        private byte[] _currentConfigInConfigMode;
        private byte[] _currentConfigEmiUpdate;
        private byte[] _currentWatchlist;
        private List<EcDeviceCfgTrigger.VariableTrigger> _currentTrigger;

        public EcConfiguration Configuration { get; private set; }
        public string CurrentFilename { get; set; }
        /// <summary>
        /// True when devices exist but no baseline has been taken; with a baseline, the current
        /// serialization must match it byte for byte. With no baseline and no devices it reports
        /// false.
        /// </summary>
        public bool ConfigurationChanged
        {
            get
            {
                if (_currentConfig == null && Configuration.Devices.Count > 0)
                    return true;
                if (_currentConfig != null)
                {
                    var currentConfig = SaveConfigurationToMemoryStream();
                    // While EmiUpdated is true, the comparison uses the snapshot from
                    // BackupConfigFromEmiUpdate, so that backup must exist before the flag is set.
                    if (EmiUpdated == false)
                    {
                        if (currentConfig == null || _currentConfig.Length != currentConfig.Length)
                            return true;
                        if (!_currentConfig.SequenceEqual(currentConfig))
                            return true;
                    }
                    else
                    {
                        if (currentConfig == null || _currentConfigEmiUpdate.Length != currentConfig.Length)
                            return true;
                        if (!_currentConfigEmiUpdate.SequenceEqual(currentConfig))
                            return true;
                    }
                }
                return false;
            }
        }
        public bool EmiUpdated { get; set; }

        /// <summary>
        /// The object initializer assigns MainDialogVm after the constructor has already run
        /// Update, and Init runs only after both.
        /// </summary>
        public static IoDevicesViewModel Create(MainDialogViewModel mainDialogVm, EcConfiguration configuration)
        {
            var vm = new IoDevicesViewModel(configuration)
            {
                MainDialogVm = mainDialogVm
            };
            vm.Init();
            return vm;
        }

        protected IoDevicesViewModel(EcConfiguration configuration)
            : base(null)
        {
            Configuration = configuration;
            Text = EcLanguageManager.Instance[319].Text;
            Icon = EcIconManager.Instance["ecat.png"];

            Update();
        }

        public void Update()
        {
            // create old mapping of devices and map them to the viewmodels for quick access
            var oldMapping = new Dictionary<EcDevice, DeviceViewModel>();
            // Every child is cast to DeviceViewModel, and Add throws if two children share one
            // device.
            foreach (DeviceViewModel old in Children)
            {
                oldMapping.Add(old.Device, old);
            }

            Children.Clear();

            foreach (var device in Configuration.Devices)
            {
                if (device != null)
                {
                    DeviceViewModel deviceVm;
                    // Reusing the existing view model keeps its state; each device found here is
                    // removed from the map, so whatever is left afterwards is stale.
                    if (!oldMapping.ContainsKey(device))
                    {
                        // create new device viewmodel, because its not in the list
                        deviceVm = DeviceViewModel.Create(device, this);
                    }
                    else
                    {
                        // remove it from old mapping, because it is used now
                        deviceVm = oldMapping[device];
                        oldMapping.Remove(device);
                    }

                    deviceVm.UpdateChildren(false);
                    Children.Add(deviceVm);
                }
            }
            // dispose all remaining devices, the are no longer used
            foreach (var old in oldMapping)
            {
                old.Value.Dispose();
            }
        }

        /// <summary>
        /// When updateCurrentConfig is false the change baseline is kept, so ConfigurationChanged
        /// still compares against the earlier snapshot.
        /// </summary>
        public bool LoadConfiguration(Stream inStream, string configName, bool updateCurrentConfig = true)
        {
            if (Configuration.Load(inStream, configName))
            {
                CurrentFilename = configName;
                if (updateCurrentConfig)
                    _currentConfig = SaveConfigurationToMemoryStream();
                return true;
            }
            return false;
        }

        public bool SaveConfiguration(Stream outStream, string configName)
        {
            // The baseline is taken with the in-memory form of Save (flag true), not from the
            // bytes written to outStream, so it matches what ConfigurationChanged compares.
            if (Configuration.Save(outStream, false))
            {
                CurrentFilename = configName;
                _currentConfig = SaveConfigurationToMemoryStream();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when Save fails; ConfigurationChanged treats that as changed.
        /// </summary>
        public byte[] SaveConfigurationToMemoryStream()
        {
            using (var memoryStream = new MemoryStream())
            {
                if (!Configuration.Save(memoryStream, true))
                    return null;
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Writes one line per watched variable of every slave: the custom name if set, otherwise
        /// Path followed directly by Name with no separator. Returns null when no variable is
        /// watched.
        /// </summary>
        public byte[] SaveWatchlistToMemoryStream(EcDevice device)
        {
            var watchlistFound = false;
            var memoryStream = new MemoryStream();
            using (var streamWriter = new StreamWriter(memoryStream))
            {
                foreach (var sl in device.Slaves)
                {
                    foreach (var var in sl.VariablesData.Variables)
                    {
                        if (var.IsInWatchlist)
                        {
                            watchlistFound = true;
                            var fullVarPath = string.IsNullOrEmpty(var.CustomName) ? (var.Path + var.Name) : var.CustomName;
                            streamWriter.WriteLine(fullVarPath);
                        }
                    }
                }
            }

            // Disposing the writer has flushed it into the memory stream, and ToArray still works
            // after the stream is closed.
            if (!watchlistFound) return null;
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Returns a new list holding the device's variable triggers, so later changes to the
        /// device's own list do not alter it. Returns null when there are none.
        /// </summary>
        public List<EcDeviceCfgTrigger.VariableTrigger> SaveTriggerToMemoryStream(EcDevice device)
        {
            if (device.Trigger?.VariableTriggers == null || device.Trigger.VariableTriggers.Count == 0)
                return null;

            var triggerList = new List<EcDeviceCfgTrigger.VariableTrigger>();
            foreach (var variableTrigger in device.Trigger.VariableTriggers)
            {
                triggerList.Add(variableTrigger);
            }
            return triggerList;
        }

        /// <summary>
        /// Dropping the baseline means ConfigurationChanged reports true again as soon as devices
        /// exist.
        /// </summary>
        public void Reset()
        {
            Children.Clear();
            _currentConfig = null;
            CurrentFilename = null;
        }

        /// <summary>
        /// Replaces the current devices with those from the config-mode snapshot without moving the
        /// change baseline, then consumes the snapshot. Returns the devices that were present
        /// before, or null when no backup exists.
        /// </summary>
        public List<EcDevice> RestoreConfigFromConfigMode()
        {
            if (_currentConfigInConfigMode != null)
            {
                var savedDevices = Configuration.Devices.ToList();
                Configuration.Devices.Clear();
                using(var inStream = new MemoryStream(_currentConfigInConfigMode))
                    LoadConfiguration(inStream, CurrentFilename, false);
                _currentConfigInConfigMode = null;
                return savedDevices;
            }
            return null;
        }

        /// <summary>
        /// Unlike the configuration backup, the watchlist and trigger backups are not cleared when
        /// read.
        /// </summary>
        public byte[] RestoreWatchlistFromConfigMode()
        {
            return _currentWatchlist;
        }

        public List<EcDeviceCfgTrigger.VariableTrigger> RestoreTriggerFromConfigMode()
        {
            return _currentTrigger;
        }

        public void BackupConfigFromConfigMode()
        {
            _currentConfigInConfigMode = SaveConfigurationToMemoryStream();
        }

        public void BackupWatchlistFromConfigMode(EcDevice device)
        {
            _currentWatchlist = SaveWatchlistToMemoryStream(device);
        }

        public void BackupTriggerFromConfigMode(EcDevice device)
        {
            _currentTrigger = SaveTriggerToMemoryStream(device);
        }


        public void BackupConfigFromEmiUpdate()
        {
            _currentConfigEmiUpdate = SaveConfigurationToMemoryStream();
        }

        /// <summary>
        /// Builds a separate configuration from the config-mode snapshot, leaving the live one
        /// untouched; returns null without a snapshot.
        /// </summary>
        public EcConfiguration LoadIoDevicesFromConfigTree()
        {
            if (_currentConfigInConfigMode == null) return null;
            return MainDialogVm.LoadConfigurationForRead(_currentConfigInConfigMode.ToArray(), false);
        }

        /// <summary>
        /// Works on the configuration that owns the device. When requested, the linked simulator
        /// unit is found by its unique id and cleaned up, removed and reported to the plugins
        /// first, then the device itself goes through the same steps.
        /// </summary>
        public void RemoveDevice(EcDevice device, bool removeLinkedSimulatorUnit = false)
        {
            var c = device.AppInstance.Configuration;
            if (removeLinkedSimulatorUnit && device.LinkedSimulatorUnit != null)
            {
                // remove simulator device
                var pairedDevice = c.Devices.FirstOrDefault(d => d.UniqueDeviceId == device.LinkedSimulatorUnit.Value);
                if (pairedDevice != null)
                {
                    pairedDevice.Cleanup();
                    c.RemoveDevice(pairedDevice);
                    MainDialogVm.PluginManager.OnRemoveFromDevice(pairedDevice);
                }
            }

            device.Cleanup();
            c.RemoveDevice(device);
            MainDialogVm.PluginManager.OnRemoveFromDevice(device);
            // Once the device is removed, the tree, save state, selection, info window and menu
            // are refreshed in turn.
            MainDialogVm.UpdateTreeView();
            MainDialogVm.CanSavePropertyChanged();
            MainDialogVm.SelectFirstDevice();
            MainDialogVm.UpdateShortInfoWindow();

            MainDialogVm.Menu.Update("");
        }
    }
}
