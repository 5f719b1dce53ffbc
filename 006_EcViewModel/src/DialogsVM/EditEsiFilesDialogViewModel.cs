using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EcEniEngine;
using EcResources.Logger;
using EcViewModel.DialogService;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lists the ESI files of the ESI folder, adds files to it and removes them; the cache is
    /// rebuilt after each change. UpdatedEsiFiles names the added files that replaced a file of the
    /// same name, so slaves described by them can be reloaded.
    /// </summary>
    public class EditEsiFilesDialogViewModel : DialogViewModelBase
    {
        private readonly EcEsiManager _esiManager;
        private readonly MainDialogViewModel _mainDialogVm;
        private List<EsiFileItem> _esiFiles;
        private EsiFileItem _selectedEsiFile;
        private RelayCommand _addCommand;
        private RelayCommand _removeCommand;

        /// <summary>
        /// A file of the ESI folder.
        /// </summary>
        public class EsiFileItem
        {
            public string Name { get; set; }
            public string FullName { get; set; }
        }

        public EditEsiFilesDialogViewModel(EcEsiManager esiManager, MainDialogViewModel mainDialogVm)
        {
            _esiManager = esiManager;
            _mainDialogVm = mainDialogVm;
            UpdatedEsiFiles = new List<string>();
            // The list is created before UpdateEsiFiles, so it exists for the whole life of the
            // dialog.
            UpdateEsiFiles();
        }

        /// <summary>
        /// File names (without folder) of the added files that replaced an existing one.
        /// </summary>
        public List<string> UpdatedEsiFiles { get; private set; }

        public List<EsiFileItem> EsiFiles
        {
            get { return _esiFiles; }
            private set
            {
                _esiFiles = value;
                OnPropertyChanged("EsiFiles");
            }
        }

        public EsiFileItem SelectedEsiFile
        {
            get { return _selectedEsiFile; }
            set
            {
                if (_selectedEsiFile == value)
                    return;
                _selectedEsiFile = value;
                OnPropertyChanged("SelectedEsiFile");
            }
        }

        public ICommand AddCommand
        {
            // Add needs the folder as its copy target. The folder is only known when the IO
            // manager is an EcEniFileIo.
            get { return _addCommand ?? (_addCommand = new RelayCommand(param => Add(), param => EsiFolder != null)); }
        }

        public ICommand RemoveCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(param => Remove(), param => SelectedEsiFile != null)); }
        }

        private static string EsiFolder
        {
            get
            {
                var fileIo = EcAppInstance.GlobalIoManager as EcEniFileIo;
                return fileIo != null ? fileIo.EsiPath : null;
            }
        }

        private void UpdateEsiFiles()
        {
            HashSet<string> esiSet = EcAppInstance.GlobalIoManager != null ? EcAppInstance.GlobalIoManager.GetEsiSet() : null;
            // With no IO manager or no set, the list is empty. Relative entries are combined with
            // the folder when it is known; rooted ones are kept. The list is sorted by file name.
            EsiFiles = (esiSet ?? new HashSet<string>())
                .Select(f => new EsiFileItem { Name = Path.GetFileName(f), FullName = Path.IsPathRooted(f) || EsiFolder == null ? f : Path.Combine(EsiFolder, f) })
                .OrderBy(f => f.Name)
                .ToList();
        }

        private void Add()
        {
            var dialogService = ServiceLocator.Resolve<IDialogService>();
            var openFileDialog = new OpenFileDialogViewModel { Filter = "*.xml|*.xml", Multiselect = true };
            if (!dialogService.ShowOpenFileDialog(this, openFileDialog))
                return;

            bool changed = false;
            // When no multi-selection is reported, the single FileName is used.
            foreach (string file in openFileDialog.FileNames ?? new[] { openFileDialog.FileName })
            {
                string errorMessage;
                int line, pos;
                // An invalid file is reported with its line and position and then skipped. The
                // other files are still copied.
                if (!EcEsiManager.IsEsiFile(file, out errorMessage, out line, out pos))
                {
                    dialogService.ShowMessageBox(this, string.Format("{0} ({1}, {2}): {3}", file, line, pos, errorMessage), EcDefaultSettings.ProductName,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
                string name = Path.GetFileName(file);
                string target = Path.Combine(EsiFolder, name);
                try
                {
                    // This must be checked before copying, because the target always exists
                    // afterwards.
                    bool replaced = File.Exists(target);
                    File.Copy(file, target, true);
                    // Each name is listed once, even when it is added again.
                    if (replaced && !UpdatedEsiFiles.Contains(name))
                        UpdatedEsiFiles.Add(name);
                    // Only a successful copy counts. A failed copy is logged and the loop
                    // continues with the next file.
                    changed = true;
                }
                catch (Exception e)
                {
                    LogManager.GlobalLogger.LogException("EditEsiFilesDialogViewModel.Add('" + file + "')", e);
                }
            }
            // The cache is rebuilt once after all files, and only if at least one was copied.
            if (changed)
                RebuildCache();
        }

        private void Remove()
        {
            try
            {
                File.Delete(SelectedEsiFile.FullName);
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException("EditEsiFilesDialogViewModel.Remove('" + SelectedEsiFile.FullName + "')", e);
                // On failure, neither the cache nor the list is rebuilt.
                return;
            }
            RebuildCache();
        }

        private void RebuildCache()
        {
            string languageTag = _mainDialogVm.AppInstance.EniFile.LanguageTag;
            // The cache is built for the language of the current ENI file under a progress dialog.
            // The list is reread afterwards so added and removed files show.
            ProgressDialogViewModelHelper.Show(this, string.Empty, () => _esiManager.BuildCache(languageTag));
            UpdateEsiFiles();
        }
    }
}
