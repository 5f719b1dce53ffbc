using System.Windows;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Shows dialogs, message boxes and file dialogs for view models. An owner view model picks the
    /// window the dialog belongs to.
    /// </summary>
    public interface IDialogService
    {
        void SetOwnerWindow(IWindowWrapper ownerWindow);

        IWindowWrapper GetOwnerWindow();

        bool? ShowDialog(object ownerViewModel, ViewModelBase viewModel);

        MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption,
                                        MessageBoxButton button, MessageBoxImage icon);

        bool ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog);

        bool ShowSaveFileDialog(object ownerViewModel, ISaveFileDialog saveFileDialog);

        bool ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog);

        void ShowPrintPreviewDialog(object ownerViewModel, PrintPreviewDialogViewModel printPreviewDialog);
    }
}
