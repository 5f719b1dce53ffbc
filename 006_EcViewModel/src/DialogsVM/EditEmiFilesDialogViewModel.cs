using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using EcViewModel.DialogService;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the EMI files (master unit definitions): their settings group by group, the
    /// parameters of the parameters group, copies, imports, exports and deletions. OK writes the
    /// changed and new files and deletes the removed ones; read-only files are only shown.
    /// </summary>
    public class EditEmiFilesDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// AddParameter adds to this group only. A file without it gets no new parameter.
        /// </summary>
        private const string ParamsGroupName = "ParamsGrp";

        private readonly MainDialogViewModel _mainDialogVm;
        /// <summary>
        /// This maps each loaded file to the EMI it came from. Files missing here (copies and
        /// imports) are saved as new files on OK.
        /// </summary>
        private readonly Dictionary<EditEmiFilesDialogFile, EcEmi> _sources = new Dictionary<EditEmiFilesDialogFile, EcEmi>();
        /// <summary>
        /// Deletion is deferred until OK, so Cancel leaves the files on disk untouched.
        /// </summary>
        private readonly List<EcEmi> _deleted = new List<EcEmi>();
        private EditEmiFilesDialogFile _selectedFile;
        private EditEmiFilesDialogEntry _selectedEntry;
        private RelayCommand _copyFileCommand;
        private RelayCommand _deleteFileCommand;
        private RelayCommand _importFileCommand;
        private RelayCommand _exportFileCommand;
        private RelayCommand _addParameterCommand;
        private RelayCommand _removeParameterCommand;

        public EditEmiFilesDialogViewModel(MainDialogViewModel mainDialogVm)
        {
            _mainDialogVm = mainDialogVm;
            Files = new ObservableCollection<EditEmiFilesDialogFile>();
            foreach (EcEmi emi in mainDialogVm.AppInstance.EmiManager.Emis)
            {
                EditEmiFilesDialogFile file = EditEmiFilesDialogFile.Convert(emi);
                _sources.Add(file, emi);
                Files.Add(file);
            }
            SelectedFile = Files.FirstOrDefault();
        }

        public ObservableCollection<EditEmiFilesDialogFile> Files { get; private set; }

        public EditEmiFilesDialogFile SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                if (_selectedFile == value)
                    return;
                _selectedFile = value;
                OnPropertyChanged("SelectedFile");
                // The old entry belongs to the previous file's tree, so it is cleared.
                SelectedEntry = null;
            }
        }

        /// <summary>
        /// The entry selected in the tree of the selected file.
        /// </summary>
        public EditEmiFilesDialogEntry SelectedEntry
        {
            get { return _selectedEntry; }
            set
            {
                if (_selectedEntry == value)
                    return;
                _selectedEntry = value;
                OnPropertyChanged("SelectedEntry");
            }
        }

        public ICommand CopyFileCommand
        {
            get { return _copyFileCommand ?? (_copyFileCommand = new RelayCommand(param => CopyFile(), param => SelectedFile != null)); }
        }

        public ICommand DeleteFileCommand
        {
            get { return _deleteFileCommand ?? (_deleteFileCommand = new RelayCommand(param => DeleteFile(), param => SelectedFile != null && !SelectedFile.ReadOnly)); }
        }

        public ICommand ImportFileCommand
        {
            get { return _importFileCommand ?? (_importFileCommand = new RelayCommand(param => ImportFile())); }
        }

        public ICommand ExportFileCommand
        {
            get { return _exportFileCommand ?? (_exportFileCommand = new RelayCommand(param => ExportFile(), param => SelectedFile != null)); }
        }

        public ICommand AddParameterCommand
        {
            get { return _addParameterCommand ?? (_addParameterCommand = new RelayCommand(param => AddParameter(), param => SelectedFile != null && !SelectedFile.ReadOnly)); }
        }

        public ICommand RemoveParameterCommand
        {
            get
            {
                // This is enabled only for a parameter inside a changeable group of a writable
                // file. The Parent check here is what RemoveParameter relies on.
                return _removeParameterCommand ?? (_removeParameterCommand = new RelayCommand(param => RemoveParameter(),
                    param => SelectedEntry is EditEmiFilesDialogEntryParamGrp && SelectedEntry.Parent != null && SelectedEntry.Parent.GroupIsChangeable && !SelectedEntry.IsReadOnly));
            }
        }

        /// <summary>
        /// Name and description must be set and unique, as the EMI manager loads no duplicates.
        /// </summary>
        public override bool CanOk
        {
            get
            {
                // Comparison is case-sensitive. Two files named "A" give 1 distinct name for 2
                // files, which disables OK. "A" and "a" pass.
                return Files.All(f => !string.IsNullOrEmpty(f.Name) && !string.IsNullOrEmpty(f.Description)) &&
                       Files.Select(f => f.Name).Distinct().Count() == Files.Count &&
                       Files.Select(f => f.Description).Distinct().Count() == Files.Count;
            }
        }

        /// <summary>
        /// Deletes the removed files, writes changed files back to where they were loaded from and
        /// saves new ones, then reloads the EMI manager.
        /// </summary>
        protected override bool OnOk()
        {
            // Without an IO manager the deletions are skipped, but changed and new files are still
            // written.
            var fileIo = EcAppInstance.GlobalIoManager;
            foreach (EcEmi emi in _deleted)
            {
                // An EMI without a file name was never on disk, so there is nothing to delete.
                if (fileIo != null && !string.IsNullOrEmpty(emi.FileName))
                    fileIo.DeleteEmi(emi.FileName);
            }
            foreach (EditEmiFilesDialogFile file in Files.Where(f => !f.ReadOnly))
            {
                EcEmi emi = EditEmiFilesDialogFile.Convert(file);
                EcEmi source;
                if (_sources.TryGetValue(file, out source))
                {
                    // The source is passed through the same conversion round trip as the edited
                    // file. Fields the conversion drops therefore do not count as changes, and
                    // unchanged files are not rewritten.
                    if (EcEmi.BuildHash(emi) == EcEmi.BuildHash(EditEmiFilesDialogFile.Convert(EditEmiFilesDialogFile.Convert(source))))
                        continue;
                    // These source fields are assigned to the edited EMI before it is written.
                    emi.LanguageId = source.LanguageId;
                    emi.SortId = source.SortId;
                    emi.LinkedSimulator = source.LinkedSimulator;
                    // A changed file is written back to the path it was loaded from.
                    emi.Export(source.FileName);
                }
                else
                {
                    emi.Save();
                }
            }
            // Reloading makes the manager reflect the deleted and written files.
            _mainDialogVm.AppInstance.EmiManager.Load();
            return true;
        }

        private void CopyFile()
        {
            // A copy is always writable, even when its source is read-only. Name and description
            // are made unique so CanOk still holds.
            var copy = new EditEmiFilesDialogFile(SelectedFile) { ReadOnly = false };
            copy.Name = UniqueName(SelectedFile.Name, Files.Select(f => f.Name));
            copy.Description = UniqueName(SelectedFile.Description, Files.Select(f => f.Description));
            Files.Add(copy);
            SelectedFile = copy;
        }

        /// <summary>
        /// A free name is returned unchanged. Otherwise a counter from 2 is appended: "Emi", with
        /// "Emi" and "Emi (2)" taken, gives "Emi (3)".
        /// </summary>
        private static string UniqueName(string name, IEnumerable<string> existing)
        {
            var names = new HashSet<string>(existing);
            int i = 2;
            string candidate = name;
            while (names.Contains(candidate))
            {
                candidate = string.Format("{0} ({1})", name, i++);
            }
            return candidate;
        }

        private void DeleteFile()
        {
            EcEmi source;
            // Only loaded files are recorded for deletion. A copy or an import just leaves the
            // list.
            if (_sources.TryGetValue(SelectedFile, out source))
                _deleted.Add(source);
            Files.Remove(SelectedFile);
            // The selection moves to the first file, or to null when the list is empty.
            SelectedFile = Files.FirstOrDefault();
        }

        private void ImportFile()
        {
            var dialog = new OpenFileDialogViewModel { Filter = "*.xml|*.xml" };
            if (!ServiceLocator.Resolve<IDialogService>().ShowOpenFileDialog(this, dialog))
                return;
            var emi = new EcEmi();
            using (Stream stream = File.OpenRead(dialog.FileName))
            {
                // A file that fails to load is ignored without a message.
                if (!emi.Load(stream))
                    return;
            }
            EditEmiFilesDialogFile file = EditEmiFilesDialogFile.Convert(emi);
            // An imported file is writable, and its name and description are made unique so CanOk
            // still holds.
            file.ReadOnly = false;
            file.Name = UniqueName(file.Name, Files.Select(f => f.Name));
            file.Description = UniqueName(file.Description, Files.Select(f => f.Description));
            Files.Add(file);
            SelectedFile = file;
        }

        private void ExportFile()
        {
            // A file without a name gets an empty default file name.
            var dialog = new SaveFileDialogViewModel { FileName = SelectedFile.Name ?? string.Empty, DefaultExt = "xml", Filter = "*.xml|*.xml" };
            if (ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(this, dialog))
                EditEmiFilesDialogFile.Convert(SelectedFile).Export(dialog.FileName);
        }

        private void AddParameter()
        {
            EditEmiFilesDialogEntry group = SelectedFile[ParamsGroupName];
            if (group == null)
                return;
            // The group's existing names are passed so the new name is unique within the group.
            var vm = new EditEmiGroupDialogViewModel(group.Children.Select(c => c.Name));
            ServiceLocator.Resolve<IDialogService>().ShowDialog(this, vm);
            if (vm.DialogResult != DialogResultType.OK)
                return;
            var parameter = new EditEmiFilesDialogEntryParamGrp(group)
            {
                Name = vm.Name,
                Value = vm.Value,
                DataType = vm.DataType,
                Description = vm.Description,
                Visible = vm.Visible
            };
            group.Children.Add(parameter);
            SelectedEntry = parameter;
        }

        private void RemoveParameter()
        {
            SelectedEntry.Parent.Children.Remove(SelectedEntry);
            SelectedEntry = null;
        }
    }
}
