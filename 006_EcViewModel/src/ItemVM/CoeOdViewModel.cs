using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// The CoE object dictionary of a slave. Offline a value change becomes a CoE start-up command
    /// (offline OD editor); online values are read from and written to the slave. SdoInfo marks
    /// the variant that shows the dictionary as the slave reports it; the master's page (no slave)
    /// shows the master's own objects. Both are read when the page is shown with the device
    /// connected: each object with its description where the device description has one.
    /// </summary>
    public class CoeOdViewModel : ViewModelBase
    {
        private readonly MainDialogViewModel _mainDialogVm;
        private readonly DeviceViewModel _deviceVm;
        /// <summary>
        /// Only set when there is a slave, so the master page never edits offline.
        /// </summary>
        private readonly EcSlaveCfgCoe.OfflineOdEditor _offlineEditor;
        private EcSlaveCfgCoe.OdSubEntry _selectedSubEntry;
        /// <summary>
        /// Null means the offline entries are shown.
        /// </summary>
        private List<EcSlaveCfgCoe.OdEntry> _onlineEntries;
        private string _onlineValue;
        private bool _online;
        private RelayCommand _readCommand;
        private RelayCommand _writeCommand;
        private RelayCommand _deleteValueCommand;

        public CoeOdViewModel(MainDialogViewModel mainDialogVm, DeviceViewModel deviceVm, EcSlave slave = null)
        {
            _mainDialogVm = mainDialogVm;
            _deviceVm = deviceVm;
            Slave = slave;
            if (slave != null)
                _offlineEditor = new EcSlaveCfgCoe.OfflineOdEditor { Slave = slave };
        }

        public EcSlave Slave { get; private set; }

        public bool Online
        {
            get { return _online; }
            set
            {
                if (_online == value)
                    return;
                _online = value;
                OnPropertyChanged("Online");
            }
        }

        public bool SdoInfo { get; set; }

        public List<EcSlaveCfgCoe.OdEntry> Entries
        {
            get { return _onlineEntries ?? OfflineEntries; }
        }

        private List<EcSlaveCfgCoe.OdEntry> OfflineEntries
        {
            // Never null: a missing slave or missing CoE data gives an empty list.
            get { return Slave != null && Slave.CoeData != null ? Slave.CoeData.OdEntries : new List<EcSlaveCfgCoe.OdEntry>(); }
        }

        public EcSlaveCfgCoe.OdSubEntry SelectedSubEntry
        {
            get { return _selectedSubEntry; }
            set
            {
                if (_selectedSubEntry == value)
                    return;
                _selectedSubEntry = value;
                // A new selection drops the value read for the previous object, so it is not
                // written to the new one.
                OnlineValue = null;
                OnPropertyChanged("SelectedSubEntry");
                OnPropertyChanged("OfflineValue");
                OnPropertyChanged("IsOfflineModified");
            }
        }

        /// <summary>
        /// The value the start-up commands give the selected object, else its default.
        /// </summary>
        public string OfflineValue
        {
            get { return _offlineEditor != null && SelectedSubEntry != null ? _offlineEditor.ConvertCoeOdEntryToString(SelectedSubEntry) : null; }
            set
            {
                // Ignored online, on the master page, with nothing selected or for objects the
                // editor does not allow. The text passes through the byte-array string form before
                // it is written.
                if (Online || _offlineEditor == null || SelectedSubEntry == null || !_offlineEditor.IsEditable(SelectedSubEntry))
                    return;
                _offlineEditor.WriteValue(SelectedSubEntry, SelectedSubEntry.ByteArrayStringToValue(SelectedSubEntry.ValueToByteArrayString(value)));
                OnPropertyChanged("OfflineValue");
                OnPropertyChanged("IsOfflineModified");
            }
        }

        public bool IsOfflineModified
        {
            get { return _offlineEditor != null && SelectedSubEntry != null && _offlineEditor.ConvertCoeOdEntryToModified(SelectedSubEntry); }
        }

        /// <summary>
        /// The value last read from the slave, or the value to write.
        /// </summary>
        public string OnlineValue
        {
            get { return _onlineValue; }
            set
            {
                _onlineValue = value;
                OnPropertyChanged("OnlineValue");
            }
        }

        public ICommand ReadCommand
        {
            // Reading needs online mode, a selection and a connected device.
            get { return _readCommand ?? (_readCommand = new RelayCommand(param => Read(), param => CanAccessOnline)); }
        }

        public ICommand WriteCommand
        {
            // Writing is also barred in capture-file mode.
            get { return _writeCommand ?? (_writeCommand = new RelayCommand(param => Write(), param => CanAccessOnline && _deviceVm.IsNotCaptureFileMode)); }
        }

        /// <summary>
        /// Drops the start-up command that sets the selected object, so the default applies again.
        /// </summary>
        public ICommand DeleteValueCommand
        {
            // Only offline, and only when a start-up command sets the selected object.
            get { return _deleteValueCommand ?? (_deleteValueCommand = new RelayCommand(param => DeleteValue(), param => !Online && IsOfflineModified)); }
        }

        private bool CanAccessOnline
        {
            get { return Online && SelectedSubEntry != null && IsConnected; }
        }

        private bool IsConnected
        {
            // False while disposing, so commands and reads stop once disposing starts.
            get { return !IsDisposing && _deviceVm != null && _deviceVm.Device != null && _deviceVm.Device.IsConnected; }
        }

        private EcSlaveDiagCoe CreateDiagCoe()
        {
            // Without a slave the master's own dictionary is used.
            return Slave != null ? EcSlaveDiagCoe.Create(Slave) : EcSlaveDiagCoe.CreateForDevice(_deviceVm.Device);
        }

        /// <summary>
        /// The objects the slave (or the master) reports, or null when they cannot be read.
        /// </summary>
        private List<EcSlaveCfgCoe.OdEntry> ReadOnlineEntries()
        {
            EcSlaveDiagCoe diagCoe = CreateDiagCoe();
            if (diagCoe == null || !diagCoe.ReadOdEnties(false, false, false))
                return null;
            // Reported objects with a description take it; others get a bare entry named by the
            // four-digit hex index, e.g. 4096 becomes "1000".
            List<EcSlaveCfgCoe.OdEntry> described = OfflineEntries;
            return diagCoe.OdIndices.Select(index => described.FirstOrDefault(e => e.Index == index) ??
                new EcSlaveCfgCoe.OdEntry { Index = index, Name = index.ToString("X4") }).ToList();
        }

        private void Read()
        {
            byte[] data;
            // A failed read leaves OnlineValue unchanged and reports the error.
            if (CreateDiagCoe().Read(SelectedSubEntry.Parent.Index, SelectedSubEntry.SubIndex, SelectedSubEntry.BitSize, false, out data))
                OnlineValue = SelectedSubEntry.ValueToString(SelectedSubEntry.ByteArrayStringToValue(EcTypeConverter.ConvertByteArrayToString(data)));
            else
                _deviceVm.ShowMasterError(3671);
        }

        private void Write()
        {
            byte[] data = EcTypeConverter.ConvertStringToByteArray(SelectedSubEntry.ValueToByteArrayString(OnlineValue));
            // Text that cannot be converted writes nothing and reports nothing.
            if (data == null)
                return;
            if (!CreateDiagCoe().Write(SelectedSubEntry.Parent.Index, SelectedSubEntry.SubIndex, SelectedSubEntry.BitSize, false, data))
                _deviceVm.ShowMasterError(3670);
        }

        private void DeleteValue()
        {
            // The command's CanExecute ensures an offline editor and a selection here.
            _offlineEditor.DeleteInitCommand(SelectedSubEntry);
            OnPropertyChanged("OfflineValue");
            OnPropertyChanged("IsOfflineModified");
        }

        public override void OnActivation()
        {
            base.OnActivation();
            if (_offlineEditor != null)
                _offlineEditor.Reset();
            // Online entries are read only for SdoInfo or the master page, and only while
            // connected; otherwise, or when the read fails, the offline entries show.
            _onlineEntries = (SdoInfo || Slave == null) && IsConnected ? ReadOnlineEntries() : null;
            OnPropertyChanged("Entries");
        }

        public override void OnRefresh()
        {
            OnPropertyChanged(string.Empty);
        }

        public override void OnGenericDeviceNotification(NotificationCode code, object data, string msg)
        {
            if (code != NotificationCode.EOnCoeOdTabChanged && code != NotificationCode.EOnInitCmdTabChanged)
                return;
            // The editor is reset whether or not the page is shown; only the refresh waits for the
            // active view.
            if (_offlineEditor != null)
                _offlineEditor.Reset();
            if (_mainDialogVm != null && _mainDialogVm.IsActiveView(this))
                OnPropertyChanged(string.Empty);
        }
    }
}
