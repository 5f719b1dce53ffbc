using System.Collections.Generic;
using System.Windows;
using EcResources.Language;

namespace EcViewModel
{
    /// <summary>
    /// View model for main dialog window (MainDialog).
    /// </summary>
    /// <remarks>
    /// Responsibilities:
    /// <list type="bullet">
    /// <item><description>Provide data for main dialog window (MainDialog).</description></item>
    /// <item><description>User action handling (via commands)</description></item>
    /// <item><description>Observes back-end state and provides data to the view (e.g., serial port status, data transmission status)</description></item>
    /// </list>
    /// </remarks>
    public partial class MainDialogViewModel : ViewModelBase, SeldaLor.EcAppInstance.IErrorHandler, SeldaLor.EcErrorStates.INotifier
    {
        #region codes

        /// <summary>
        /// Codes of the GUI messages.
        /// </summary>
        public enum EcGuiCodes
        {
            /// <summary>
            /// Values start at 0 and increase by one in declaration order, so inserting a member
            /// shifts every later code.
            /// </summary>
            EInfUpdateDependenciesStarted = 0,
            EInfUpdateDependenciesStopped,
            EErrGenericPluginError
        }

        /// <summary>
        /// Result of the command line check
        /// </summary>
        public enum CmdLineCheckResult {
            /// <summary>
            /// Command works
            /// </summary>
            ESuccess = 0,
            /// <summary>
            /// Error occured
            /// </summary>
            EError,
            /// <summary>
            /// Unknown parameter
            /// </summary>
            EErrUnknownParameter,
            /// <summary>
            /// GXW3 version is not supported
            /// </summary>
            EErrUnsupportGXW3Version,
            /// <summary>
            /// CWC version is not supported
            /// </summary>
            EErrUnsupportCWCVersion
        }

        #endregion

        #region toolbarviewmodel
        /// <summary>
        /// Toolbar view model
        /// </summary>
        public class ToolBarViewModel {

            /// <summary>
            /// Button class
            /// </summary>
            public class Button
            {
                #region members

                /// <summary>
                /// Owning view model; every change to a button raises its change notification
                /// rather than the button's own.
                /// </summary>
                private readonly MainDialogViewModel _mainDialogVm;

                // View state of the button.
                private bool _show;

                // Text of the button
                private string _text;

                // Tool tip of the button
                private string _toolTip;

                // Languageid for language-switch
                private int _languageId;

                #endregion

                #region constructor

                /// <summary>
                /// Button constructor
                /// </summary>
                /// <param name="mainDialogVm"></param>
                public Button(MainDialogViewModel mainDialogVm)
                {
                    // The caller must pass a non-null view model, because Show, Text and ToolTip
                    // dereference it on every change.
                    _mainDialogVm = mainDialogVm;

                    // Buttons start visible. Text and tool tip stay empty until LanguageId is
                    // assigned.
                    _show = true;

                    _text = "";

                    _toolTip = "";
                }

                #endregion

                #region accessor mehtods

                /// <summary>
                /// LanguageId
                /// </summary>
                public int LanguageId {
                    get {
                        return _languageId;
                    }
                    // Setting the same id again is meaningful: it reloads text and tool tip from
                    // the current language. OnLanguageSwitch relies on this.
                    set {
                        _languageId = value;
                        // Text and ToolTip raise a notification only when the looked-up string
                        // differs from the current one.
                        Text = (EcLanguageManager.Instance[LanguageId]).Text;
                        ToolTip = (EcLanguageManager.Instance[LanguageId]).Tooltip;
                    }
                }

                /// <summary>
                /// Show button on toolbar
                /// </summary>
                public bool Show {
                    get {
                        return _show;
                    }
                    set {
                        // A notification is raised only on a real change, so repeating the same
                        // value costs nothing.
                        if (_show != value)
                        {
                            _show = value;
                            // An empty property name tells WPF that every property of the main
                            // view model may have changed, so all of its bindings are refreshed,
                            // including those reaching through this button.
                            _mainDialogVm.OnPropertyChanged("");         // Notification for WPF, since _show is not an bindable property.
                        }
                    }
                }

                /// <summary>
                /// Text of the caption for the button
                /// </summary>
                public string Text {
                    get {
                        return _text;
                    }
                    // Private, so the visible text can only come from the language manager through
                    // LanguageId.
                    private set {
                        if (_text != value) {
                            _text = value;
                            _mainDialogVm.OnPropertyChanged("");         // Notification for WPF, since _text is not an bindable property.
                        }
                    }
                }

                /// <summary>
                /// Text for popup tool tip
                /// </summary>
                public string ToolTip {
                    get {
                        return _toolTip;
                    }
                    private set {
                        if (_toolTip != value) {
                            _toolTip = value;
                            _mainDialogVm.OnPropertyChanged("");         // Notification for WPF, since _toolTip is not an bindable property.
                        }
                    }
                }

                #endregion
            }

            #region members

            /// <summary>
            /// Shared with every button, so all toolbar changes are reported through the main view
            /// model.
            /// </summary>
            readonly MainDialogViewModel _mainDialogVm;

            // View state of the toolbar.
            private bool _show;

            /// <summary>
            /// These fields are readonly. Buttons are created once and only updated in place
            /// afterwards.
            /// </summary>
            private readonly Button _cfgBtn;
            private readonly Button _exportEniBtn;
            private readonly Button _exportExiBtn;
            private readonly Button _diagBtn;
            private readonly Button _captureFileBtn;
            private readonly Button _pcapFileBtn;
            private readonly Button _backtraceBtn;
            /// <summary>
            /// Some toolbar elements that are not push buttons also use Button, only to carry
            /// visibility and localized text.
            /// </summary>
            private readonly Button _captureFileCbo;
            private readonly Button _captureFileCboPrev;
            private readonly Button _captureFileCboNext;

            private readonly Button _runPcapCycles;
            private readonly Button _runAutomatic;
            private readonly Button _run;
            private readonly Button _pause;
            private readonly Button _restartBtn;

            #endregion

            #region constructors

            /// <summary>
            /// ToolBarViewModel constructor
            /// </summary>
            /// <param name="mainDialogVm"></param>
            public ToolBarViewModel(MainDialogViewModel mainDialogVm)
            {
                _mainDialogVm = mainDialogVm;

                // _show defaults to false, so this assignment counts as a change and raises a
                // refresh on the main view model during construction.
                Show = true;

                _cfgBtn = new Button(mainDialogVm)
                          {
                              Show = true,
                              LanguageId = 21
                          };
                _exportEniBtn = new Button(mainDialogVm)
                                {
                                    Show = true,
                                    LanguageId = 24
                                };
                // Visibility is read once, at construction. A later change of the simulator state
                // does not update this button by itself.
                _exportExiBtn = new Button(mainDialogVm)
                                {
                                    Show = _mainDialogVm.IsSimulatorActivated,
                                    LanguageId = 62
                                };
                _diagBtn = new Button(mainDialogVm)
                           {
                               Show = true,
                               LanguageId = 22
                           };
                // This button and the pcap file button share language id 58, so they always show
                // the same caption and tool tip.
                _captureFileBtn = new Button(mainDialogVm)
                                  {
                                      Show = true,
                                      LanguageId = 58
                                  };
                _captureFileCbo = new Button(mainDialogVm)
                                  {
                                      Show = true,
                                      LanguageId = 59
                                  };
                _captureFileCboPrev = new Button(mainDialogVm)
                                      {
                                          Show = true,
                                          LanguageId = 60
                                      };
                _captureFileCboNext = new Button(mainDialogVm)
                                      {
                                          Show = true,
                                          LanguageId = 61
                                      };
                _runPcapCycles = new Button(mainDialogVm)
                                 {
                                     Show = true,
                                     LanguageId = 64
                                 };
                _runAutomatic = new Button(mainDialogVm)
                                {
                                    Show = true,
                                    LanguageId = 65
                                };
                _run = new Button(mainDialogVm)
                       {
                           Show = true,
                           LanguageId = 68
                       };
                _pause = new Button(mainDialogVm)
                         {
                             Show = true,
                             LanguageId = 66
                         };
                _pcapFileBtn = new Button(mainDialogVm)
                               {
                                   Show = true,
                                   LanguageId = 58
                               };
                _backtraceBtn = new Button(mainDialogVm)
                                {
                                    Show = true,
                                    LanguageId = 72
                                };
                _restartBtn = new Button(mainDialogVm)
                              {
                                  Show = true,
                                  LanguageId = 73
                              };
            }


            /// <summary>
            /// Action if language was switched
            /// </summary>
            public void OnLanguageSwitch()
            {
                // Assigning each id to itself re-runs the LanguageId setter, which fetches the
                // text for the newly active language. A button left out here keeps its old
                // language.
                _cfgBtn.LanguageId = _cfgBtn.LanguageId;
                _exportEniBtn.LanguageId = _exportEniBtn.LanguageId;
                _exportExiBtn.LanguageId = _exportExiBtn.LanguageId;
                _diagBtn.LanguageId = _diagBtn.LanguageId;
                _captureFileBtn.LanguageId = _captureFileBtn.LanguageId;
                _captureFileCbo.LanguageId = _captureFileCbo.LanguageId;
                _captureFileCboPrev.LanguageId = _captureFileCboPrev.LanguageId;
                _captureFileCboNext.LanguageId = _captureFileCboNext.LanguageId;
                _runPcapCycles.LanguageId = _runPcapCycles.LanguageId;
                _runAutomatic.LanguageId = _runAutomatic.LanguageId;
                _run.LanguageId = _run.LanguageId;
                _pause.LanguageId = _pause.LanguageId;
                _pcapFileBtn.LanguageId = _pcapFileBtn.LanguageId;
                _backtraceBtn.LanguageId = _backtraceBtn.LanguageId;
                _restartBtn.LanguageId = _restartBtn.LanguageId;

            }

            #endregion

            #region accessor methods

            /// <summary>
            /// Languagemanager
            /// </summary>
            public EcLanguageManager LangMan {
                get {
                    return EcLanguageManager.Instance;
                }
            }

            /// <summary>
            /// Visibility of the toolbar
            /// </summary>
            public bool Show {
                get {
                    return _show;
                }
                set {
                    if (_show != value) {
                        _show = value;
                        // An empty name refreshes all bindings of the main view model, including
                        // those reached through this toolbar.
                        _mainDialogVm.OnPropertyChanged("");             // Notification for WPF, since _show is not an bindable property.
                    }
                }
            }

            /// <summary>
            /// Config button on the toolbar
            /// </summary>
            public Button CfgBtn {
                get {
                    return _cfgBtn;
                }
            }

            /// <summary>
            /// Export Eni button on the toolbar
            /// </summary>
            public Button ExportEniBtn {
                get {
                    return _exportEniBtn;
                }
            }

            /// <summary>
            /// Export Exi button on the toolbar
            /// </summary>
            public Button ExportExiBtn {
                get {
                    return _exportExiBtn;
                }
            }

            /// <summary>
            /// Diagnosis button on the toolbar
            /// </summary>
            public Button DiagBtn {
                get {
                    return _diagBtn;
                }
            }

            /// <summary>
            /// Capturefile button on the toolbar
            /// </summary>
            /// <remarks>
            /// <para>
            ///  Start/Stop recording
            /// </para>
            /// </remarks>
            public Button CaptureFileBtn {
                get {
                    return _captureFileBtn;
                }
            }

            /// <summary>
            /// CaptureFile combobox on the toolbar
            /// </summary>
            public Button CaptureFileCbo {
                get {
                    return _captureFileCbo;
                }
            }

            /// <summary>
            /// CaptureFile Previous button on the toolbar
            /// </summary>
            public Button CaptureFileCboPrev {
                get {
                    return _captureFileCboPrev;
                }
            }

            /// <summary>
            /// CaptureFile Next button on the toolbar
            /// </summary>
            public Button CaptureFileCboNext {
                get {
                    return _captureFileCboNext;
                }
            }

            /// <summary>
            /// Running Captureing file button on the toolbar
            /// </summary>
            public Button RunPcapCycles {
                get {
                    return _runPcapCycles;
                }
            }

            /// <summary>
            /// Running Automatic button on the toolbar
            /// </summary>
            public Button RunAutomatic {
                get {
                    return _runAutomatic;
                }
            }

            /// <summary>
            /// Run button on the toolbar
            /// </summary>
            public Button Run {
                get {
                    return _run;
                }
            }

            /// <summary>
            /// Pause button on the toolbar
            /// </summary>
            public Button PauseBtn {
                get {
                    return _pause;
                }
            }          

            /// <summary>
            /// PcapFile button on the toolbar
            /// </summary>
            public Button PcapFileBtn {
                get {
                    return _pcapFileBtn;
                }
            }

            /// <summary>
            /// Backtrace button on the toolbar
            /// </summary>
            public Button BacktraceBtn {
                get {
                    return _backtraceBtn;
                }
            }

            /// <summary>
            /// Restart button on the toolbar
            /// </summary>
            public Button RestartBtn {
                get {
                    return _restartBtn;
                }
            }

            #endregion
        }
        #endregion toolbarviewModel

        #region eventargs
        /// <summary>
        /// Print topology event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void NotifyPrintTopologyHandler(object sender, PrintTopologyEventArgs e);

        /// <summary>
        /// Topology of the network printing
        /// </summary>
        public class PrintTopologyEventArgs : System.EventArgs
        {
            /// <summary>
            /// Visual elements to print. They are set by whoever raises the event, and none of them
            /// are copied here.
            /// </summary>
            public List<UIElement> Elements { get; set; }
            public IEnumerable<object> Tree { get; set; }
            /// <summary>
            /// String Table of the components
            /// </summary>
            public IEnumerable<string> StringTable { get; set; }
        }

        #endregion eventargs

        #region supporeted Error list
        
        private partial class EniDeviceSlaveToSlaveTranslator : EcEniEngine.EcEniDeviceSlaveToSlave.ITranslator, EcResources.EcTranslatorManager.ITranslator
        {
            public EniDeviceSlaveToSlaveTranslator()
            {
            }

            /// <summary>
            /// Maps slave-to-slave in-cycle codes to message numbers 9001 to 9004. Every other
            /// value, including a newly added enum member, maps to 0.
            /// </summary>
            private static int ConvertInCycleCode(
                EcEniEngine.EcEniDeviceSlaveToSlave.EInCycleCode code)
            {
                switch (code) {
                    case
                        EcEniEngine.EcEniDeviceSlaveToSlave.EInCycleCode.EEventUnsupported: {
                            return 9001;
                        }
                    case
                        EcEniEngine.EcEniDeviceSlaveToSlave.EInCycleCode.EPayloadWordsUnsupported: {
                            return 9002;
                        }
                        case
                        EcEniEngine.EcEniDeviceSlaveToSlave.EInCycleCode.EInvalidEventSlaveSource: {
                            return 9003;
                        }
                        case
                        EcEniEngine.EcEniDeviceSlaveToSlave.EInCycleCode.EInvalidEventSlaveDest: {
                            return 9004;
                        }
                    // Callers have to treat 0 as "no message number".
                    default:
                        return 0;
                }
            }
        }

        #endregion
    }
}
