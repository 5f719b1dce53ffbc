/*
 * Puts the main control into the window and hooks the native message loop so that another process
 * can close the window. A WM_COPYDATA message whose wParam equals Close shuts the window, but only
 * when no non-pane owned window and no modal dialog is open. The hook is added once the HWND
 * exists and is removed when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using EcViewModel;
using EcViewModel.DialogService;
using Infragistics.Windows.DockManager;

namespace EcView
{
    /// <summary>
    /// MainDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class MainDialog : Window
    {
        /// <summary>
        /// Values expected in wParam of an incoming WM_COPYDATA; only Close is acted on.
        /// </summary>
        public enum RecieveNotifyType : uint
        {
            Close                 = 1
        }

        /// <summary>
        /// WndProcの帰り値
        /// </summary>
        public enum WndProcResult
        {
            /// <summary>
            /// 何もしない
            /// </summary>
            NonProc              = 0,
            /// <summary>
            /// Returned to the sender of WM_COPYDATA when a close request was accepted.
            /// </summary>
            CopyDataCompleted    = 2
        }

        private HwndSource _hwndSource;
        public MainDialogCtrl MainDialogCtrl { get; private set; }

        public MainDialog()
        {
            this.InitializeComponent();
            MainDialogCtrl = new MainDialogCtrl();
            _mainDialogCtrl.Content = MainDialogCtrl;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The HWND only exists from this point on, so the hook cannot be added in the
            // constructor.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                _hwndSource = source;
                _hwndSource.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var retVal = IntPtr.Zero;

            // Close (1) is widened to IntPtr, so only a wParam of exactly 1 matches; every other
            // message is left unhandled with a zero result.
            if (EcUtility.WM_COPYDATA == msg && IsProcessCopyData() && (IntPtr) (uint) RecieveNotifyType.Close == wParam)
            {
                handled = true;
                retVal = (IntPtr) (int) WndProcResult.CopyDataCompleted;
                this.Close();
            }

            return retVal;
        }

        private bool IsProcessCopyData()
        {
            var existSubWindow = false;
            // Owned windows holding a PaneToolWindow are skipped so they do not block closing; any
            // other owned window does block it.
            foreach (Window window in OwnedWindows)
            {
                if (window.Content is PaneToolWindow)
                    continue;

                existSubWindow = true;
                break;
            }

            return !existSubWindow && !DialogService.IsShowModalDialog;
        }

        protected override void OnClosed(EventArgs e)
        {
            // This is null if OnSourceInitialized found no HwndSource; removing the hook stops
            // WndProc from being called after close.
            if (_hwndSource != null)
                _hwndSource.RemoveHook(WndProc);
            
            base.OnClosed(e);
        }
    }
}
