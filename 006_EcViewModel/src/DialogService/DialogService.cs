using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Shows the window that IWindowViewModelMappings names for a dialog view model, modal and owned
    /// by the window of the owner view model.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// The counter is static and shared by all DialogService instances. Nested modals add up: a
        /// message box over a dialog counts 2.
        /// </summary>
        private static int _modalDialogCount;
        private IWindowWrapper _ownerWindow;

        /// <summary>
        /// True while any modal dialog or message box of this service is open.
        /// </summary>
        public static bool IsShowModalDialog
        {
            get { return _modalDialogCount > 0; }
        }

        public void SetOwnerWindow(IWindowWrapper ownerWindow)
        {
            _ownerWindow = ownerWindow;
        }

        public IWindowWrapper GetOwnerWindow()
        {
            return _ownerWindow;
        }

        public bool? ShowDialog(object ownerViewModel, ViewModelBase viewModel)
        {
            // Throws InvalidOperationException when no IWindowViewModelMappings is registered. The
            // window type needs a public parameterless constructor for Activator.
            Type windowType = ServiceLocator.Resolve<IWindowViewModelMappings>().GetWindowTypeFromViewModelType(viewModel.GetType());
            Window dialog = (Window)Activator.CreateInstance(windowType);
            dialog.DataContext = viewModel;
            dialog.Owner = FindOwnerWindow(ownerViewModel);

            // Removed in finally, so the view model keeps no handler to a closed window. A later
            // RequestClose then does not close it again.
            EventHandler onRequestClose = (sender, args) => dialog.Close();
            viewModel.RequestClose += onRequestClose;
            // Raised before the blocking ShowDialog and lowered in finally, so the count returns
            // to zero even when ShowDialog throws.
            _modalDialogCount++;
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                _modalDialogCount--;
                viewModel.RequestClose -= onRequestClose;
            }
        }

        public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption,
                                               MessageBoxButton button, MessageBoxImage icon)
        {
            Window owner = FindOwnerWindow(ownerViewModel);
            _modalDialogCount++;
            try
            {
                // Without an owner window the message box is not tied to any window.
                return owner != null
                           ? MessageBox.Show(owner, messageBoxText, caption, button, icon)
                           : MessageBox.Show(messageBoxText, caption, button, icon);
            }
            finally
            {
                _modalDialogCount--;
            }
        }

        public bool ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
        {
            // The using releases the Windows Forms dialog once its result has been read.
            using (var dialog = new OpenFileDialog(openFileDialog))
            {
                return ShowModal(() => dialog.ShowDialog(FindOwnerWrapper(ownerViewModel))) == System.Windows.Forms.DialogResult.OK;
            }
        }

        public bool ShowSaveFileDialog(object ownerViewModel, ISaveFileDialog saveFileDialog)
        {
            using (var dialog = new SaveFileDialog(saveFileDialog))
            {
                return ShowModal(() => dialog.ShowDialog(FindOwnerWrapper(ownerViewModel))) == System.Windows.Forms.DialogResult.OK;
            }
        }

        public bool ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog)
        {
            using (var dialog = new FolderBrowserDialog(folderBrowserDialog))
            {
                return ShowModal(() => dialog.ShowDialog(FindOwnerWrapper(ownerViewModel))) == System.Windows.Forms.DialogResult.OK;
            }
        }

        public void ShowPrintPreviewDialog(object ownerViewModel, PrintPreviewDialogViewModel printPreviewDialog)
        {
            // ShowDialog blocks inside the using, so the XPS file stays open while the viewer
            // shows it. It is closed only after the window closes.
            using (var xps = new XpsDocument(printPreviewDialog.FileName, FileAccess.Read))
            {
                var window = new Window
                                 {
                                     Title = printPreviewDialog.Title,
                                     Content = new DocumentViewer { Document = xps.GetFixedDocumentSequence() },
                                     Owner = FindOwnerWindow(ownerViewModel),
                                     WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                     ShowInTaskbar = false
                                 };
                // The preview has no result; the returned value is dropped.
                ShowModal(() => window.ShowDialog());
            }
        }

        /// <summary>
        /// Keeps the modal count balanced around any show call, including one that throws.
        /// </summary>
        private static T ShowModal<T>(Func<T> show)
        {
            _modalDialogCount++;
            try
            {
                return show();
            }
            finally
            {
                _modalDialogCount--;
            }
        }

        /// <summary>
        /// The window whose data context is the owner view model; else the registered owner window;
        /// else the application's main window.
        /// </summary>
        private Window FindOwnerWindow(object ownerViewModel)
        {
            Application application = Application.Current;
            if (application == null)
                return null;

            if (ownerViewModel != null)
            {
                // Only visible windows count. ReferenceEquals ignores any Equals override of the
                // view model.
                Window window = application.Windows.Cast<Window>().FirstOrDefault(w => w.IsVisible && ReferenceEquals(w.DataContext, ownerViewModel));
                if (window != null)
                    return window;
            }

            var wpfOwner = _ownerWindow as IWpfWindowWrapper;
            if (wpfOwner != null && wpfOwner.Window != null && wpfOwner.Window.IsVisible)
                return wpfOwner.Window;

            Window mainWindow = application.MainWindow;
            return mainWindow != null && mainWindow.IsVisible ? mainWindow : null;
        }

        private IWindowWrapper FindOwnerWrapper(object ownerViewModel)
        {
            Window window = FindOwnerWindow(ownerViewModel);
            // When no visible WPF window is found, falls back to the registered wrapper, which may
            // be null. A null owner shows the file dialog without an owner.
            return window != null ? new WpfWindowWrapper(window) : _ownerWindow;
        }
    }
}
