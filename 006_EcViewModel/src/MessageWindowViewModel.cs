using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using SeldaLor;
using EcEniEngine;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using EcViewResources;
using EcResources.Logger;
using EcResources.Language;

using EcViewModel.DialogService;

namespace EcViewModel {
    /// <summary>
    /// ViewModel für log window
    /// </summary>
    /// <remarks>
    ///  <para>
    ///  <term>Responsibility</term>
    ///  <list type="bullet">
    ///   <item><term>Provide data for log Window.</term></item>
    ///  </list>
    /// </para>
    /// </remarks>
    public class MessageWindowViewModel : ViewModelBase {
        #region members

        /// <summary>
        /// Source of the raw entries. The view model keeps only a filtered snapshot in LogEntries.
        /// </summary>
        private readonly MemoryLogger _logger;
        private RelayCommand _showLogFileCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _clearCommand;

        private RelayCommand _filterSettingErrorFlag;
        private RelayCommand _filterSettingWarningFlag;
        private RelayCommand _filterSettingInfoFlag;

        private readonly MainDialogViewModel _mainDialogViewModel;

        #endregion

        #region messageItem

        /// <summary>
        /// Log Entry
        /// </summary>
        public class LogEntry {

            #region class members

            // Map of log level string.
            private static readonly Dictionary<EcResources.Logger.LogLevel, string> _logLevelNameDic =
                        new Dictionary<EcResources.Logger.LogLevel, string>{{EcResources.Logger.LogLevel.EInfo, EcLanguageManager.Instance[103703].Text},
                                                         { EcResources.Logger.LogLevel.EWarn, EcLanguageManager.Instance[103702].Text },
                                                         { EcResources.Logger.LogLevel.EError, EcLanguageManager.Instance[103701].Text }};
            #endregion

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="logEntry"></param>
            public LogEntry(EcResources.Logger.LogEntry logEntry) {

                // Any level other than info or warning gets the error icon.
                switch (logEntry.LogLevel) {
                    case EcResources.Logger.LogLevel.EInfo:
                        Icon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Question);
                        break;
                    case EcResources.Logger.LogLevel.EWarn:
                        Icon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Warning);
                        break;
                    default:
                        Icon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Error);
                        break;
                }

                // Only info, warning and error have names. Any other level throws
                // KeyNotFoundException here.
                LogLevel = _logLevelNameDic[logEntry.LogLevel];
                Time = logEntry.Time;

                Message = logEntry.Msg;
                // The list shows only the first line. The full text goes to the tool tip, and the
                // original entry is kept in Param.
                if (Message.IndexOf('\n') != -1) {
                    Message = Message.Substring(0, Message.IndexOf('\n'));
                }

                // The tool tip wraps lines longer than 120 characters at the last space within the
                // limit.
                ToolTip = SplitMsg(logEntry.Msg, 120);

                Param = logEntry;
            }

            #region private methods
            private static string SplitMsg(string msg, int chars) {
                List<string> resultParts = new List<string>();
                // Each existing line is wrapped separately, and the pieces are rejoined with "\n",
                // so existing line breaks are kept.
                foreach (string part in msg.Split(new[] { '\n' })) {
                    resultParts.AddRange(SplitLine(part, chars));
                }

                string result = "";
                foreach (string part in resultParts) {
                    if (result.Length > 0) {
                        result += "\n";
                    }
                    result += part;
                }

                return result;
            }

            private static string[] SplitLine(string msg, int chars) {
                // A line of exactly chars characters skips this shortcut, but the loop below still
                // leaves it whole.
                if (msg.Length < chars) {
                    return new[] { msg };
                }
                
                string current = msg;
                List<string> parts = new List<string>();
                // Example with chars 5: "aaa bbb" has a space at index 3, so the split point is 4.
                // This gives "aaa" and then "bbb".
                while(current.Length > chars) {
                    
                    int split = current.Substring(0, chars).LastIndexOf(' ');
                    // With no space in the window, the word is cut hard at exactly chars
                    // characters.
                    if (split == -1) {
                        // no split possible
                        split = chars;
                    }
                    else {
                        // The space goes into the current piece, so the next piece does not start
                        // with it.
                        split += 1;
                    }

                    string part = current.Substring(0, split);
                    current = current.Substring(split);

                    // An empty separator array makes TrimEnd remove trailing whitespace, which
                    // drops the space kept above.
                    parts.Add(part.TrimEnd(new char[0]));
                    
                }

                if (current.Length > 0) {
                    parts.Add(current);
                }

                return parts.ToArray();
            }

            #endregion

            #region accessor method
            /// <summary>
            /// Log meassage as icon
            /// </summary>
            public BitmapImage Icon { get; set; }                       
            
            /// <summary>
            /// Log level
            /// </summary>
            public string LogLevel { get; set; }                        // INFO, WARN, ERROR...

            /// <summary>
            /// Log time
            /// </summary>
            public DateTime Time { get; set; }

            /// <summary>
            /// Log message
            /// </summary>
            public string Message { get; set; }

            /// <summary>
            /// Log message to display
            /// </summary>
            public string ToolTip { get; set; }

            /// <summary>
            /// Log message with an higher detaild
            /// </summary>
            public EcResources.Logger.LogEntry Param { get; set; }

            #endregion
        }

        #region incomplete codes

        /// <summary>
        /// Get ViewModel for error icon log window
        /// </summary>
        public BitmapImage ErrorIcon {
            get; set;
        }

        /// <summary>
        /// Get ViewModel for warning icon log window
        /// </summary>
        public BitmapImage WarnIcon {
            get; set;
        }

        /// <summary>
        /// Get ViewModel for information icon log window
        /// </summary>
        public BitmapImage InfoIcon {
            get; set;
        }

        /// <summary>
        /// Get or set error label in message window
        /// </summary>
        public string LabelError {
            get; set;
        }

        /// <summary>
        /// Get or set warning label in message window
        /// </summary>
        public string LabelWarn {
            get; set;
        }

        /// <summary>
        /// Get or set information label in message window
        /// </summary>
        public string LabelInfo {
            get; set;
        }

        #endregion
        /// <summary>
        /// Update all necessary members and properties
        /// </summary>
        public void Update() {
            // Rebuilding is skipped unless the logger reports a change, so repeated calls are
            // cheap. A filter change goes through UpdateLevel directly.
            if (!_logger.WasChanged()) {
                return;
            }

            UpdateLevel();
        }

        #endregion

        #region commands
        /// <summary>
        /// Get command to show log file in editor.
        /// </summary>
        public ICommand ShowLogFileCommand {
            get {
                // Created on first access and then reused, so WPF always binds to the same command
                // instance.
                return _showLogFileCommand ??(_showLogFileCommand = new RelayCommand(param => this.ShowLogFile(),param => this.CanShowLogFile));
            }
        }

        /// <summary>
        /// Get command to Copy string in message window.
        /// </summary>
        public ICommand CopyCommand {
            get {
                return _copyCommand ?? (_copyCommand
                    = new RelayCommand(param => this.Copy(), param => this.CanCopy));
            }
        }

        /// <summary>
        /// Get command to Clear string in message window.
        /// </summary>
        public ICommand ClearCommand {
            get {
                return _clearCommand ?? (_clearCommand
                    = new RelayCommand(param => this.Clear(), param => this.CanClear));
            }
        }

        /// <summary>
        /// Output Error messasge flag
        /// </summary>
        public ICommand FilterSettingError {
            get {
                // All three filter commands only rebuild the list. The filter flags themselves are
                // changed through their bound properties.
                return _filterSettingErrorFlag ?? (_filterSettingErrorFlag
                    = new RelayCommand(param => this.UpdateLevel(), param => this.CanFilterSettingFlag));
            }
        }

        /// <summary>
        /// Output Warning messasge flag
        /// </summary>
        public ICommand FilterSettingWarning {
            get {
                return _filterSettingWarningFlag ?? (_filterSettingWarningFlag
                    = new RelayCommand(param => this.UpdateLevel(), param => this.CanFilterSettingFlag));
            }
        }

        /// <summary>
        /// Output Informational messasge flag
        /// </summary>
        public ICommand FilterSettingInfo {
            get {
                return _filterSettingInfoFlag ?? (_filterSettingInfoFlag
                    = new RelayCommand(param => this.UpdateLevel(), param => this.CanFilterSettingFlag));
            }
        }

        #endregion

        #region farward accessors

        /// <summary>
        /// Return enable state of show log file button
        /// </summary>
        public bool CanShowLogFile {
            get {
                // Counts visible entries only, so the button is disabled when filters hide
                // everything.
                return LogEntries.Count > 0;
            }
        }

        /// <summary>
        /// Return enable state of the copy log file button
        /// </summary>
        public bool CanCopy {
            get {
                return LogEntries.Count > 0;
            }
        }

        /// <summary>
        /// Total count
        /// </summary>
        private int _totalCount;

        /// <summary>
        /// Return enable state of the Clear log file button
        /// </summary>
        public bool CanClear {
            get {
                // Counts all entries whatever the filters, so clearing stays possible while every
                // entry is hidden.
                return _totalCount > 0;
            }
        }

        /// <summary>
        /// Log Entris
        /// </summary>
        public ObservableCollection<LogEntry> LogEntries{ get; set; }

        #endregion
        
        #region filter
        /// <summary>
        /// BGet or set an error message to filter
        /// </summary>
        public bool IsErrorFiltered { get; set; }

        /// <summary>
        /// Get or set an warning message to filter
        /// </summary>
        public bool IsWarningFiltered { get; set; }

        /// <summary>
        /// Get or set an information message to filter
        /// </summary>
        public bool IsInformationFiltered { get; set; }

        /// <summary>
        /// Return enable state of filter in log window
        /// </summary>
        public bool CanFilterSettingFlag {
            // Filters can always be toggled, even with an empty log.
            get {
                return true;
            }
        }

        #endregion

        #region constructors
        /// <summary>
        /// MessageWindowViewModel constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="mainDialogViewModel"></param>
        public MessageWindowViewModel(MemoryLogger logger, MainDialogViewModel mainDialogViewModel) {
            // When the assertion reports a failure, construction stops early and leaves LogEntries
            // and the logger unset.
            if (InternalError.AssertArgument(logger != null, "MessageWindowViewModel: logger is null.")) {
                return;
            }

            InfoIcon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Question);
            WarnIcon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Warning);
            ErrorIcon = EcIconManager.Instance.GetSystemIcon(SystemIcons.Error);
            // Initially only errors are shown.
            IsErrorFiltered = true;
            IsWarningFiltered = false;
            IsInformationFiltered = false;

            LogEntries = new ObservableCollection<LogEntry>();

            _logger = logger;
            _mainDialogViewModel = mainDialogViewModel;
        }

        #endregion

        #region public methods

        #region log functions

        #region update level

        /// <summary>
        /// Filter set methods
        /// </summary>
        public void UpdateLevel() {
            // Rebuilt from the logger's full entry list each time, so filter changes take effect
            // without losing hidden entries.
            EcResources.Logger.LogEntry[] logEntryList = _logger.GetEntries();
            ObservableCollection<LogEntry> temp = new ObservableCollection<LogEntry>();

            int errorCount = 0;
            int warningCount = 0;
            int infoCount = 0;

            foreach (EcResources.Logger.LogEntry entry in logEntryList) {
                // Null entries are skipped and not counted.
                if (entry == null) {
                    continue;
                }

                // Every entry is counted whether or not it is shown, so the label counts ignore
                // the filters.
                if (entry.LogLevel == LogLevel.EError) {
                    errorCount++;
                    if (IsErrorFiltered) {
                        temp.Add(new LogEntry(entry));
                    }
                }
                else if (entry.LogLevel == LogLevel.EWarn) {
                    warningCount++;
                    if (IsWarningFiltered) {
                        temp.Add(new LogEntry(entry));
                    }
                }
                else if (entry.LogLevel == LogLevel.EInfo) {
                    infoCount++;
                    if (IsInformationFiltered) {
                        temp.Add(new LogEntry(entry));
                    }
                }
            }

            // The collection is swapped rather than edited, so the view sees one "LogEntries"
            // notification instead of one per item.
            LogEntries = temp;

            _totalCount = errorCount + warningCount + infoCount;

            // Without any logger entries the labels show the bare level name. Otherwise the count
            // is appended through the 103704 format, even when it is 0.
            LabelError = logEntryList.Length == 0 ? LangMan[103701].Text : LangMan[103701].Text + string.Format(LangMan[103704].Text, errorCount);
            LabelWarn = logEntryList.Length == 0 ? LangMan[103702].Text : LangMan[103702].Text + string.Format(LangMan[103704].Text, warningCount);
            LabelInfo = logEntryList.Length == 0 ? LangMan[103703].Text : LangMan[103703].Text + string.Format(LangMan[103704].Text, infoCount);

            OnPropertyChanged("LogEntries");
            OnPropertyChanged("LabelError");
            OnPropertyChanged("LabelWarn");
            OnPropertyChanged("LabelInfo");
            // The filter flags are auto-properties without notification, so they are refreshed
            // here.
            OnPropertyChanged("IsErrorFiltered");
            OnPropertyChanged("IsWarningFiltered");
            OnPropertyChanged("IsInformationFiltered");
        }

        #endregion // update level

        #region Command callback function 
        /// <summary>
        /// Show log file in editor
        /// </summary>
        public void ShowLogFile() {
            EcXmlUtility.OpenFileWithDefaultApp(((EcEniEngine.IEcEniFileIo)EcEniEngine.EcEniFile.GlobalIoManager).GetLogFileName());
        }

        /// <summary>
        /// Copy log file to clipboard
        /// </summary>
        public void Copy() {

            string str = "";
            foreach (LogEntry entry in LogEntries) {

                // Copies the string form of the original entries, not the shortened display text,
                // and only those currently visible.
                str += entry.Param;
                str += "\r\n";
            }

            EcClipboardManager.Instance.SetText(str);
        }

        /// <summary>
        /// Clear log file
        /// </summary>
        public void Clear() {
            IDialogService service = ServiceLocator.Resolve<IDialogService>();
            MessageBoxResult ret = service.ShowMessageBox(_mainDialogViewModel,
                                                          EcLanguageManager.Instance[203701].Text,
                                                          SeldaLor.EcDefaultSettings.ProductName,
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Exclamation);
            // Anything but Yes, including closing the box, keeps the log.
            if (MessageBoxResult.Yes != ret) {
                return;
            }

            
            _logger.Clear();
            // Rebuilds at once so the list, the counts and CanClear reflect the empty log.
            UpdateLevel();
            
        }
        #endregion

        #endregion

        #endregion
    }
}
