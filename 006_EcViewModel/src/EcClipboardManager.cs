using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace EcViewModel
{
    /// <summary>
    /// One clipboard for the tree: a pending cut is kept in this process only (local data), a copy
    /// goes to the system clipboard (global data) so that another instance can paste it. Setting
    /// either one replaces the other. The listener hears of every change of the registered formats,
    /// also those made by other programs.
    /// </summary>
    public class EcClipboardManager
    {
        private const int WmClipboardUpdate = 0x031D;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        private static EcClipboardManager _instance;

        private readonly List<string> _formats = new List<string>();
        private readonly Dictionary<string, object> _localData = new Dictionary<string, object>();
        private Action _listener;
        private HwndSource _clipboardWindow;

        public static EcClipboardManager Instance
        {
            get { return _instance ?? (_instance = new EcClipboardManager()); }
        }

        private EcClipboardManager()
        {
        }

        public void AddFormat(string format)
        {
            if (!_formats.Contains(format))
                _formats.Add(format);
        }

        public void SetListener(Action listener)
        {
            _listener = listener;
            if (_clipboardWindow != null)
                return;

            // A message-only window receives WM_CLIPBOARDUPDATE for changes made by any program.
            var parameters = new HwndSourceParameters("EcClipboardManager") { ParentWindow = new IntPtr(-3) };
            _clipboardWindow = new HwndSource(parameters);
            _clipboardWindow.AddHook(WndProc);
            AddClipboardFormatListener(_clipboardWindow.Handle);
        }

        public void SetText(string text)
        {
            Clipboard.SetText(text ?? string.Empty);
        }

        public void SetLocalData(string format, object data)
        {
            _localData.Clear();
            _localData[format] = data;
            if (HasSystemData())
                Clipboard.Clear();
            Notify();
        }

        public object GetLocalData(string format)
        {
            object data;
            return _localData.TryGetValue(format, out data) ? data : null;
        }

        public void SetData(string format, object data)
        {
            _localData.Clear();
            Clipboard.SetData(format, data);
            Notify();
        }

        public object GetData(string format)
        {
            try
            {
                return Clipboard.ContainsData(format) ? Clipboard.GetData(format) : null;
            }
            catch (ExternalException)
            {
                // The clipboard is opened by another program right now.
                return null;
            }
        }

        /// <summary>
        /// Drops the pending cut and this program's data on the system clipboard; other programs'
        /// clipboard content stays.
        /// </summary>
        public void Clear()
        {
            _localData.Clear();
            if (HasSystemData())
                Clipboard.Clear();
            Notify();
        }

        private bool HasSystemData()
        {
            try
            {
                return _formats.Any(Clipboard.ContainsData);
            }
            catch (ExternalException)
            {
                return false;
            }
        }

        private void Notify()
        {
            if (_listener != null)
                _listener();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmClipboardUpdate)
                Notify();
            return IntPtr.Zero;
        }
    }
}
