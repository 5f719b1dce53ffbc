/*
 * Backs the general master settings page of one device, exposing its name, connection mode, link
 * layer and network adapter, cycle time or frequency, and the file paths used by the file-based
 * modes. Most properties read from and write straight through to Device.SettingsData and the
 * device's Emi groups. The five connect commands each toggle CurrentMode between their own mode
 * and Offline; every Is...Connected flag is then recomputed from CurrentMode, and a pending
 * welcome page request may trigger an append, a bus scan or a switch to diagnosis. Cycle settings
 * are persisted through UpdateCycleTimeMode on each change. ERTT, cable redundancy and the DCM
 * flag are loaded at construction from a 16-byte binary file named by the main dialog, checked
 * against estimates in CalcValue, and written back by WriteB0C2HParameterFile; CommChanged
 * compares the live values with the loaded ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Input;
using System.Windows;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;
using EcResources.Logger;
using static EcViewModel.EcUtility;
using EcViewModel.DialogService;


namespace EcViewModel.ItemVM
{
   public class CfgMasterGeneralViewModel : ViewModelBase
   {
      #region Data members
      /// <summary>
      /// Starting ERTT before the parameter file is read; it is also what remains when the file is
      /// missing or holds a value the ERTT setter rejects.
      /// </summary>
      private readonly uint DefaultERTT = 500; 
      /// <summary>
      /// Values of the two cable-redundancy choices; they serve both as the combo entries' values
      /// and as the selector CalcValue uses to pick its formula set.
      /// </summary>
      private readonly uint Port1ECAT = 1; 
      private readonly uint Port1ECATPort2Redundancy = 33; 
      /// <summary>
      /// Values of the two DCM flag choices, used as the combo values and written as two bytes to
      /// the parameter file.
      /// </summary>
      private readonly uint DisableDCM = 0; 
      private readonly uint EnableDCM = 1; 
      private readonly MainDialogViewModel _mainDialogVm = null;
      private readonly DeviceViewModel _deviceVm = null;
      /// <summary>
      /// Set when a refresh is requested while this page is not the active view; OnActivation
      /// consumes it. The constructor sets it so the first activation refreshes.
      /// </summary>
      private bool _isRefreshPending = false;
      private RelayCommand _localConnectCommand = null;
      private RelayCommand _remoteConnectCommand = null;
      private RelayCommand _simulatorConnectCommand = null;
      private RelayCommand _captureFileConnectCommand = null;
      private RelayCommand _pcapFileConnectCommand = null;
      private RelayCommand _browseLocalEniFileCommand = null;
      private RelayCommand _browseCaptureFileCommand = null;
      private RelayCommand _browsePcapFileCommand = null;
      private RelayCommand _installNdisCommand = null;
      private RelayCommand _calcUpdateCommand = null;
      private bool _isLocalConnected = false;
      private bool _isRemoteConnected = false;
      private bool _isSimulatorConnected = false;
      private bool _isCaptureFileConnected = false;
      private bool _isPcapFileConnected = false;
      private NetworkAdapterProperties _selectedNetworkAdapter = null;
      private LinkLayer _selectedLinkLayer = null;
      
      private EWelcomePageMode _deviceWelcomePageMode = EWelcomePageMode.EOff;
      private bool _isMasterCycleTimeChecked = false;
      private bool _isMasterFrequencyChecked = false;
      private uint _masterCycleTime = 0;
      private uint _masterFrequency = 0;
      private uint _cycleTimeCalculated = 0;
      private uint _erttCalculated = 0;
      private uint _ertt = 0;
      private ObservableCollection<ComboBoxViewModel> _cableRedundancyList = null;
      private uint _selectedCableRedundancy = 0;
      private ObservableCollection<ComboBoxViewModel> _dcmFlagList = null;
      private uint _selectedDCMFlag = 0;
      /// <summary>
      /// Values last read from the parameter file; CommChanged compares the live values against
      /// them. They stay 0 when no file exists.
      /// </summary>
      private uint _previousMasterCycleTime = 0;
      private uint _previousERTT = 0;
      private uint _previousCableRedundancy = 0;
      private uint _previousDCMFlag = 0;
      #endregion

      #region Commands
      /// <summary>
      /// Connect commands are built lazily and not at all while disposing, so these getters return
      /// null in that state; each command's CanExecute is the matching Can... property.
      /// </summary>
      public ICommand LocalConnectCommand { get { if (_localConnectCommand == null && !IsDisposing) _localConnectCommand = new RelayCommand(param => LocalConnect(), param => CanLocalConnect); return _localConnectCommand; } }
      public ICommand RemoteConnectCommand { get { if (_remoteConnectCommand == null && !IsDisposing) _remoteConnectCommand = new RelayCommand(param => RemoteConnect(), param => CanRemoteConnect); return _remoteConnectCommand; } }
      public ICommand BrowseLocalEniFileCommand { get { return _browseLocalEniFileCommand ?? (_browseLocalEniFileCommand = new RelayCommand(param => BrowseLocalEniFile(), param => CanBrowseLocalEniFile)); } }
      public ICommand SimulatorConnectCommand { get { if (_simulatorConnectCommand == null && !IsDisposing) _simulatorConnectCommand = new RelayCommand(param => SimulatorConnect(), param => CanSimulatorConnect); return _simulatorConnectCommand; } }
      public ICommand CaptureFileConnectCommand { get { if (_captureFileConnectCommand == null && !IsDisposing) _captureFileConnectCommand = new RelayCommand(param => CaptureFileConnect(), param => CanCaptureFileConnect); return _captureFileConnectCommand; } }
      public ICommand PcapFileConnectCommand { get { if (_pcapFileConnectCommand == null && !IsDisposing) _pcapFileConnectCommand = new RelayCommand(param => PcapFileConnect(), param => CanPcapFileConnect); return _pcapFileConnectCommand; } }
      public ICommand BrowseCaptureFileCommand { get { return _browseCaptureFileCommand ?? (_browseCaptureFileCommand = new RelayCommand(param => BrowseCaptureFile(), param => CanBrowseCaptureFile)); } }
      /// <summary>
      /// Uses the same offline-only rule as the capture file browse command.
      /// </summary>
      public ICommand BrowsePcapFileCommand { get { return _browsePcapFileCommand ?? (_browsePcapFileCommand = new RelayCommand(param => BrowsePcapFile(), param => CanBrowseCaptureFile)); } }
      public ICommand InstallNdisCommand { get { return _installNdisCommand ?? (_installNdisCommand = new RelayCommand(param => InstallNdis())); } }
      /// <summary>
      /// Has no CanExecute, so it is always enabled; it only asks the main dialog to refresh its
      /// view.
      /// </summary>
      public ICommand CalcUpdate { get { return _calcUpdateCommand ?? (_calcUpdateCommand = new RelayCommand(param => _mainDialogVm.RefreshView())); } }
      #endregion

      public EcDevice Device { get { return _deviceVm.Device; } }

      public bool IsLocalConnected
      {
         get { return _isLocalConnected; }
         set
         {
            if (_isLocalConnected == value) return;
            _isLocalConnected = value;
            // Adapters are refreshed only when none of local, remote or simulator is connected;
            // the capture and pcap flags are not part of this test in any of the five setters.
            if (!_isLocalConnected && !_isRemoteConnected && !_isSimulatorConnected) UpdateNetworkAdapters();
            OnPropertyChanged("IsLocalConnected");
            OnPropertyChanged("LocalConnectText");

            // Only the local flag updates the main dialog's connection menu.
            _mainDialogVm.UpdateConnectionMenu();
         }
      }

      public string LocalConnectText
      {
         // The button text switches between two language entries by the flag; the same pair is
         // used by all five connect buttons.
         get { return _isLocalConnected ? LangMan[1041].Text : LangMan[1040].Text; }
      }

      public bool IsRemoteConnected
      {
         get { return _isRemoteConnected; }
         set
         {
            if (_isRemoteConnected == value) return;
            _isRemoteConnected = value;
            if (!_isLocalConnected && !_isRemoteConnected && !_isSimulatorConnected) UpdateNetworkAdapters();
            OnPropertyChanged("IsRemoteConnected");
            OnPropertyChanged("RemoteConnectText");
         }
      }

      public string RemoteConnectText
      {
         get { return _isRemoteConnected ? LangMan[1041].Text : LangMan[1040].Text; }
      }

      public bool IsSimulatorConnected
      {
         get { return _isSimulatorConnected; }
         set
         {
            if (_isSimulatorConnected == value) return;
            _isSimulatorConnected = value;
            if (!_isLocalConnected && !_isRemoteConnected && !_isSimulatorConnected) UpdateNetworkAdapters();
            OnPropertyChanged("IsSimulatorConnected");
            OnPropertyChanged("SimulatorConnectText");
         }
      }
      public string SimulatorConnectText
      {
         get { return _isSimulatorConnected ? LangMan[1041].Text : LangMan[1040].Text; }
      }

      public bool IsCaptureFileConnected
      {
         get { return _isCaptureFileConnected; }
         set
         {
            if (_isCaptureFileConnected == value) return;
            _isCaptureFileConnected = value;
            if (!_isLocalConnected && !_isRemoteConnected && !_isSimulatorConnected) UpdateNetworkAdapters();
            OnPropertyChanged("IsCaptureFileConnected");
            OnPropertyChanged("CaptureFileConnectText");
         }
      }

      public bool IsPcapFileConnected
      {
         get { return _isPcapFileConnected; }
         set
         {
            if (_isPcapFileConnected == value) return;
            _isPcapFileConnected = value;
            if (!_isLocalConnected && !_isRemoteConnected && !_isSimulatorConnected) UpdateNetworkAdapters();
            OnPropertyChanged("IsPcapFileConnected");
            OnPropertyChanged("PcapFileConnectText");
         }
      }

      public string CaptureFileConnectText
      {
         get { return _isCaptureFileConnected ? LangMan[1041].Text : LangMan[1040].Text; }
      }

      public string PcapFileConnectText
      {
         get { return _isPcapFileConnected ? LangMan[1041].Text : LangMan[1040].Text; }
      }

      public string DeviceName
      {
         get { return Device == null ? null : Device.Name; }
         set
         {
            // Null, empty and unchanged names are ignored.
            if (Device == null || Device.Name == value || string.IsNullOrEmpty(value)) return;
            // Without enhanced UTF-8 support a name with any non-ASCII character is dropped
            // silently, keeping the old name and raising no notification.
            if (!EcEniEngineDefaults.EnhancedUtf8Support && !EcEniEngine.EcXmlUtility.StringContainsOnlyAsciiChars(value)) return;
            Device.Name = value;
            OnPropertyChanged("DeviceName");
            _deviceVm.UpdateNodeText();
            if (_mainDialogVm != null) _mainDialogVm.UpdateShortInfoWindow();
         }
      }

      public string SourceMacAddress
      {
         // BitConverter.ToString yields hyphen-separated hex pairs; a missing device or address
         // gives an empty string.
         get { return Device == null || Device.SettingsData.Settings.SourceMacAddress == null ? "" : BitConverter.ToString(Device.SettingsData.Settings.SourceMacAddress); }
      }

      public uint CycleTimeCalculated
      {
         get { return _cycleTimeCalculated; }
      }

      public uint ERTTCalculated
      {
         get { return _erttCalculated; }
      }

      public uint ERTT
      {
         get { return _ertt; }
         set
         {
            // Accepts only 1 to 16000; anything else is ignored without notice, so a zero read
            // from the parameter file leaves the default 500 in place.
            if (1 > value || 16000 < value) return;
            if (_ertt == value) return;
            _ertt = value;
            OnPropertyChanged("ERTT");
         }
      }

      public List<NetworkAdapterProperties> SortedNetworkAdapters
      {
         // Builds a new sorted copy on each read, ordered by the display label from
         // NetworkAdapterProperties.Name.
         get { return NetworkAdapters.OrderBy(n => n.Name).ToList(); }
      }

      public List<NetworkAdapterProperties> NetworkAdapters
      {
         get; private set;
      }

      public NetworkAdapterProperties SelectedNetworkAdapter
      {
         get { return _selectedNetworkAdapter; }
         set
         {
            if (_selectedNetworkAdapter == value) return;
            _selectedNetworkAdapter = value;
            // The selection goes straight into the device, and the main dialog's last-selected
            // adapter is then taken from the device settings rather than from value.
            Device.AssignedNetworkAdapter = _selectedNetworkAdapter;
            _mainDialogVm.LastSelectedNetworkAdapter = Device.SettingsData.Settings.SelectedNetworkAdapter;
            OnPropertyChanged("SelectedNetworkAdapter");
         }
      }

      public List<LinkLayer> LinkLayers
      {
         get; private set;
      }

      public LinkLayer SelectedLinkLayer
      {
         get { return _selectedLinkLayer; }
         set
         {
            if (_selectedLinkLayer == value) return;
            _selectedLinkLayer = value;
            // Only the layer's name is stored on the device; null clears it. The two visibility
            // properties depend on the selection, so they are raised too.
            Device.LinkLayer = _selectedLinkLayer != null ? _selectedLinkLayer.Name : null;
            OnPropertyChanged("SelectedLinkLayer");
            OnPropertyChanged("ShowLinkLayerInstance");
            OnPropertyChanged("ShowNetworkAdapters");
         }
      }

      public List<string> TapTypes
      {
         get; private set;
      }

      public string SelectedTapType
      {
         get { return Device.TapType; }
         set
         {
            if (Device.TapType == value) return;
            Device.TapType = value;
            OnPropertyChanged("SelectedTapType");
         }
      }

      public bool ShowLinkLayers
      {
         get { return LinkLayers != null && LinkLayers.Count > 0; }
      }

      public bool ShowLinkLayerInstance
      {
         // Instance field and adapter list are mutually exclusive: a general link layer shows the
         // instance field, any other selected layer shows the adapters, and no selection shows
         // neither.
         get { return SelectedLinkLayer != null && EcLinkLayer.IsGeneralLinkLayer(SelectedLinkLayer.Name); }
      }

      public bool ShowNetworkAdapters
      {
         get { return SelectedLinkLayer != null && !ShowLinkLayerInstance; }
      }

      public bool ShowTapTypes
      {
         get { return ViewModelSettings.UseEcInspectorMode; }
      }

      public uint LinkLayerInstance
      {
         get { return Device.SettingsData.Settings.SelectedLayerInstance; }
         set
         {
            if (Device.SettingsData.Settings.SelectedLayerInstance == value) return;
            Device.SettingsData.Settings.SelectedLayerInstance = value;
            OnPropertyChanged("LinkLayerInstance");
         }
      }

      /// <summary>
      /// Every change is persisted through UpdateCycleTimeMode before the notification is raised.
      /// </summary>
      public uint MasterCycleTime
      {
         get { return _masterCycleTime; }
         set
         {
            if (value == _masterCycleTime) return;
            _masterCycleTime = value;
            UpdateCycleTimeMode();
            OnPropertyChanged("MasterCycleTime");
         }
      }

      public string[] MasterCycleTimeList
      {
         // The Emi value is one semicolon-separated string; an empty segment becomes an empty
         // entry.
         get { return Device.Emi.MasterGrp["CycleTimeList"].Value.Split(';'); }
      }

      /// <summary>
      /// Maps the numeric cycle time to its list index by string comparison, e.g. a list
      /// 1000;500;250 with 500 gives 1; a value absent from the list, or no device, gives 0 without
      /// changing the value.
      /// </summary>
      public int SelectedMasterCycleTime
      {
         get
         {
            if (Device == null) return 0;
            var values = MasterCycleTimeList;
            for (int i = 0; i < values.Length; i++)
            {
               if (values[i].Equals(MasterCycleTime.ToString())) return i;
            }

            return 0;
         }
         set
         {
            if (Device == null)
               return;

            // Writes are dropped when the main dialog's selected tree node belongs to another
            // device, so only the view model of the selected device changes its cycle time.
            if (_mainDialogVm.SelectedDeviceTreeNode != null && _mainDialogVm.SelectedDeviceTreeNode.Device != Device)
               return;

            // value indexes MasterCycleTimeList and the entry's text is parsed as uint; the
            // MasterCycleTime setter then persists it.
            MasterCycleTime = uint.Parse(MasterCycleTimeList[value]);
         }
      }

      public uint SelectedDiagnosisCycleTime
      {
         // Reads through _deviceVm.Device and writes through Device, the same object; each change
         // is written to the settings store at once, as for the state and DCM mode selections
         // below.
         get { return  _deviceVm.Device.SettingsData.Settings.DiagCycleTimeUs; }
         set
         {
            if (value == _deviceVm.Device.SettingsData.Settings.DiagCycleTimeUs) return;
            Device.SettingsData.Settings.DiagCycleTimeUs = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("SelectedDiagnosisCycleTime");
         }
      }

      public string[] StateList
      {
         get { return Device.Emi.MasterGrp["MasterStateList"].Value.Split(';'); }
      }

      public string SelectedState
      {
         get { return  _deviceVm.Device.SettingsData.Settings.RequestedMasterState; }
         set
         {
            if (value == _deviceVm.Device.SettingsData.Settings.RequestedMasterState) return;
            Device.SettingsData.Settings.RequestedMasterState = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("SelectedState");
         }
      }

      public string[] DcmModes
      {
         get { return Device.Emi.MasterGrp["DcmModes"].Value.Split(';'); }
      }

      public string SelectedDcmMode
      {
         get { return  _deviceVm.Device.SettingsData.Settings.DiagDcmMode; }
         set
         {
            if (value == _deviceVm.Device.SettingsData.Settings.DiagDcmMode) return;
            Device.SettingsData.Settings.DiagDcmMode = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("SelectedDcmMode");
         }
      }

      /// <summary>
      /// Same persistence path as MasterCycleTime.
      /// </summary>
      public uint MasterFrequency
      {
         get { return _masterFrequency; }
         set
         {
            if (value == _masterFrequency) return;
            _masterFrequency = value;
            UpdateCycleTimeMode();
            OnPropertyChanged("MasterFrequency");
         }
      }

      public string[] MasterFrequencyList
      {
         get { return Device.Emi.MasterGrp["FrequencyList"].Value.Split(';'); }
      }

      /// <summary>
      /// Same index lookup and foreign-device guard as SelectedMasterCycleTime, applied to the
      /// frequency list.
      /// </summary>
      public int SelectedMasterFrequency
      {
         get
         {
            if (Device == null) return 0;
            var values = MasterFrequencyList;
            for (int i = 0; i < values.Length; i++)
            {
               if (values[i].Equals(MasterFrequency.ToString())) return i;
            }

            return 0;
         }
         set
         {
            if (Device == null)
               return;

            if (_mainDialogVm.SelectedDeviceTreeNode != null && _mainDialogVm.SelectedDeviceTreeNode.Device != Device)
               return;

            MasterFrequency = uint.Parse(MasterFrequencyList[value]);
         }
      }

      public bool IsMasterCycleTimeEnabled
      {
         // Being checked is not enough; a Fixed Emi property keeps the field read-only.
         get { return IsMasterCycleTimeChecked && !Device.Emi.MasterGrp["CycleTime"].Fixed; }
      }

      public bool IsMasterFrequencyEnabled
      {
         get { return IsMasterFrequencyChecked && !Device.Emi.MasterGrp["Frequency"].Fixed; }
      }

      /// <summary>
      /// The two checks form a radio pair: setting one assigns the opposite to the other, and each
      /// setter's equality guard ends the exchange. Example: with frequency checked, setting this
      /// true persists once with both flags true (frequency mode still wins), then unchecks
      /// frequency, which persists again in cycle-time mode and sets this back to true, which
      /// returns at once.
      /// </summary>
      public bool IsMasterCycleTimeChecked
      {
         get { return _isMasterCycleTimeChecked; }
         set
         {
            if (_isMasterCycleTimeChecked == value) return;
            _isMasterCycleTimeChecked = value;
            UpdateCycleTimeMode();
            OnPropertyChanged("IsMasterCycleTimeChecked");
            OnPropertyChanged("IsMasterCycleTimeEnabled");
            IsMasterFrequencyChecked = !value;
         }
      }

      public bool IsMasterFrequencyChecked
      {
         get { return _isMasterFrequencyChecked; }
         set
         {
            if (_isMasterFrequencyChecked == value) return;
            _isMasterFrequencyChecked = value;
            UpdateCycleTimeMode();
            OnPropertyChanged("IsMasterFrequencyChecked");
            OnPropertyChanged("IsMasterFrequencyEnabled");
            IsMasterCycleTimeChecked = !value;
         }
      }

      public bool IsCycleTimeModeVisible
      {
         get
         {
            return
               Device.Emi.MasterGrp["CycleTime"].Visible &&
               Device.Emi.MasterGrp["Frequency"].Visible;
         }
      }

      /// <summary>
      /// The mode choice is open only when neither cycle time nor frequency is Fixed.
      /// </summary>
      public bool IsCycleTimeModeEnabled
      {
         get
         {
            return
               !Device.Emi.MasterGrp["CycleTime"].Fixed &&
               !Device.Emi.MasterGrp["Frequency"].Fixed;
         }
      }

      /// <summary>
      /// Adapter selection needs at least one link layer and one adapter, Offline mode, and a
      /// non-Fixed Emi property.
      /// </summary>
      public bool IsNetworkAdapterEnabled
      {
         get
         {
            if (LinkLayers == null || LinkLayers.Count < 1)
               return false;
            if (NetworkAdapters == null || NetworkAdapters.Count < 1) return false;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline) return false;
            return !Device.Emi.LocalSystemGrp["NetworkAdapter"].Fixed;
         }
      }

      public bool IsReadMultipleFilesEnabled
      {
         get { return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline; }
      }

      public bool IsWinPcapTextVisible
      {
         // True when UpdateLinkLayers found no supported layer named Ndis.
         get { return LinkLayers == null || LinkLayers.Count < 1; }
      }

      public bool IsIpAddressEnabled
      {
         get
         {
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline) return false;
            return !Device.Emi.RemoteSystemGrp["IPAddress"].Fixed;
         }
      }

      /// <summary>
      /// Like the other remote-system fields, editable only in Offline mode and when the Emi
      /// property is not Fixed.
      /// </summary>
      public bool IsPortEnabled
      {
         get
         {
            if (Device.Emi.RemoteSystemGrp["Port"].Fixed) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline;
         }
      }

      public bool IsMasterInstanceEnabled
      {
         get
         {
            if (Device.Emi.RemoteSystemGrp["MasterInstance"].Fixed) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline;
         }
      }

      public bool IsSecureTokenEnabled
      {
         get
         {
            if (Device.Emi.RemoteSystemGrp["SecureToken"].Fixed) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline;
         }
      }

      public bool IsProtocolEnabled
      {
         get
         {
            if (Device.Emi.RemoteSystemGrp["Protocol"].Fixed) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline;
         }
      }

      public string[] RemoteSystemProtocols
      {
         get { return new[] { "RAS", "Mailbox Gateway" }; }
      }

      /// <summary>
      /// Stored in Emi as a string index into RemoteSystemProtocols, 0 for the first and 1 for the
      /// second; the setter neither checks for a change nor raises a notification.
      /// </summary>
      public uint SelectedRemoteSystemProtocol
      {
         get { return Device.Emi.RemoteSystemGrp["Protocol"].GetAsUint32(EcEmiProperty.EObject.EValue); }
         set { Device.Emi.RemoteSystemGrp["Protocol"].Value = value.ToString(); }
      }

      public bool IsLocalEniFileVisible
      {
         get { return ViewModelSettings.UseEcLyserMode || _mainDialogVm.EnableLocalEniFile || ViewModelSettings.UseEcInspectorMode; }
      }

      public bool IsUseLocalEniFileEnabled
      {
         get
         {
            // Inspector mode always allows a local ENI file; otherwise the adapter selection rules
            // apply, without the adapter count check.
            if (ViewModelSettings.UseEcInspectorMode) return true;
            if (LinkLayers == null || LinkLayers.Count < 1)
               return false;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline) return false;
            return !Device.Emi.LocalSystemGrp["NetworkAdapter"].Fixed;
         }
      }

      /// <summary>
      /// This and the following file path and flag properties write through to the device settings
      /// and persist each change at once.
      /// </summary>
      public string LocalEniFile
      {
         get { return Device.SettingsData.Settings.LocalEniFile; }
         set
         {
            if (value == Device.SettingsData.Settings.LocalEniFile) return;
            Device.SettingsData.Settings.LocalEniFile = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("LocalEniFile");
         }
      }

      public string CaptureFile
      {
         get { return Device.SettingsData.Settings.CaptureFile; }
         set
         {
            if (value == Device.SettingsData.Settings.CaptureFile) return;
            Device.SettingsData.Settings.CaptureFile = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("CaptureFile");
         }
      }

      public string PcapFile
      {
         get { return Device.SettingsData.Settings.PcapFile; }
         set
         {
            if (value == Device.SettingsData.Settings.PcapFile) return;
            Device.SettingsData.Settings.PcapFile = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("PcapFile");
         }
      }

      public bool ReadMultipleFiles
      {
         get { return Device.SettingsData.Settings.ReadMultipleFiles; }
         set
         {
            if (value == Device.SettingsData.Settings.ReadMultipleFiles) return;
            Device.SettingsData.Settings.ReadMultipleFiles = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("ReadMultipleFiles");
         }
      }

      /// <summary>
      /// The setter has no equality check: every assignment persists, updates the main menu and
      /// re-raises all the enable flags that depend on the mode.
      /// </summary>
      public EcDeviceCfgSettings.MasterMode CurrentMode
      {
         get { return Device.SettingsData.Settings.Mode; }
         set
         {
            Device.SettingsData.Settings.Mode = value;
            Device.SettingsData.Write(Device.SettingsData.Settings);
            OnPropertyChanged("CurrentMode");
            _mainDialogVm.Menu.Update("");
            OnPropertyChanged("IsNetworkAdapterEnabled");
            OnPropertyChanged("IsUseLocalEniFileEnabled");
            OnPropertyChanged("CanBrowseLocalEniFile");
            OnPropertyChanged("IsReadMultipleFilesEnabled");
            OnPropertyChanged("IsIpAddressEnabled");
            OnPropertyChanged("IsPortEnabled");
            OnPropertyChanged("IsProtocolEnabled");
            OnPropertyChanged("IsMasterInstanceEnabled");
            OnPropertyChanged("IsSecureTokenEnabled");
         }
      }

      public EWelcomePageMode DeviceWelcomePageMode
      {
         // Only real changes raise a notification; CheckWelcomePageMode sets this and, for the
         // modes it handles, resets it to EOff straight after.
         set
         {
            if (_deviceWelcomePageMode != value)
            {
               _deviceWelcomePageMode = value;
               OnPropertyChanged("DeviceWelcomePageMode");
            }
         }
         get { return _deviceWelcomePageMode; }
      }

      public bool LocalSystemGroupVisible
      {
         get { return Device.Emi.LocalSystemGrp.Visible; }
      }

      public bool SimulatorFunctionsGroupVisible
      {
         // Standalone simulator units never show the simulator functions group.
         get { return Device.IsStandaloneSimulatorUnit ? false : Device.Emi.SimulatorFunctionsGrp.Visible; }
      }


      #region Enhanced comms mode properties
      public ObservableCollection<ComboBoxViewModel> CableRedundancyList
      {
         get { return _cableRedundancyList; }
         set
         {
            if (_cableRedundancyList != value)
            {
               _cableRedundancyList = value;
               OnPropertyChanged("CableRedundancyList");
            }
         }
      }

      /// <summary>
      /// Normally Port1ECAT or Port1ECATPort2Redundancy, but ReadB0C2HParameterFile can store any
      /// 16-bit value here; CalcValue keeps its previous estimates for other values.
      /// </summary>
      public uint SelectedCableRedundancy
      {
         get { return _selectedCableRedundancy; }
         set
         {
            if (_selectedCableRedundancy != value)
            {
               _selectedCableRedundancy = value;
               OnPropertyChanged("SelectedCableRedundancy");
            }
         }
      }

      public bool IsCableRedundancyEnabled
      {
         get { return ViewModelSettings.MainDeviceInfo.IsCableRedundancyEnabled; }
      }

      public ObservableCollection<ComboBoxViewModel> DCMFlagList
      {
         get { return _dcmFlagList; }
         set
         {
            if (_dcmFlagList != value)
            {
               _dcmFlagList = value;
               OnPropertyChanged("DCMFlagList");
            }
         }
      }

      public uint SelectedDCMFlag
      {
         get { return _selectedDCMFlag; }
         set
         {
            if (_selectedDCMFlag != value)
            {
               _selectedDCMFlag = value;
               OnPropertyChanged("SelectedDCMFlag");
            }
         }
      }
      #endregion // Enhanced comms mode properties

      #region Construction / Destruction
      /// <summary>
      /// Order matters: link layers are selected before adapters, and both lists must exist before
      /// the saved mode is validated.
      /// </summary>
      public CfgMasterGeneralViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm)
      {
         _mainDialogVm = mainDialogVm;
         _deviceVm = deviceVm;

         UpdateLinkLayers();
         UpdateNetworkAdapters();      
         if (ViewModelSettings.UseEcInspectorMode)
         {
            UpdateTapTypes();
         }

         // Local mode cannot be kept without a link layer and an adapter, so it falls back to
         // Offline; this changes Settings.Mode in memory without persisting it.
         if (LinkLayers == null || LinkLayers.Count < 1 || NetworkAdapters == null ||
             NetworkAdapters.Count < 1)
         {
            if (Device.SettingsData.Settings.Mode == EcDeviceCfgSettings.MasterMode.ELocal)
               Device.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.EOffline;
         }

         // Only Offline and Local survive construction; a saved remote, simulator, capture or pcap
         // mode is reset to Offline, so of the flags below only IsLocalConnected can become true.
         switch (CurrentMode)
         {
            case EcDeviceCfgSettings.MasterMode.EOffline: break;
            case EcDeviceCfgSettings.MasterMode.ELocal: break;
            default: Device.SettingsData.Settings.Mode = EcDeviceCfgSettings.MasterMode.EOffline; break;
         }
         IsLocalConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         IsRemoteConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         IsSimulatorConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         IsCaptureFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         IsPcapFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;

         // Fields are assigned directly rather than through the properties so no
         // UpdateCycleTimeMode write happens during construction. Frequency mode is chosen
         // whenever the saved settings carry a CycleFrequency.
         if (_deviceVm.Device.SettingsData.Settings.CycleFrequency.HasValue)
         {
            _masterCycleTime = _deviceVm.Device.SettingsData.Settings.CycleTimeUs;
            _masterFrequency = _deviceVm.Device.SettingsData.Settings.CycleFrequency.Value;
            _isMasterFrequencyChecked = true;
         }
         else
         {
            _masterCycleTime = _deviceVm.Device.SettingsData.Settings.CycleTimeUs;
            // In cycle-time mode the frequency field is seeded from the Emi default, not from the
            // settings.
            _masterFrequency = Device.Emi.MasterGrp["Frequency"].GetAsUint32(EcEmiProperty.EObject.EValue);
            _isMasterCycleTimeChecked = true;
         }

         #region EnhancedCommsMode
         // Defaults for the file-backed values; ReadB0C2HParameterFile overwrites them when the
         // file exists.
         _ertt = DefaultERTT;
         _selectedCableRedundancy = Port1ECAT;
         _selectedDCMFlag = EnableDCM;

         _cableRedundancyList = new ObservableCollection<ComboBoxViewModel>
         {
            new ComboBoxViewModel(Port1ECAT, LangMan[101206].Text),
            new ComboBoxViewModel(Port1ECATPort2Redundancy, LangMan[101207].Text)
         };

         _dcmFlagList = new ObservableCollection<ComboBoxViewModel>
         {
            new ComboBoxViewModel(DisableDCM, LangMan[101209].Text),
            new ComboBoxViewModel(EnableDCM, LangMan[101210].Text)
         };

         // A missing file counts as success; only a read failure aborts construction, with the
         // exit code recorded before the exception is thrown.
         if (!ReadB0C2HParameterFile())
         {
            var ex = new EtherCATConfigurationException("Failed to open.");
            ExitCodeUtility.SetOpenErrorCode(ex);
            throw ex;
         }
         // Runs after the file read so the estimates use the loaded cable redundancy and the
         // warnings compare against the loaded ERTT.
         CalcValue();
         #endregion EnhancedCommsMode

         // Removed again in OnDispose; until then the static event keeps a reference to this
         // object.
         NetworkChange.NetworkAddressChanged += NetworkChangedCallback;
         _isRefreshPending = true;
      }

      protected override void OnDispose()
      {
         NetworkChange.NetworkAddressChanged -= NetworkChangedCallback;
         base.OnDispose();
      }
      #endregion

      #region Methods
      /// <summary>
      /// Runs Update once per pending request.
      /// </summary>
      public override void OnActivation()
      {
         if (_isRefreshPending)
         {
            _isRefreshPending = false;
            Update();
         }
      }

      public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
      {
         if (_mainDialogVm == null) return;
         // Other notification codes are ignored; when this page is not visible the refresh waits
         // for OnActivation.
         if (code == NotificationCode.EOnSettingsTabChanged || code == NotificationCode.EOnUpdateTree)
         {
            if (_deviceVm.MainDialogVm.IsActiveView(this)) Update();
            else _isRefreshPending = true;
         }
      }

      /// <summary>
      /// Also enabled while already in Local mode so the same command can disconnect. A visible
      /// local ENI field must be filled before connecting.
      /// </summary>
      public bool CanLocalConnect
      {
         get
         {
            if (IsDisposing)
               return false;
            if (LinkLayers == null || LinkLayers.Count < 1)
               return false;
            if (NetworkAdapters == null || NetworkAdapters.Count < 1) return false;
            if (IsLocalEniFileVisible && string.IsNullOrEmpty(LocalEniFile)) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline || CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         }
      }

      public void LocalConnect()
      {
         // Any mode other than Local switches to Local, and Local switches back to Offline; the
         // CurrentMode setter persists the mode before the rest runs.
         CurrentMode = CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal
            ? EcDeviceCfgSettings.MasterMode.ELocal : EcDeviceCfgSettings.MasterMode.EOffline;
         _deviceVm.SetToOperational = -1;

         // if offline import xml file immediately to Device
         if ( ViewModelSettings.UseEcInspectorMode 
            && CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal 
            && !string.IsNullOrEmpty(LocalEniFile))
         {
            _deviceVm.Device.ImportEni(LocalEniFile); // the core keeps no link to the imported file
         }

         // Recomputing all five flags keeps them consistent with CurrentMode; setters whose value
         // is unchanged do nothing.
         IsLocalConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         IsRemoteConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         IsSimulatorConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         IsCaptureFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         IsPcapFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;
         // A pending welcome page request becomes a bus scan after connecting or disconnecting.
         if (DeviceWelcomePageMode != EWelcomePageMode.EOff) CheckWelcomePageMode(EWelcomePageMode.EScanBus);
      }

      private bool CanSimulatorConnect
      {
         get
         {
            if (IsDisposing)
               return false;
            // Simulator units also need simulator support from the link layer library.
            if (Device.IsLinkedSimulatorUnit || Device.IsStandaloneSimulatorUnit)
            {
               if (!EcLinkLayerSimulator.IsSimulatorSupported()) return false;
            }
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline || CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         }
      }

      public void SimulatorConnect()
      {
         CurrentMode = CurrentMode != EcDeviceCfgSettings.MasterMode.ESimulator
            ? EcDeviceCfgSettings.MasterMode.ESimulator : EcDeviceCfgSettings.MasterMode.EOffline;
         _deviceVm.SetToOperational = -1;

         IsLocalConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         IsRemoteConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         IsSimulatorConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         IsCaptureFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         IsPcapFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;

         // Entering simulator mode without a linked simulator unit asks whether to add one. Any
         // answer except Yes calls SimulatorConnect again, which toggles back to Offline; that
         // inner call skips this prompt because the flag is then false, and it handles the welcome
         // page request, so the outer check below then finds EOff.
         if (!_deviceVm.HasLinkedSimulatorUnit && IsSimulatorConnected)
         {
            if (ServiceLocator.Resolve<IDialogService>().ShowMessageBox(_mainDialogVm, LangMan[5665].Text, EcDefaultSettings.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Information) ==
                MessageBoxResult.Yes)
            {
               _deviceVm.AddLinkedEcSimulatorUnit();
            }
            else
            {
               // user doesn'T want to create a simulator unit now - revert to mailbox server mode
               SimulatorConnect();
            }
         }

         if (DeviceWelcomePageMode != EWelcomePageMode.EOff) CheckWelcomePageMode(EWelcomePageMode.EOfflineConfiguration);
      }

      private bool CanRemoteConnect
      {
         get
         {
            if (IsDisposing)
               return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline || CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         }
      }

      public void RemoteConnect()
      {
         CurrentMode = CurrentMode != EcDeviceCfgSettings.MasterMode.ERemote
            ? EcDeviceCfgSettings.MasterMode.ERemote : EcDeviceCfgSettings.MasterMode.EOffline;
         _deviceVm.SetToOperational = -1;

         IsLocalConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         IsRemoteConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         IsSimulatorConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         IsCaptureFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         IsPcapFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;
         // Coming from the remote configuration welcome page leads to a bus scan; any other active
         // welcome mode switches to diagnosis.
         if (DeviceWelcomePageMode != EWelcomePageMode.EOff)
            CheckWelcomePageMode(DeviceWelcomePageMode == EWelcomePageMode.ERemoteConfiguration
                                    ? EWelcomePageMode.EScanBus
                                    : EWelcomePageMode.ESwitchToDiagMode);
      }

      private bool CanCaptureFileConnect
      {
         get
         {
            if (IsDisposing)
               return false;
            // Capture mode needs a chosen file.
            if (string.IsNullOrEmpty(CaptureFile)) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline || CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         }
      }

      public void CaptureFileConnect()
      {
         CurrentMode = CurrentMode != EcDeviceCfgSettings.MasterMode.ECaptureFile
            ? EcDeviceCfgSettings.MasterMode.ECaptureFile : EcDeviceCfgSettings.MasterMode.EOffline;
         _deviceVm.SetToOperational = -1;

         IsLocalConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         IsRemoteConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         IsSimulatorConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         IsCaptureFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         IsPcapFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;
         if (DeviceWelcomePageMode != EWelcomePageMode.EOff) CheckWelcomePageMode(EWelcomePageMode.ESwitchToDiagMode);
      }

      private bool CanPcapFileConnect
      {
         get
         {
            if (IsDisposing)
               return false;
            // Pcap mode needs both a pcap file and a local ENI file.
            if (string.IsNullOrEmpty(PcapFile)) return false;
            if (string.IsNullOrEmpty(LocalEniFile)) return false;
            return CurrentMode == EcDeviceCfgSettings.MasterMode.EOffline || CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;
         }
      }

      public void PcapFileConnect()
      {
         CurrentMode = CurrentMode != EcDeviceCfgSettings.MasterMode.EPcapFile
            ? EcDeviceCfgSettings.MasterMode.EPcapFile : EcDeviceCfgSettings.MasterMode.EOffline;
         _deviceVm.SetToOperational = -1;

         IsLocalConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ELocal;
         IsRemoteConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ERemote;
         IsSimulatorConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator;
         IsCaptureFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.ECaptureFile;
         IsPcapFileConnected = CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile;

         // if offline import xml file immediately to Device
         if (ViewModelSettings.UseEcInspectorMode
             && CurrentMode == EcDeviceCfgSettings.MasterMode.EPcapFile
             && !string.IsNullOrEmpty(LocalEniFile))
         {
            _deviceVm.Device.ImportEni(LocalEniFile); // the core keeps no link to the imported file
         }

         if (DeviceWelcomePageMode != EWelcomePageMode.EOff) 
            CheckWelcomePageMode(EWelcomePageMode.ESwitchToDiagMode);
      }

      public bool CanBrowseLocalEniFile
      {
         get
         {
            if (IsDisposing)
               return false;
            return IsUseLocalEniFileEnabled;
         }
      }

      /// <summary>
      /// True when the parameter file does not exist or any of the four values differs from what
      /// ReadB0C2HParameterFile loaded. For example, a file ERTT of 0 is refused by the ERTT
      /// setter, leaving 500 against a previous 0, so this reports a change.
      /// </summary>
      public bool CommChanged
      {
         get { return !File.Exists(_mainDialogVm.ExportCommsOnExit) || _previousMasterCycleTime != MasterCycleTime || _previousERTT != ERTT || _previousCableRedundancy != SelectedCableRedundancy || _previousDCMFlag != SelectedDCMFlag; }
      }

      /// <summary>
      /// A cancelled dialog or empty file name leaves LocalEniFile unchanged; otherwise the setter
      /// persists the path.
      /// </summary>
      public void BrowseLocalEniFile()
      {
         IOpenFileDialog dialog = new OpenFileDialogViewModel();
         dialog.FileName = "";
         dialog.Title = LangMan[5615].Text;
         dialog.Filter = string.Format(LangMan[342].Text, "xml");
         dialog.Multiselect = false;
         if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_mainDialogVm, dialog))
         {
            if (!string.IsNullOrEmpty(dialog.FileName)) LocalEniFile = dialog.FileName;
         }
      }

      /// <summary>
      /// Browsing for capture or pcap files is allowed only in Offline mode.
      /// </summary>
      public bool CanBrowseCaptureFile
      {
         get
         {
            if (IsDisposing)
               return false;
            if (CurrentMode != EcDeviceCfgSettings.MasterMode.EOffline) return false;
            return true;
         }
      }

      public void BrowseCaptureFile()
      {
         IOpenFileDialog dialog = new OpenFileDialogViewModel();
         dialog.FileName = "";
         dialog.Title = LangMan[1073].Text;
         dialog.Filter = string.Format(LangMan[1074].Text, EcDefaultSettings.CaptureFileExtension);
         dialog.Multiselect = false;
         // Starts in the folder from the capture file settings.
         dialog.InitialDirectory = ViewModelSettings.CaptureFileSettings.Folder;
         if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_mainDialogVm, dialog))
         {
            if (!string.IsNullOrEmpty(dialog.FileName)) CaptureFile = dialog.FileName;
         }
      }

      public void BrowsePcapFile()
      {
         IOpenFileDialog dialog = new OpenFileDialogViewModel();
         dialog.FileName = "";
         dialog.Title = LangMan[1073].Text;
         // The language entry is a format string filled with both extensions.
         dialog.Filter = string.Format(LangMan[1082].Text, "pcap", "pcapng");
         dialog.Multiselect = false;
         dialog.InitialDirectory = ViewModelSettings.PcapFileSettings.Folder;
         if (ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(_mainDialogVm, dialog))
         {
            if (!string.IsNullOrEmpty(dialog.FileName)) PcapFile = dialog.FileName;
         }
      }

      /// <summary>
      /// Picks the installer by operating system bitness from the folder the IO manager reports;
      /// returns without notice when no folder is known or the file is missing.
      /// </summary>
      public void InstallNdis()
      {
         string ndisPath = EcAppInstance.GlobalIoManager.GetNdisPath();
         if (string.IsNullOrEmpty(ndisPath))
            return;

         string ndisInstaller = ndisPath + (Environment.Is64BitOperatingSystem ? @"\EcatNdisSetup-x86_64Bit.msi" : @"\EcatNdisSetup-x86_32Bit.msi");
         if (!File.Exists(ndisInstaller))
            return;

         Process.Start(ndisInstaller);
      }

      /// <summary>
      /// Re-reads the cycle settings from the device. In frequency mode the stored values are
      /// copied to locals first, because checking the frequency box persists the current fields
      /// through UpdateCycleTimeMode and would overwrite the stored values before they are read.
      /// </summary>
      private void Update()
      {
         if (_deviceVm.Device.SettingsData.Settings.CycleFrequency.HasValue)
         {
            var cycleTimeUs = _deviceVm.Device.SettingsData.Settings.CycleTimeUs;
            var cycleFrequency = _deviceVm.Device.SettingsData.Settings.CycleFrequency.Value;
            IsMasterFrequencyChecked = true;
            MasterCycleTime = cycleTimeUs;
            MasterFrequency = cycleFrequency;
         }
         else
         {
            MasterCycleTime = _deviceVm.Device.SettingsData.Settings.CycleTimeUs;
            // Here the cycle time is set first; checking the box afterwards persists it in
            // cycle-time mode.
            IsMasterCycleTimeChecked = true;
         }

         // SourceMacAddress has no backing field, so it is raised here to make bindings re-read it
         // from the settings.
         OnPropertyChanged("SourceMacAddress");
      }

      /// <summary>
      /// NetworkAddressChanged can be raised off the UI thread; the handler re-enters itself
      /// through the icon's dispatcher with Invoke, which waits until the UI thread has run it.
      /// Without an icon or dispatcher it runs on the calling thread.
      /// </summary>
      private void NetworkChangedCallback(object sender, EventArgs e)
      {
         // invoke callback via main thread
         if (_deviceVm != null && _deviceVm.Icon != null && _deviceVm.Icon.Dispatcher != null && !_deviceVm.Icon.Dispatcher.CheckAccess())
         {
            _deviceVm.Icon.Dispatcher.Invoke(new NetworkAddressChangedEventHandler(NetworkChangedCallback), sender, e);
            return;
         }

         UpdateNetworkAdapters();
      }

      /// <summary>
      /// The first call, while NetworkAdapters is still null, uses the device's current list as is;
      /// later calls first ask the device to refresh its list and stop when that returns false.
      /// </summary>
      public void UpdateNetworkAdapters()
      {
         if (Device == null) return;
         if (NetworkAdapters != null)
         {
            if (!Device.UpdateNetworkAdapterList()) return;
         }

         // Keeps the adapter already assigned to the device, matched by UsedName, falling back to
         // the device's first adapter, or an empty name when there is none.
         string selected = Device.AssignedNetworkAdapter != null ? Device.AssignedNetworkAdapter.UsedName : "";
         if (string.IsNullOrEmpty(selected)) selected = Device.NetworkAdapters.Count > 0 ? Device.NetworkAdapters[0].UsedName : "";
         // Fresh wrapper objects are built each time, so whenever an adapter exists the reference
         // comparison in the SelectedNetworkAdapter setter sees a new object and reassigns the
         // device's adapter even when the same one is kept.
         NetworkAdapters = new List<NetworkAdapterProperties>();
         foreach (var na in Device.NetworkAdapters)
         {
            var inf = new NetworkAdapterProperties
                         {
                            UsedName = na.UsedName,
                            Guid = na.Guid,
                            Description = na.Description,
                            NetworkAdapter = na.NetworkAdapter
                         };
            NetworkAdapters.Add(inf);
         }
         var selectedNetworkAdapter = NetworkAdapters.FirstOrDefault(n => n.UsedName.Equals(selected));
         // No match falls back to the first wrapper, or null for an empty list.
         if (selectedNetworkAdapter == null) selectedNetworkAdapter = NetworkAdapters.Count > 0 ? NetworkAdapters[0] : null;
         SelectedNetworkAdapter = selectedNetworkAdapter;
         OnPropertyChanged("NetworkAdapters");
         OnPropertyChanged("SortedNetworkAdapters");
         OnPropertyChanged("SelectedNetworkAdapter");
      }

      /// <summary>
      /// Called only from the constructor, and only in inspector mode.
      /// </summary>
      private void UpdateTapTypes()
      {
         if (Device == null)
            return;

         TapTypes = new List<string> { 
            "Generic", 
            "ET2000",
            "Kunbus",
            "Auto",
            "Port Mirror"
         };

         OnPropertyChanged("TapTypes");
      }

      /// <summary>
      /// Only a supported layer named Ndis is added, so the list holds zero or one entry.
      /// </summary>
      private void UpdateLinkLayers()
      {
         LinkLayers = new List<LinkLayer>();
         foreach (string name in EcLinkLayer.GetSupportedLinkLayers())
         {
            if (name == "Ndis")
            {
               LinkLayers.Add(new LinkLayer(name));
               break;
            }
         }

         LinkLayer ll = null;
         // Prefers the layer already named on the device; with no match the first entry is taken,
         // and with an empty list the selection becomes null, which also clears Device.LinkLayer.
         if (LinkLayers.Count > 0)
         {
            ll = LinkLayers[0];
            if (!string.IsNullOrEmpty(Device.LinkLayer))
            {
               var linkLayer = LinkLayers.FirstOrDefault(l => l.Name.Equals(Device.LinkLayer));
               if (linkLayer != null) ll = linkLayer;
            }
         }
         SelectedLinkLayer = ll;
      }

      /// <summary>
      /// Returns true only in Local, Remote or CaptureFile mode. Simulator mode shows a warning
      /// naming the device; Offline, Pcap and any other mode show an information message; both
      /// cases return false.
      /// </summary>
      public bool VerifyNetworkSelection()
      {
         if (CurrentMode != EcDeviceCfgSettings.MasterMode.ELocal && CurrentMode != EcDeviceCfgSettings.MasterMode.ERemote 
            && CurrentMode != EcDeviceCfgSettings.MasterMode.ECaptureFile)
         {
            var dlg = ServiceLocator.Resolve<IDialogService>();
            if (CurrentMode == EcDeviceCfgSettings.MasterMode.ESimulator)
               dlg.ShowMessageBox(_mainDialogVm, string.Format(LangMan[5668].Text, Device.Name),
                                        EcDefaultSettings.ProductName, MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
            else
               dlg.ShowMessageBox(_mainDialogVm, string.Format(LangMan[327].Text, _deviceVm.DeviceName),
                                        EcDefaultSettings.ProductName, MessageBoxButton.OK,
                                        MessageBoxImage.Information);
            return false;
         }

         return true;
      }

      /// <summary>
      /// EOfflineConfiguration appends, EScanBus scans and ESwitchToDiagMode switches the main
      /// dialog to diagnosis; each then resets the mode to EOff so the later checks skip. Any other
      /// mode stays stored unchanged.
      /// </summary>
      public void CheckWelcomePageMode(EWelcomePageMode mode)
      {
         DeviceWelcomePageMode = mode;
         if (DeviceWelcomePageMode == EWelcomePageMode.EOfflineConfiguration)
         {
            _deviceVm.Append();
            DeviceWelcomePageMode = EWelcomePageMode.EOff;
         } 
         if (DeviceWelcomePageMode == EWelcomePageMode.EScanBus)
         {
            _deviceVm.Scan();
            DeviceWelcomePageMode = EWelcomePageMode.EOff;
         }
         if (DeviceWelcomePageMode == EWelcomePageMode.ESwitchToDiagMode)
         {
            _mainDialogVm.SetMode(OperationMode.EDiagnose);
            DeviceWelcomePageMode = EWelcomePageMode.EOff;
         }
      }

      /// <summary>
      /// Persists the cycle settings. When the frequency check disagrees with whether the stored
      /// settings carry a frequency, the mode is switching, so each cyclic task's own cycle time
      /// and frequency are cleared first.
      /// </summary>
      private void UpdateCycleTimeMode()
      {
         if ((Device.SettingsData.Settings.CycleFrequency != null && !_isMasterFrequencyChecked) ||
             (Device.SettingsData.Settings.CycleFrequency == null && _isMasterFrequencyChecked))
         {
            foreach (EcDeviceCfgSettings.CyclicTask task in Device.SettingsData.Settings.CyclicTasks)
            {
               task.CycleTime = null;
               task.CycleFrequency = null;
            }
         }

         if (_isMasterFrequencyChecked)
         {
            // Frequency mode stores both values; cycle-time mode stores the time and nulls the
            // frequency, which is what the constructor and Update test to pick the mode.
            Device.SettingsData.Settings.CycleTimeUs = _masterCycleTime;
            Device.SettingsData.Settings.CycleFrequency = _masterFrequency;
         }
         else
         {
            Device.SettingsData.Settings.CycleTimeUs = _masterCycleTime;
            Device.SettingsData.Settings.CycleFrequency = null;;
         }

         Device.SettingsData.Write(Device.SettingsData.Settings);
      }

      /// <summary>
      /// Estimates minimum ERTT and cycle time from process data size and slave count, and logs a
      /// warning for each configured value below its estimate.
      /// </summary>
      public void CalcValue()
      {
         uint pdoSize = 0;
         // pdoSize ends as the EthernetSize of the last cyclic task with a matching TaskId in
         // SettingsData2; with no match it stays 0.
         foreach (EcDeviceCfgSettings.CyclicTask task in Device.SettingsData.Settings.CyclicTasks)
         {
            var t = Device.ProcessImage.GetDevice().SettingsData2.Settings.CyclicTasks.FirstOrDefault(c => c.TaskId == task.TaskId);
            if (t != null)
            {
               pdoSize = t.EthernetSize;
            }
         }
         uint slaveCnt = (uint)Device.Slaves.Count;
         if (Port1ECAT == SelectedCableRedundancy)
         {
            if (ViewModelSettings.MainDeviceInfo is MXFECInfo)
            {
               // The uint cast truncates. With pdoSize 100 and 10 slaves this gives 10.3 + 17.5 +
               // 35 = 62.8, so 62, and 21.2 + 18.6 + 175 = 214.8, so 214.
               _erttCalculated = (uint)((0.103 * pdoSize) + 1.75 * slaveCnt + 35);
               _cycleTimeCalculated = (uint)((0.212 * pdoSize) + 1.86 * slaveCnt + 175);
            }
            else
            {
               // Same inputs here: (8.1 + 40 + 7.5) * 1.5 = 83.4, so 83, and (16.4 + 116 + 139.5)
               // * 1.5 = 407.85, so 407.
               _erttCalculated = (uint)((0.081 * pdoSize + 4 * slaveCnt + 7.5) * 1.5);
               _cycleTimeCalculated = (uint)((0.164 * pdoSize + 11.6 * slaveCnt + 139.5) * 1.5);
            }
         }
         else if (Port1ECATPort2Redundancy == SelectedCableRedundancy)
         {
            // With 100 and 10 this gives (8.1 + 5 + 7.5) * 1.5 = 30.9, so 30, and (19.6 + 31 +
            // 187.5) * 1.5 = 357.15, so 357. Any other redundancy value keeps the previous
            // estimates.
            _erttCalculated = (uint)((0.081 * pdoSize + 0.5 * slaveCnt + 7.5) * 1.5);
            _cycleTimeCalculated = (uint)((0.196 * pdoSize + 3.1 * slaveCnt + 187.5) * 1.5);
         }

         // Warnings only; the configured values are left unchanged.
         if (_masterCycleTime < _cycleTimeCalculated)
            LogManager.GlobalLogger.LogWarn(string.Format(LangMan[301301].Text, LangMan[1002].Text, _masterCycleTime, LangMan[101202].Text, _cycleTimeCalculated));
         if (_ertt < _erttCalculated)
            LogManager.GlobalLogger.LogWarn(string.Format(LangMan[301301].Text, LangMan[101204].Text, _ertt, LangMan[101201].Text, _erttCalculated));

         // The estimates have no setters, so bindings learn of new values only through these
         // notifications.
         OnPropertyChanged("CycleTimeCalculated");
         OnPropertyChanged("ERTTCalculated");
      }

      /// <summary>
      /// Reads the 16-byte file: two 6-byte little-endian values scaled by 1000 (master cycle time,
      /// then ERTT) and two 2-byte values (cable redundancy, DCM flag). A missing file keeps the
      /// defaults and returns true; any exception returns false. A short file raises no error; its
      /// unread bytes stay zero.
      /// </summary>
      private bool ReadB0C2HParameterFile()
      {
         try
         {
            if(!File.Exists(_mainDialogVm.ExportCommsOnExit))
               return true;

            using (FileStream fs = new FileStream(_mainDialogVm.ExportCommsOnExit, FileMode.Open, FileAccess.Read))
            {
               int readBytes = 0;

               byte[] masterCycletime = new byte[6];
               readBytes += fs.Read(masterCycletime, 0, masterCycletime.Length);
               UInt64 tmpValue1 = 0;
               for (int i = 0; i < masterCycletime.Length; i++)
               {
                  // Each byte is widened before shifting, so all six bytes assemble as intended.
                  UInt64 shift = (UInt64)masterCycletime[i] << (8 * i);
                  tmpValue1 |= shift;
               }
               // Dividing by 1000 undoes the writer's scaling, e.g. a stored 1000000 becomes 1000.
               // The cycle time is only kept for CommChanged and is not applied to
               // MasterCycleTime.
               _previousMasterCycleTime = (uint)(tmpValue1 / 1000);

               byte[] erttValue = new byte[6];
               readBytes += fs.Read(erttValue, 0, erttValue.Length);
               UInt64 tmpValue2 = 0;
               for (int i = 0; i < erttValue.Length; i++)
               {
                  UInt64 shift = Convert.ToUInt64(erttValue[i] << (8 * i));
                  tmpValue2 |= shift;
               }
               _previousERTT = (uint)(tmpValue2 / 1000);
               // Unlike the cycle time, ERTT is applied, subject to the setter's 1 to 16000 range.
               ERTT = _previousERTT;

               byte[] cableRed = new byte[2];
               readBytes += fs.Read(cableRed, 0, cableRed.Length);
               _previousCableRedundancy = BitConverter.ToUInt16(cableRed, 0);
               // Any 16-bit value is accepted here, including ones not in CableRedundancyList.
               SelectedCableRedundancy = _previousCableRedundancy;

               byte[] dcmFlag = new byte[2];
               readBytes += fs.Read(dcmFlag, 0, dcmFlag.Length);
               _previousDCMFlag = BitConverter.ToUInt16(dcmFlag, 0);
               SelectedDCMFlag = _previousDCMFlag;
            }
         }
         catch (Exception)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Writes the layout ReadB0C2HParameterFile reads, truncating any existing file first;
      /// returns false on any exception.
      /// </summary>
      public bool WriteB0C2HParameterFile()
      {
         try
         {
            using (FileStream fs = new FileStream(_mainDialogVm.ExportCommsOnExit, FileMode.OpenOrCreate, FileAccess.Write))
            {
               fs.SetLength(0);

               // Only the low six of the eight bytes are written, which hold the scaled value on a
               // little-endian machine; e.g. 1000 is stored as 1000000 in six bytes.
               var masterCycleTime = BitConverter.GetBytes((UInt64)(MasterCycleTime * 1000));
               fs.Write(masterCycleTime, 0, masterCycleTime.Length - 2);

               var erttValue = BitConverter.GetBytes((UInt64)(ERTT * 1000));
               fs.Write(erttValue, 0, erttValue.Length - 2);

               // The uint values give four bytes each; only the first two are written, matching
               // the two-byte fields the reader expects.
               var cableRedundancy = BitConverter.GetBytes(SelectedCableRedundancy);
               fs.Write(cableRedundancy, 0, 2);

               var dcmFlag = BitConverter.GetBytes(SelectedDCMFlag);
               fs.Write(dcmFlag, 0, 2);
            }
         }
         catch (Exception)
         {
            return false;
         }
         return true;
      }
      #endregion
      #region Types

      /// <summary>
      /// The hidden Name returns the ToString text, so sorting and display use the same label.
      /// </summary>
      public class NetworkAdapterProperties : EcDevice.NetworkAdapterInterface
      {
         public new string Name { get { return ToString(); } }
         public override string ToString()
         {
            // Prefers the live adapter's name and description, falling back to the stored UsedName
            // and Description, formatted as name ( description ).
            return NetworkAdapter != null ? NetworkAdapter.Name + " ( " + NetworkAdapter.Description + " )" : UsedName + " ( " + Description + " )";
         }
      }

      /// <summary>
      /// Immutable wrapper around a link layer name; selection matches on name equality.
      /// </summary>
      public class LinkLayer
      {
         public string Name { get; private set; }
         public LinkLayer(string name)
         {
            Name = name;
         }
      }

      /// <summary> ViewModel representing a ComboBox with its text and value </summary>
      public sealed class ComboBoxViewModel
      {
         #region Construction / Destruction
         public ComboBoxViewModel(uint value, string display)
         {
            Value = value;
            Display = display;
         }
         #endregion

         #region Properties
         /// <summary> Value property </summary>
         public uint Value { get; private set; }

         /// <summary> Text that should be displayed </summary>
         public string Display { get; private set; }
         #endregion
      }

      /// <summary>
      /// Values are explicit; CheckWelcomePageMode acts only on EOfflineConfiguration, EScanBus and
      /// ESwitchToDiagMode, and RemoteConnect tests for ERemoteConfiguration.
      /// </summary>
      public enum EWelcomePageMode
      {
         EOff = 0,
         EOfflineConfiguration = 1,
         EOnlineConfiguration = 2,
         ERemoteConfiguration = 3,
         ERemoteDiagnosis = 4,
         EOfflineDiagnosis = 5,
         EScanBus = 6,
         ESwitchToDiagMode = 7,
         EOfflineConfigurationSimulator = 8,
         EOfflinePcap = 9
      }
      #endregion
   }
}
