/*
 * Owns one main dialog and its view model for the App. Load builds both, checks restrictions and
 * the command-line arguments, and then either closes the dialog early or connects it to
 * App.OnClose, positions it and registers it as the owner for dialogs. Show displays it, preloads
 * the ESI cache and, in DIAG mode, announces the launch and opens the connection. The dock layout
 * is read from the user configuration when the view is built and written back on close only if it
 * has changed; closing also re-enables the host window in SET mode or sends a Close notification
 * otherwise.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace EtherCATSuite
{
    using SeldaLor;
    using EcView;
    using EcViewModel;
    using EcViewModel.DialogService;
    using EcViewResources;

    public class EtherCatSuiteWindow : IDisposable
    {
        /// <summary>
        /// When false, LoadApplicationParameter and StoreApplicationParameter return without
        /// reading or writing the user configuration.
        /// </summary>
        private static bool EnableUserConfiguration = true;

        /// <summary>
        /// Configuration as loaded at startup; StoreApplicationParameter compares against it to
        /// skip saving when nothing changed, and it stays null if loading did not happen.
        /// </summary>
        private EcUserConfiguration _userConfig;

        private MainDialogViewModel _mainDialogViewModel;

        /// <summary>
        /// Set only at the end of a successful Load; it stays null when Load closes the dialog
        /// early, and Show then does nothing and returns true.
        /// </summary>
        public MainDialog MainWindow { get; set; }

        public MainDialogViewModel MainDialogVm
        {
            get
            {
                return _mainDialogViewModel;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the view model is disposed here; the view is not.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (null != _mainDialogViewModel)
            {
                _mainDialogViewModel.Dispose();
                _mainDialogViewModel = null;
            }
        }

        private MainDialog _mainDialogView;

        private App _myApp;

        public void Load(App myApp)
        {
            _myApp = myApp;
            CreateInstance();

            // The theme is applied before the restriction check; a failed check throws with an
            // install error code, which the App's exception handlers can map to an exit code.
            _mainDialogViewModel.InitTheme();

            // check verification
            if (!_mainDialogViewModel.CheckRestrictionsGracefully())
            {
                var x = new EtherCATConfigurationException("Failed to License Activate.");
                ExitCodeUtility.SetInstallErrorCode(x);
                throw x;
            }

            // check command-line
            string[] commandLine = Environment.GetCommandLineArgs();
            // On invalid arguments the usage text from PluginManager is appended on a new line
            // when there is any; DiscardAndExit is set before Close, because closing the view runs
            // the Closing handler that calls OnExit.
            if (!_mainDialogViewModel.CheckCmdLineArgs(commandLine, ViewModelSettings.BootMode))
            {
                // failed to operate
                string usage = _mainDialogViewModel.PluginManager.GetCmdLineUsageText();
                App.MessageBox(_myApp.OwnerHWnd
                    , EcResources.Language.EcLanguageManager.Instance[200301].Text + (usage == null ? "" : Environment.NewLine + usage)
                    , EcDefaultSettings.ProductName
                    , EtherCATConfigurationConstant.MB_DEFBUTTON1 | EtherCATConfigurationConstant.MB_ICONINFORMATION);
                _mainDialogViewModel.DiscardAndExit = true;
                // Closed has not yet been connected to App.OnClose, so neither OnClose nor
                // ApplicationClose runs for this early close.
                _mainDialogView.Close();
                if (BootMode.DIAG == ViewModelSettings.BootMode)
                {
                    // In DIAG mode the message window learns of the close here, because
                    // ApplicationClose does not run on this path.
                    _myApp.SendNotify(App.SendNotifyType.Close, _mainDialogView);
                }
                return;
            }

            // initialize from command-line args
            var cmdLineCheckResult = _mainDialogViewModel.SetCmdLineArgsParameter(commandLine);
            // The two unsupported-version results show a message and close the dialog like the
            // path above; any other failure throws with an open error code.
            if (MainDialogViewModel.CmdLineCheckResult.ESuccess != cmdLineCheckResult)
            {
                if (MainDialogViewModel.CmdLineCheckResult.EErrUnsupportGXW3Version == cmdLineCheckResult)
                {
                    // file which is not supported by the rack module
                    string message = String.Format(EcResources.Language.EcLanguageManager.Instance[200201].Text, ViewModelSettings.MainDeviceInfo.SupportGXW3Version, EcResources.Language.EcLanguageManager.Instance[100202].Text);
                    App.MessageBox(_myApp.OwnerHWnd, message, EcDefaultSettings.ProductName, EtherCATConfigurationConstant.MB_DEFBUTTON1 | EtherCATConfigurationConstant.MB_ICONINFORMATION);
                }
                else if (MainDialogViewModel.CmdLineCheckResult.EErrUnsupportCWCVersion == cmdLineCheckResult)
                {
                    // file which is not supported by the Configuration Tool
                    string message = String.Format(EcResources.Language.EcLanguageManager.Instance[200201].Text, EcUtility.SupportCWCVersion, EcResources.Language.EcLanguageManager.Instance[100203].Text);
                    App.MessageBox(_myApp.OwnerHWnd, message, EcDefaultSettings.ProductName, EtherCATConfigurationConstant.MB_DEFBUTTON1 | EtherCATConfigurationConstant.MB_ICONINFORMATION);
                }
                else
                {
                    // other freezes such as a time-out
                    var x = new EtherCATConfigurationException("Failed to open.");
                    ExitCodeUtility.SetOpenErrorCode(x);
                    throw x;
                }

                _mainDialogViewModel.DiscardAndExit = true;
                _mainDialogView.Close();
                if (BootMode.DIAG == ViewModelSettings.BootMode)
                {
                    _myApp.SendNotify(App.SendNotifyType.Close, _mainDialogView);
                }
                return;
            }

            // open window
            var wnd = _mainDialogView;
            // Closed is connected to App.OnClose only on this success path, which is also the only
            // path that sets MainWindow.
            wnd.Closed += _myApp.OnClose;
            _myApp.AdjustWindowLocation(wnd);
            MainWindow = wnd;

            // Register the main window with the dialog service so it gets treated as the owner for dialogs
            ServiceLocator.Resolve<IDialogService>().SetOwnerWindow(new WpfWindowWrapper(wnd));
        }

        public static void LoadEsiCache(EcAppInstance appInstance)
        {
            var esiManager = EcEniEngine.EcEsiManager.Create(appInstance.EniEngine);
            // Load cache ignoring language preset, language will be updated in the following line
            if (!esiManager.LoadCache(appInstance.EniFile.LanguageTag, true))
            {
                // Loading with an unset language will use a version of the device info
                // without categories and groups, which should be in every language
                esiManager.LoadCache(appInstance.EniFile.LanguageTag, false);
            }
        }

        public bool Show()
        {
            if (null == MainWindow) return true;
            MainWindow.Show();
            // Order: the window is shown, plugins are told the GUI is loaded, and only then is the
            // potentially slow cache load started.
            _mainDialogViewModel.PluginManager.OnGuiLoaded();

            // Preload cache, this can take some time
            LoadEsiCache(_mainDialogViewModel.AppInstance);

            if (BootMode.DIAG == ViewModelSettings.BootMode)
            {
                // Launch is sent before InitializeConnection, so the host receives the window
                // handle even if connecting fails and Show returns false.
                _myApp.SendNotify(App.SendNotifyType.Launch, MainWindow);
                if (!_mainDialogViewModel.InitializeConnection())
                {
                    return false;
                }
                _mainDialogViewModel.SetMode(OperationMode.EDiagnose);
            }

            return true;
        }

        /// <summary>
        /// Builds the view model and view, connects their close and show requests, and loads the
        /// saved dock layout into the new view.
        /// </summary>
        private void CreateInstance()
        {
            // create viewmodel
            _mainDialogViewModel = new MainDialogViewModel(_myApp.AppInstance, _myApp.Logger);
            _mainDialogViewModel.Init();
            _mainDialogViewModel.ToolBar.Show = false;
            _mainDialogViewModel.ToolBar.ExportExiBtn.Show = false;
            _mainDialogViewModel.IsExpertModeOn = true;
            _mainDialogViewModel.CurrentLogLevel = EcResources.Logger.LogLevel.EWarn;

            _mainDialogView = new MainDialog
            {
                // Initialize main window VM.
                DataContext = _mainDialogViewModel,
            };

            // Register handling for the close request coming from the VM
            _mainDialogViewModel.RequestClose += (e, t) =>
            {
                _mainDialogView.Close();
            };

            // Register handling for the ShowDialog request from the VM
            _mainDialogViewModel.RequestShow += (e, t) =>
            {
                var handle = ServiceLocator.Resolve<IDialogService>().GetOwnerWindow() as IWpfWindowWrapper;
                if (handle != null)
                {
                    _mainDialogView.Owner = handle.Window;
                }
                _mainDialogView.ShowInTaskbar = false;
                _mainDialogView.ShowDialog();
            };

            // Register close view event.
            _mainDialogView.Closing += (sender, cancelEventArgs) =>
                {
                    // The close is cancelled when OnExit(true) returns true.
                    cancelEventArgs.Cancel = _mainDialogViewModel.OnExit(true);
                };

            // Load settings
            LoadApplicationParameter();
        }

        public void OnClose(object sender, EventArgs eventArgs)
        {
            // Store current settings
            StoreApplicationParameter();

            ApplicationClose();
        }

        /// <summary>
        /// A new configuration declaring the single key DockManagerLayout, used for both loading
        /// and saving so the two can be compared.
        /// </summary>
        private EcUserConfiguration CreateUserConfiguration()
        {
            var config = new EcUserConfiguration();
            config.Add("DockManagerLayout", "");
            return config;
        }

        private void LoadApplicationParameter()
        {
            if (!EnableUserConfiguration)
            {
                return;
            }

            EcUserConfiguration loadConfig = CreateUserConfiguration();
            loadConfig.Load();

            // The saved layout is applied to the view's main control before the configuration is
            // kept for comparison on close.
            _mainDialogView.MainDialogCtrl.LoadDockManagerLayout(loadConfig.GetAsString("DockManagerLayout"));

            _userConfig = loadConfig;
        }

        private void StoreApplicationParameter()
        {
            if (!EnableUserConfiguration)
            {
                return;
            }

            EcUserConfiguration saveConfig = CreateUserConfiguration();
            saveConfig.SetAsString("DockManagerLayout", _mainDialogView.MainDialogCtrl.SaveDockManagerLayout());

            // Saves when nothing was loaded at startup or when the new layout differs from the
            // loaded configuration.
            if ((null == _userConfig) || (!saveConfig.Equals(_userConfig)))
            {
                saveConfig.Save();
            }
        }

        /// <summary>
        /// Clears the icon cache, then hands control back to the host: in SET mode it re-enables
        /// the owner window if one was given; in any other mode it sends a Close notification to
        /// the message window.
        /// </summary>
        private void ApplicationClose()
        {
            EcIconManager.Instance.ClearCache();
            if (null != _myApp)
            {
                if (BootMode.SET == ViewModelSettings.BootMode)
                {
                    if (IntPtr.Zero != _myApp.OwnerHWnd)
                    {
                        App.EnableWindow(_myApp.OwnerHWnd, true);
                    }
                }
                else
                {
                    _myApp.SendNotify(App.SendNotifyType.Close, MainWindow);
                }
            }
        }
    }
}
