/*
 * Backs a tab that links IO-Link device description files to the ports of a gateway slave, working
 * through the gateway's object dictionary entries and the slave's PDO configuration. Loading a
 * file or clearing a port first empties that port's PDO mappings, then rewrites the port's
 * dictionary entry and writes the whole entry list back to the gateway. Update reads the stored
 * file names for up to eight ports into the DeviceDescription properties. The _isRefreshPending
 * flag defers reloading: activation reloads only when the flag is set, and notifications reload at
 * once only if this tab is the active view, otherwise they set the flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SeldaLor;
using EcEniEngine;
using EcViewModel.DialogService;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    public class CfgIoLinkTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Per-port file names shown in the tab, filled by Update from sub-entry 5 of entries
        /// 0x8000 to 0x8070.
        /// </summary>
        private string _deviceDescription1;
        private string _deviceDescription2;
        private string _deviceDescription3;
        private string _deviceDescription4;
        private string _deviceDescription5;
        private string _deviceDescription6;
        private string _deviceDescription7;
        private string _deviceDescription8;

        private readonly SlaveViewModel _svm;
        private readonly EcSlave _slave;
        private ICommand _addIoddCommand;
        private RelayCommand _clearCommand;
        /// <summary>
        /// True when the shown values may be stale; set by the constructor, by OnRefresh and by
        /// notifications arriving while the tab is not the active view, and cleared just before
        /// Update runs.
        /// </summary>
        private bool _isRefreshPending;

        public CfgIoLinkTabViewModel(SlaveViewModel svm)
        {
            _svm = svm;
            _slave = svm.Slave;
            // Starts pending so that the first activation loads the values from the gateway.
            _isRefreshPending = true;
        }
			
        /// <summary>
        /// Each setter raises the change notification only when the value differs, so Update
        /// assigning an unchanged name causes no UI update.
        /// </summary>
        public string DeviceDescription1
        {
            get { return _deviceDescription1; }
            set
            {
                if (_deviceDescription1 != value)
                {
                    _deviceDescription1 = value;
                    OnPropertyChanged("DeviceDescription1");
                }
            }
        }

        public string DeviceDescription2
        {
            get { return _deviceDescription2; }
            set
            {
                if (_deviceDescription2 != value)
                {
                    _deviceDescription2 = value;
                    OnPropertyChanged("DeviceDescription2");
                }
            }
        }

        public string DeviceDescription3
        {
            get { return _deviceDescription3; }
            set
            {
                if (_deviceDescription3 != value)
                {
                    _deviceDescription3 = value;
                    OnPropertyChanged("DeviceDescription3");
                }
            }
        }

        public string DeviceDescription4
        {
            get { return _deviceDescription4; }
            set
            {
                if (_deviceDescription4 != value)
                {
                    _deviceDescription4 = value;
                    OnPropertyChanged("DeviceDescription4");
                }
            }
        }

        public string DeviceDescription5
        {
            get { return _deviceDescription5; }
            set
            {
                if (_deviceDescription5 != value)
                {
                    _deviceDescription5 = value;
                    OnPropertyChanged("DeviceDescription5");
                }
            }
        }

        public string DeviceDescription6
        {
            get { return _deviceDescription6; }
            set
            {
                if (_deviceDescription6 != value)
                {
                    _deviceDescription6 = value;
                    OnPropertyChanged("DeviceDescription6");
                }
            }
        }

        public string DeviceDescription7
        {
            get { return _deviceDescription7; }
            set
            {
                if (_deviceDescription7 != value)
                {
                    _deviceDescription7 = value;
                    OnPropertyChanged("DeviceDescription7");
                }
            }
        }

        public string DeviceDescription8
        {
            get { return _deviceDescription8; }
            set
            {
                if (_deviceDescription8 != value)
                {
                    _deviceDescription8 = value;
                    OnPropertyChanged("DeviceDescription8");
                }
            }
        }

        /// <summary>
        /// Decided only by the prefix of the slave's type string; any other type gives false.
        /// </summary>
        public bool EightPortMode
        {
            get
            {
                if (_slave.Type.StartsWith("EP6228") || _slave.Type.StartsWith("EPP6228"))
                    return true;
                return false;
            }
        }
        public ICommand AddIoddCommand
        {
            get
            {
                // Created on first access and cached; the binding parameter goes through
                // Convert.ToInt16, so a parameter of "3" selects port 3, while a non-numeric
                // parameter throws in Convert.
                return _addIoddCommand ?? (_addIoddCommand = new RelayCommand(param =>
                {
                    AddIodd(Convert.ToInt16(param));
                }));
            }
        }
        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ?? (_clearCommand = new RelayCommand(param =>
                {
                    ClearPort(Convert.ToInt16(param));
                }));
            }
        }
        /// <summary>
        /// Port numbers are 1-based here and in every helper, which subtract 1 before computing
        /// object indices.
        /// </summary>
        public void AddIodd(int portNr)
        {
            IOpenFileDialog dlgVm = new OpenFileDialogViewModel();
            dlgVm.FileName = "";
            dlgVm.Title = LangMan[6203].Text;
            dlgVm.Filter = LangMan[6202].Text;
            dlgVm.Multiselect = false;
            IDialogService ds = ServiceLocator.Resolve<IDialogService>();
            if (ds.ShowOpenFileDialog(_svm.MainDialogVm, dlgVm))
            {
                // The file is checked before anything is changed, so cancelling the dialog or
                // picking an invalid file leaves the mappings and the dictionary as they were.
                if (dlgVm.FileName == null)
                    return;
                string path = dlgVm.FileName;

                // An invalid file only shows a message; neither the port's mappings nor the object
                // dictionary are changed.
                if (EcIoddFile.IsValid(path) == false)
                {
                    ds.ShowMessageBox(_svm.MainDialogVm, LangMan[6215].Text, EcDefaultSettings.ProductName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // The port's PDO mappings are emptied before the new file is stored in the
                // dictionary, the same order ClearPort uses.
                ClearPdoEntries(portNr);
                SetIoddPath(portNr, path);
            }
        }
        public void ClearPort(int portNr)
        {
            ClearPdoEntries(portNr);
            ClearIoddPath(portNr);
        }

        public override void OnActivation()
        {
            OnActivationInternal();
        }

        public override void OnRefresh()
        {
            // Sets the flag first so that OnActivationInternal reloads even if nothing else marked
            // the data stale.
            _isRefreshPending = true;
            OnActivationInternal();
        }

        private void OnActivationInternal()
        {
            // The flag is cleared before Update runs, so if Update returns early because
            // ReadOdEntries gave null, later activations do not reload until something sets the
            // flag again.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnGenericDeviceNotification(NotificationCode code, Object data, String msg)
        {
            switch (code)
            {
                // Only these two codes trigger a reload; all other notification codes are ignored.
                case NotificationCode.ESlaveStateChanged:
                case NotificationCode.EConnected:
                    // A reload happens now only if this tab is the active view; otherwise it waits
                    // for the next activation.
                    if (_svm != null && _svm.MainDialogVm != null && _svm.MainDialogVm.IsActiveView(this))
                        Update();
                    else
                        _isRefreshPending = true;
                    break;
            }

        }
        /// <summary>
        /// Reads the full entry list, edits it in place and writes the whole list back after each
        /// changed entry, so up to three writes happen. Port 3 maps to index 0x8000 + 2 * 0x10 =
        /// 0x8020. Sub-entries 0, 3 and 5 become empty and 1, 2 and 4 become "0", which requires at
        /// least six sub-entries.
        /// </summary>
        private void ClearIoddPath(int port)
        {
            List<EcEniGatewayDevice.OdEntry> odEntries = ((EcGatewayDevice)_svm.Slave.Gateway).ReadOdEntries();
            if (odEntries == null)
                return;

            EcEniGatewayDevice.OdEntry odEntry = odEntries.FirstOrDefault(e => e.Index == (0x8000 + (port - 1) * 0x10));
            if (odEntry != null)
            {
                odEntry.SubEntries[0].Value = "";
                odEntry.SubEntries[1].Value = "0";
                odEntry.SubEntries[2].Value = "0";
                odEntry.SubEntries[3].Value = "";
                odEntry.SubEntries[4].Value = "0";
                odEntry.SubEntries[5].Value = "";
                ((EcGatewayDevice)_svm.Slave.Gateway).WriteOdEntries(odEntries, false);
            }

            //port
            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x2);
            if (odEntry != null)
            {
                // Entry 0x2 gets the port number as a decimal string, the same as when a file is
                // set.
                odEntry.SubEntries[0].Value = port.ToString();
                ((EcGatewayDevice)_svm.Slave.Gateway).WriteOdEntries(odEntries, false);
            }

            // Port offset
            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x1);
            // Entry 0x1 changes only when it holds exactly "0"; any other value is left as it is.
            if (odEntry != null && odEntry.SubEntries[0].Value == "0")
            {
                odEntry.SubEntries[0].Value = "1";
                ((EcGatewayDevice)_svm.Slave.Gateway).WriteOdEntries(odEntries, false);
            }
        }
        /// <summary>
        /// Takes the same steps as ClearIoddPath, but it stores the whole file content, converted
        /// by EcTypeConverter, in sub-entry 0, the port number in sub-entry 4 and the bare file
        /// name in sub-entry 5, which is what Update later shows. Sub-entries 1 to 3 are not
        /// changed.
        /// </summary>
        private void SetIoddPath(int port, string xmlPath)
        {
            List<EcEniGatewayDevice.OdEntry> odEntries = ((EcGatewayDevice)_svm.Slave.Gateway).ReadOdEntries();
            if (odEntries == null)
                return;

            EcEniGatewayDevice.OdEntry odEntry = odEntries.FirstOrDefault(e => e.Index == (0x8000 + (port - 1) * 0x10));
            if (odEntry != null)
            {
                string fileName = Path.GetFileName(xmlPath);
                // The file is read here, after IsValid has passed; a read failure throws out of
                // AddIodd after the PDO mappings have already been cleared.
                string s = EcTypeConverter.ConvertByteArrayToString(File.ReadAllBytes(xmlPath));

                odEntry.SubEntries[0].Value = s;
                odEntry.SubEntries[4].Value = port.ToString();
                odEntry.SubEntries[5].Value = fileName;
                ((EcGatewayDevice)_svm.Slave.Gateway).WriteOdEntries(odEntries, false);
            }

            //port
            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x2);
            if (odEntry != null)
            { 
                odEntry.SubEntries[0].Value = port.ToString();
                ((EcGatewayDevice)_svm.Slave.Gateway).WriteOdEntries(odEntries, false);
            }

            // Port offset
            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x1);
            if (odEntry != null && odEntry.SubEntries[0].Value == "0")
            {
                odEntry.SubEntries[0].Value = "1";
                ((EcGatewayDevice)_svm.Slave.Gateway).WriteOdEntries(odEntries, false);
            }
        }

        /// <summary>
        /// Uses fixed indices 0x8000 to 0x8070 in steps of 0x10 for ports 1 to 8, whatever the
        /// value of EightPortMode. An entry that is missing leaves the previous property value in
        /// place, and a null list leaves all eight unchanged.
        /// </summary>
        public void Update()
        {
            List<EcEniGatewayDevice.OdEntry> odEntries = ((EcGatewayDevice)_svm.Slave.Gateway).ReadOdEntries();
            if (odEntries == null)
                return;

            EcEniGatewayDevice.OdEntry odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8000);
            if (odEntry != null)
                DeviceDescription1 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8010);
            if (odEntry != null)
                DeviceDescription2 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8020);
            if (odEntry != null)
                DeviceDescription3 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8030);
            if (odEntry != null)
                DeviceDescription4 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8040);
            if (odEntry != null)
                DeviceDescription5 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8050);
            if (odEntry != null)
                DeviceDescription6 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8060);
            if (odEntry != null)
                DeviceDescription7 = odEntry.SubEntries[5].Value;

            odEntry = odEntries.FirstOrDefault(e => e.Index == 0x8070);
            if (odEntry != null)
                DeviceDescription8 = odEntry.SubEntries[5].Value;
        }
        /// <summary>
        /// Port n uses the mapping objects 0x1A00 + (n - 1) and 0x1600 + (n - 1), so port 2 gives
        /// 0x1A01 and 0x1601. A mapping object that is missing is skipped.
        /// </summary>
        public void ClearPdoEntries(int portNr)
        {
            EcSlaveCfgPdo.Pdo pdo = _svm.Slave.PdosData.Pdos.FirstOrDefault(p => p.Index == 0x1A00 + (portNr - 1));
            if (pdo != null)
            {
                // The entries are copied into a new list and the copy is cleared, so Write
                // receives an empty entry list together with a null index list.
                List<EcSlaveCfgPdo.PdoEntry> pdoEntries = pdo.PdoEntries.ToList();
                pdoEntries.Clear();
                _svm.Slave.PdosData.Write(pdo, (List<uint>)null, pdoEntries, false);
            }

            pdo = _svm.Slave.PdosData.Pdos.FirstOrDefault(p => p.Index == 0x1600 + (portNr - 1));
            if (pdo != null)
            {
                List<EcSlaveCfgPdo.PdoEntry> pdoEntries = pdo.PdoEntries.ToList();
                pdoEntries.Clear();
                _svm.Slave.PdosData.Write(pdo, (List<uint>)null, pdoEntries, false);
            }
        }
    }
}
