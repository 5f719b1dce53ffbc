using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the capture file settings: folder and file name parts, what is collected, and which
    /// notifications start an automatic capture.
    /// </summary>
    public class CaptureFileDialogViewModel : DialogViewModelBase
    {
        private string _folder;
        private RelayCommand _browseFolderCommand;

        public CaptureFileDialogViewModel(MainDialogViewModel mainDialogVm)
        {
            AutomaticNotifications = EcCaptureFile.Notifications.Select(name => new Notification { Name = name }).ToList();
        }

        /// <summary>
        /// A notification that can start an automatic capture.
        /// </summary>
        public class Notification
        {
            public string Name { get; set; }
            public bool IsSelected { get; set; }
        }

        public string Folder
        {
            get { return _folder; }
            set
            {
                if (_folder == value)
                    return;
                _folder = value;
                OnPropertyChanged("Folder");
            }
        }

        public string BaseFileName { get; set; }
        public bool AddDateToFileName { get; set; }
        public bool AddTimeToFileName { get; set; }
        public bool AddIpAddressToFileName { get; set; }
        public UInt16 AutomaticIntervalInMin { get; set; }
        public UInt16 AutomaticMaxCount { get; set; }
        public bool CollectProcessData { get; set; }

        /// <summary>
        /// False hides the settings that need ESI files (SDO info, EEPROM, ESC registers, CoE OD).
        /// </summary>
        public bool HasEsiFiles { get; set; }
        public bool UseSdoInfoService { get; set; }
        public UInt16 EepromSize { get; set; }
        public UInt16 EscRegisterSize { get; set; }

        /// <summary>
        /// 0: no slave, 1: all slaves ("*"), 2: the slaves listed in CollectCoeOdOfSlaves.
        /// </summary>
        public int CollectCoeOdOfSlavesSelectedMode { get; set; }
        public string CollectCoeOdOfSlaves { get; set; }
        public string CollectCoeOdObjects { get; set; }

        public List<Notification> AutomaticNotifications { get; private set; }

        public ICommand BrowseFolderCommand
        {
            get { return _browseFolderCommand ?? (_browseFolderCommand = new RelayCommand(param => Folder = FoeFileDialogViewModel.BrowseFolder(this, Folder))); }
        }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(Folder) && !string.IsNullOrEmpty(BaseFileName); }
        }
    }
}
