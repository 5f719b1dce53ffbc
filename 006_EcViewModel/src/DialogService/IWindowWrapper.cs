using System;
using System.Windows;
using System.Windows.Interop;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// A window the dialogs are owned by, known by its native handle.
    /// </summary>
    public interface IWindowWrapper
    {
        IntPtr Handle { get; }
    }

    public interface IWpfWindowWrapper : IWindowWrapper
    {
        Window Window { get; }
    }

    public class WpfWindowWrapper : IWpfWindowWrapper
    {
        public WpfWindowWrapper(Window window)
        {
            Window = window;
        }

        public Window Window { get; private set; }

        public IntPtr Handle
        {
            get { return Window == null ? IntPtr.Zero : new WindowInteropHelper(Window).Handle; }
        }
    }

    /// <summary>
    /// Hands a native window handle to Windows Forms dialogs as their owner.
    /// </summary>
    public class Win32WindowHelper : System.Windows.Forms.IWin32Window
    {
        public Win32WindowHelper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
