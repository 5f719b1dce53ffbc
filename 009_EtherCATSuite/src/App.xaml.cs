/*
 * Starts and shuts down a WPF application that hosts one EtherCatSuiteWindow, optionally on behalf
 * of another program's window. OnStartup reads the command line to choose the device info and boot
 * mode, and parses an owner window handle and, in DIAG mode, a message window handle. It then
 * registers services and process-wide exception handlers, sets engine defaults and file paths
 * under the program data folder, creates the EcAppInstance and file logger, and loads and shows
 * each window. In SET mode the owner window is disabled at startup and re-enabled on exit paths;
 * in DIAG mode Launch and Close notifications go to the message window through WM_COPYDATA.
 * OnClose releases each closed window, and once every slot is empty it tears down the logger,
 * services and AppInstance before shutting down.
 */
using SeldaLor;
using EcEniEngine;
using EcResources;
using EcResources.Language;
using EcResources.Logger;
using EcView;
using EcViewModel;
using EcViewModel.DialogService;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace EtherCATSuite
{
    public partial class App : Application, EcAppInstance.IErrorHandler, IDisposable
    {
        /// <summary>
        /// Same field order as the Win32 RECT that GetWindowRect fills with the window's screen
        /// coordinates; width and height are derived as right minus left and bottom minus top.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Enabling and disabling a window operation
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="enable">
        /// true:Enable the window to enable mouse input and keyboard input. 
        /// false:Disables a window, disabling mouse input and keyboard input.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "DLL import.")]
        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool enable);

        /// <summary>
        /// Get Window rectangle information
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="lpRect">Rectangle information</param>
        /// <returns>
        /// true: Success to acquire.
        /// false:Failed to acquire.
        /// </returns>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "DLL import.")]
        [DllImport("User32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Message box display
        /// </summary>
        /// <param name="hWnd">Owner window handle</param>
        /// <param name="lpText">Message</param>
        /// <param name="lpCaption">Title</param>
        /// <param name="uType">Message box type</param>
        /// <returns>Button on which the user clicked.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "DLL import.")]
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MessageBox(IntPtr hWnd, string lpText, string lpCaption, uint uType);

        /// <summary>
        /// Used only by ProcessExpectedException, to find which of this application's windows is in
        /// front so its view model can own the error message box.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Overload that passes a COPYDATASTRUCT32 by reference; called only from SendCopyData with
        /// WM_COPYDATA, and it returns after the receiving window has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT32 lParam);

        /// <summary>
        /// Sets the length of _etherCatSuiteWindows; HandleEniEngineNotification and
        /// HandleCoreNotification forward only when this count is 1.
        /// </summary>
        private const int EtherCatSuiteInstanceCount = 1;

        /// <summary>
        /// Created in OnStartup after the program data path is checked; Dispose disposes it and
        /// sets it to null.
        /// </summary>
        public EcAppInstance AppInstance { get; private set; }

        public LogManager Logger { get; private set; }

        /// <summary>
        /// A slot is filled in OnStartup and set to null in OnClose once its main window has
        /// closed; when every slot is null the application shuts down.
        /// </summary>
        private readonly EtherCatSuiteWindow[] _etherCatSuiteWindows = new EtherCatSuiteWindow[EtherCatSuiteInstanceCount];

        /// <summary>
        /// Parsed from the HWND command-line parameter; stays IntPtr.Zero when that parameter is
        /// absent, and is used to disable and re-enable the host window, to centre windows over it
        /// and as owner of native message boxes.
        /// </summary>
        public IntPtr OwnerHWnd { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Set only in DIAG mode; while it stays IntPtr.Zero, SendCopyData sends nothing.
        /// </summary>
        public IntPtr MsgHWnd { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Registered with Logger in OnStartup; OnClose unregisters and closes it before calling
        /// Dispose.
        /// </summary>
        private FileLogger _fileLogger;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the file logger first, then AppInstance; nulling each field makes a repeated
        /// call do nothing, and with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (null != _fileLogger)
            {
                _fileLogger.Dispose();
                _fileLogger = null;
            }
            if (null != AppInstance)
            {
                AppInstance.Dispose();
                AppInstance = null;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:OverloadLiteralStringsResourceUsage", Justification = "This string doesn't have any culture.")]
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string[] commandLine = Environment.GetCommandLineArgs();
            // Must run before RegistryAccessor.Initialize, which reads MainDeviceInfo.RegistryKey;
            // the boot mode is read next because the HWND handling below depends on it.
            InitializeMainDeviceInfo(commandLine);
            RegistryAccessor.Initialize(ViewModelSettings.MainDeviceInfo.RegistryKey);
            InitializeBootMode(commandLine);
            if (EcXmlUtility.CmdLineIsParamSet(commandLine, EcUtility.CmdLineTypeHWND))
            {
                // The value is read as hexadecimal with no prefix, so "1A2B" gives 0x1A2B;
                // SendNotify writes handles in the same form.
                OwnerHWnd = new IntPtr(Int32.Parse(EcXmlUtility.CmdLineGetParamValue(commandLine, EcUtility.CmdLineTypeHWND), NumberStyles.AllowHexSpecifier));
                if (BootMode.SET == ViewModelSettings.BootMode)
                {
                    // Stops mouse and keyboard input to the host window while this application
                    // runs; ProcessExpectedException and EtherCatSuiteWindow.ApplicationClose
                    // enable it again.
                    bool ret = EnableWindow(OwnerHWnd, false);
                }
            }
            if (BootMode.DIAG == ViewModelSettings.BootMode)
            {
                if (EcXmlUtility.CmdLineIsParamSet(commandLine, EcUtility.CmdLineTypeMSGHWND))
                {
                    MsgHWnd = new IntPtr(Int32.Parse(EcXmlUtility.CmdLineGetParamValue(commandLine, EcUtility.CmdLineTypeMSGHWND), NumberStyles.AllowHexSpecifier));
                }
            }

            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // Register dialog service and window viewmodel mappings
            ServiceLocator.RegisterSingleton<IDialogService, DialogService>();
            // Registered before any window is created, because EtherCatSuiteWindow.Load and
            // ProcessExpectedException resolve IDialogService.
            ServiceLocator.RegisterSingleton<IWindowViewModelMappings, WindowViewModelMappings>();

            // Exceptions on the UI thread are marked handled, so the application keeps running
            // unless ProcessExpectedException decides to exit the process.
            DispatcherUnhandledException += (sender, args) =>
            {
                ProcessExpectedException(args.Exception);
                args.Handled = true;
            };
            // SetObserved stops an unobserved task exception from being escalated once it has been
            // processed.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                ProcessExpectedException(args.Exception);
                args.SetObserved();
            };
            // This event cannot mark the exception handled; if ExceptionObject is not an
            // Exception, the as cast passes null on.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                Exception ex = args.ExceptionObject as Exception;
                ProcessExpectedException(ex);
            };

            EcOemDataManager.Instance.Set("WindowTitle", "EtherCAT Configuration");
            EcOemDataManager.Instance.Set("ProductName", "EtherCAT Configuration");
            ViewModelSettings.DisableUpdateCheck = true;
            // Fills the hidden code sets before any window or view model is created further down.
            SetHiddenWindowMessages();

            string pdPath = RegistryAccessor.GetProgramDataPath();

            // A missing or unreadable program data folder stops startup; the install error code is
            // stored on the exception, so ProcessExpectedException can map it to an exit code if
            // one of the handlers above receives it.
            if ((null == pdPath) ||
                (!Directory.Exists(pdPath)))
            {
                var x = new DirectoryNotFoundException("Failed to access.");
                ExitCodeUtility.SetInstallErrorCode(x);
                throw x;
            }
            // One settings file per Windows user: for user name U the file is User.U.xml in the
            // program data folder.
            string cfgName = "User." + Environment.UserName + ".xml";
            EcEniEngineDefaults.DefaultSlaveName = EcUtility.DefaultSlaveName;
            EcEniEngineDefaults.DefaultMasterNameCapital = EcUtility.DefaultMasterName;
            EcEniEngineDefaults.EnhancedUtf8Support = true;

            // Default settings
            EcDefaultSettings.ProductName = EcUtility.DefaultApplicationName;
            EcDefaultSettings.DisableStoringUserInformation = true;
            EcEniEngineDefaults.IndentXmlFiles = true;
            EcDefaultSettings.MasterDebugMessageLevel = EMasterLogLevel.ESilent;
            EcDefaultSettings.GuiDebugMessageLevel = ELogLevel.EOff;

            // Redundancy Diag Level
            EcDefaultSettings.DiagGeneralErrorLvlLostLink = 10; // Frames
            EcDefaultSettings.DiagGeneralWarningLvlLostLink = 1; // Frames
            EcDefaultSettings.DiagGeneralErrLvlRxError = 10; // Frames/sec
            EcDefaultSettings.DiagGeneralWarnLvlRxError = 0.001; // Frames/sec
            EcDefaultSettings.DiagGeneralErrLvlInvalidFrame = 10; // Frames/sec
            EcDefaultSettings.DiagGeneralWarnLvlInvalidFrame = 0.001; // Frames/sec
            EcDefaultSettings.DiagGeneralErrLvlProcUnitErr = 1000; // cycles
            EcDefaultSettings.DiagGeneralWarnLvlProcUnitErr = 100; // cycles

            // Directory paths end with a separator so that file names can be appended to them
            // directly; the cache, log and user files sit at the top of the program data folder.
            var eniFileIo = new EcFileIo
            {
                EsiPath = Path.Combine(pdPath, "EtherCAT") + Path.DirectorySeparatorChar,
                EsiBinPath = Path.Combine(pdPath, "EtherCAT_bin") + Path.DirectorySeparatorChar,
                EmiPath = Path.Combine(pdPath, "EMI") + Path.DirectorySeparatorChar,
                EsiCacheFilename = Path.Combine(pdPath, "ESICache.xml"),
                LogFileName = Path.Combine(pdPath, "EtherCATSuite.log"),
                UserConfigFileName = Path.Combine(pdPath, cfgName)
            };

            // Needs eniFileIo and the defaults above; this App instance is passed in together with
            // the paths.
            AppInstance = new EcAppInstance(this, eniFileIo);
            Logger = new LogManager();
            // The log file name is read back from EcAppInstance.GlobalIoManager rather than from
            // eniFileIo, so this line comes after AppInstance is created.
            _fileLogger = new FileLogger(EcAppInstance.GlobalIoManager.GetLogFileName(), false, 10485760L);
            Logger.RegisterLogger(_fileLogger);

            // Each window is loaded and then shown; if Show fails, the application shuts down and
            // no further windows are created.
            for (var i = 0; i < _etherCatSuiteWindows.Length; ++i)
            {
                _etherCatSuiteWindows[i] = new EtherCatSuiteWindow();

                _etherCatSuiteWindows[i].Load(this);
                // Show returns true when Load has already closed the window early, so only a
                // failed DIAG connection reaches Shutdown.
                if (!_etherCatSuiteWindows[i].Show())
                {
                    Shutdown();
                    return;
                }
            }
        }

        /// <summary>
        /// Centres the window over the owner window and then moves it inside the working area of
        /// the monitor that holds the owner. Example: owner left 100 and width 800 with a 400-wide
        /// window gives X = 100 + (800 - 400) / 2 = 300; if X were 1700 and the working area ended
        /// at 1920, X would become 1520.
        /// </summary>
        public void AdjustWindowLocation(Window window)
        {
            RECT rect;
            // If GetWindowRect fails, for example because there is no owner handle, an all-zero
            // rectangle makes the window open centred on the screen.
            if (!GetWindowRect(OwnerHWnd, out rect))
            {
                rect = new RECT();
            }
            int left = rect.left;
            int top = rect.top;
            int width = rect.right - rect.left;
            int height = rect.bottom - rect.top;

            // if the owner window has not exist
            if ((left == 0) && (top == 0) && (width == 0) && (height == 0))
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            var point = new Point(left + ((width - window.Width) / 2), top + ((height - window.Height) / 2));
            var screen = System.Windows.Forms.Screen.FromHandle(OwnerHWnd);
            // The left and top edges are checked first; because of the else-if, a window larger
            // than the working area stays aligned to the left or top edge.
            if (point.X < screen.WorkingArea.X)
            {
                point.X = screen.WorkingArea.X;
            }
            else if (screen.WorkingArea.Right < (point.X + window.Width))
            {
                point.X = screen.WorkingArea.Right - window.Width;
            }
            if (point.Y < screen.WorkingArea.Y)
            {
                point.Y = screen.WorkingArea.Y;
            }
            else if (screen.WorkingArea.Bottom < (point.Y + window.Height))
            {
                point.Y = screen.WorkingArea.Bottom - window.Height;
            }
            // Manual is required for Left and Top to take effect; with CenterScreen they would be
            // ignored.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = point.X;
            window.Top = point.Y;
        }

        /// <summary>
        /// Either ends the process with a mapped exit code or shows a generic error message box and
        /// lets the application continue.
        /// </summary>
        private void ProcessExpectedException(Exception exception)
        {
            // Any failure while handling is swallowed, so the handler never throws from inside the
            // unhandled-exception events.
            try
            {
                // Exit path: clears the icon cache and, in SET mode, re-enables the host window
                // before Environment.Exit, because the normal close path will not run.
                if (ExitCodeUtility.CheckExitCode(exception))
                {
                    // exit
                    EcViewResources.EcIconManager.Instance.ClearCache();
                    if (BootMode.SET == ViewModelSettings.BootMode)
                    {
                        if (IntPtr.Zero != OwnerHWnd)
                        {
                            bool ret = EnableWindow(OwnerHWnd, true);
                        }
                    }
                    Environment.Exit(ExitCodeUtility.GetExitCode(exception));
                }
                else
                {
                    IDialogService dialogService = ServiceLocator.Resolve<IDialogService>();
                    // If the foreground window does not belong to this application, vm stays null
                    // and the message box has no view model owner.
                    Window window = GetWindowFromHandle(GetForegroundWindow());
                    ViewModelBase vm = null;
                    if (null != window)
                    {
                        vm = window.DataContext as ViewModelBase;
                    }

                    // PathTooLongException gets its own message text; every other exception gets
                    // the same generic text.
                    if (exception is PathTooLongException)
                    {
                        // path too long
                        dialogService.ShowMessageBox(vm,
                            EcLanguageManager.Instance[200302].Text,
                            EcDefaultSettings.ProductName,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // failed to operate
                        dialogService.ShowMessageBox(vm,
                            EcLanguageManager.Instance[200301].Text,
                            EcDefaultSettings.ProductName,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Searches the application's open windows for the one whose native handle equals hwnd;
        /// returns null when none matches.
        /// </summary>
        private Window GetWindowFromHandle(IntPtr hwnd)
        {
            foreach (Window window in Application.Current.Windows)
            {
                var wndInst = new WindowInteropHelper(window);
                if (wndInst.Handle == hwnd)
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// Attached to each main window's Closed event in EtherCatSuiteWindow.Load, so sender is
        /// the window that has just closed.
        /// </summary>
        public void OnClose(object sender, EventArgs eventArgs)
        {
            // Iterate and set window to null that is currently being closed
            for (var i = 0; i < _etherCatSuiteWindows.Length; ++i)
            {
                if ((null != _etherCatSuiteWindows[i]) && (_etherCatSuiteWindows[i].MainWindow == sender))
                {
                    // *Need _etherCatSuiteWindows[i] contained in while closing, because view models reference the member- let the view model cleanup the window first
                    _etherCatSuiteWindows[i].OnClose(null, null);

                    // Now dispose contained vm, view reference
                    _etherCatSuiteWindows[i].Dispose();
                    // A null slot marks the window as closed for the shutdown check below.
                    _etherCatSuiteWindows[i] = null;
                }
            }

            // if closing window is last open window, shutdown application
            if (_etherCatSuiteWindows.Length == _etherCatSuiteWindows.Count(t => (null == t)))
            {
                // unregister logger
                Logger.UnregisterLogger(_fileLogger);
                _fileLogger.Close();

                ServiceLocator.UnRegisterSingleton<IWindowViewModelMappings, WindowViewModelMappings>();
                ServiceLocator.UnRegisterSingleton<IDialogService, DialogService>();

                // Dispose then releases the logger object and AppInstance before the WPF
                // application shuts down.
                Dispose();
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Engine notifications go to the view model of slot 0, and only when the application holds
        /// exactly one window slot.
        /// </summary>
        public void HandleEniEngineNotification(EcEniEngineCode code, params object[] args)
        {
            if (1 == _etherCatSuiteWindows.Length)
            {
                _etherCatSuiteWindows[0].MainDialogVm.HandleEniEngineNotification(code, args);
            }
        }

        public void HandleCoreNotification(SeldaLorCode code, params object[] args)
        {
            if (1 == _etherCatSuiteWindows.Length)
            {
                _etherCatSuiteWindows[0].MainDialogVm.HandleCoreNotification(code, args);
            }
        }

        /// <summary>
        /// Adds the listed engine and core notification codes to
        /// ViewModelSettings.HiddenEniEngineCodes and HiddenCoreCodes.
        /// </summary>
        private void SetHiddenWindowMessages()
        {
            // EcEniEngine
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.PropertyChanged);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.MultiChannelLoggingNotification);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.EniFilenameChanged);     // File path is not change with this implement
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.EniNameChanged);     // File path is not change with this implement
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.ConfiguredDeviceAddressChanged);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.GroupAddedToEni);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.GroupRemovedFromEni);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.ConfiguredDeviceAddressChanging);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.PropertyChanging);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.ExposedModuleRemovedFromMaster);
            ViewModelSettings.HiddenEniEngineCodes.Add(EcEniEngineCode.SlaveRemovedFromEni);

            // SeldaLor
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.SettingMasterParameters);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.ActionStartingMaster);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.ActionStoppingMaster);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.ActionSettingStatePreOp);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.ActionSettingStateSafeOp);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.ActionSettingStateOp);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.EcFile);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.EddFile);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.TextFile);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.AcpiFile);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.SlaveInformation);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.SdoInformation);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.DcInformation);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.MailboxInformation);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.MultiChannelLoggingWarning);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.InterfaceSettings);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.ConfigurationFinished);
            ViewModelSettings.HiddenCoreCodes.Add(SeldaLorCode.EmergencyInformation);
        }

        /// <summary>
        /// The mode is DIAG only when the boot parameter equals ExecTypeDiag; if the parameter is
        /// missing or has any other value, the mode is SET.
        /// </summary>
        private void InitializeBootMode(string[] commandLine)
        {
            if (EcXmlUtility.CmdLineIsParamSet(commandLine, EcUtility.CmdLineTypeBoot))
            {
                string boot = EcXmlUtility.CmdLineGetParamValue(commandLine, EcUtility.CmdLineTypeBoot);
                if (EcUtility.ExecTypeSet == boot)
                {
                    ViewModelSettings.BootMode = BootMode.SET;
                }
                else if (EcUtility.ExecTypeDiag == boot)
                {
                    ViewModelSettings.BootMode = BootMode.DIAG;
                }
                else
                {
                    ViewModelSettings.BootMode = BootMode.SET;
                }
            }
            else
            {
                // default
                ViewModelSettings.BootMode = BootMode.SET;
            }
        }

        /// <summary>
        /// Only "MXF" selects MXFECInfo; "EC92", any other value (the comparison is case-sensitive)
        /// or a missing parameter selects RJ71EC92Info.
        /// </summary>
        public void InitializeMainDeviceInfo(string[] commandLine)
        {
            if (!EcXmlUtility.CmdLineIsParamSet(commandLine, EcUtility.CmdLineTypeUnit))
            {
                ViewModelSettings.MainDeviceInfo = new EcUtility.RJ71EC92Info();
                return;
            }

            switch (EcXmlUtility.CmdLineGetParamValue(commandLine, EcUtility.CmdLineTypeUnit))
            {
                case "EC92" :
                    ViewModelSettings.MainDeviceInfo = new EcUtility.RJ71EC92Info();
                    break;
                case "MXF" :
                    ViewModelSettings.MainDeviceInfo = new EcUtility.MXFECInfo();
                    break;
                default :
                    ViewModelSettings.MainDeviceInfo = new EcUtility.RJ71EC92Info();
                    break;
            }

            return;
        }

        /// <summary>
        /// Carried in COPYDATASTRUCT32.dwData so the receiving window can tell a launch from a
        /// close.
        /// </summary>
        public enum SendNotifyType : uint
        {
            Launch = 1,
            Close = 2,
        };

        /// <summary>
        /// Explicit offsets 0, 4 and 8 give the layout of the Win32 COPYDATASTRUCT in a 32-bit
        /// process: dwData, then the byte count cbData, then the data pointer lpData.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct COPYDATASTRUCT32
        {
            [FieldOffset(0)]
            public UInt32 dwData;
            [FieldOffset(4)]
            public UInt32 cbData;
            [FieldOffset(8)]
            public IntPtr lpData;
        }

        /// <summary>
        /// Sends the window's native handle as eight hex digits, for example 0x1A2B as "00001A2B",
        /// in ANSI with a terminating null, so cbData is 8 + 1 = 9. The unmanaged copy is freed
        /// after SendMessage returns; a null window sends nothing.
        /// </summary>
        public void SendNotify(SendNotifyType notifyType, Window window)
        {
            if (null != window)
            {
                var copyData = new COPYDATASTRUCT32();
                var wndInst = new WindowInteropHelper(window);
                string handle = wndInst.Handle.ToString("X8");
                copyData.dwData = (UInt32)notifyType;
                copyData.lpData = Marshal.StringToHGlobalAnsi(handle);
                copyData.cbData = (UInt32)(handle.Length + 1);
                SendCopyData(MsgHWnd, ref copyData);
                Marshal.FreeHGlobal(copyData.lpData);
            }
        }

        /// <summary>
        /// Skipped when hWnd is IntPtr.Zero, which is the case whenever MsgHWnd was not given on
        /// the command line.
        /// </summary>
        private void SendCopyData(IntPtr hWnd, ref COPYDATASTRUCT32 copyData)
        {
            if (IntPtr.Zero != hWnd)
            {
                SendMessage(hWnd, EcUtility.WM_COPYDATA, IntPtr.Zero, ref copyData);
            }
        }
    }
}
