using System.Windows;
using EcViewModel.DialogsVM;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of EditEmiFilesDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class EditEmiFilesDialog : Window
    {
        public EditEmiFilesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A tree view's selection cannot be bound, so it is handed to the view model here.
        /// </summary>
        private void OnSelectedEntryChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var viewModel = DataContext as EditEmiFilesDialogViewModel;
            if (viewModel != null)
                viewModel.SelectedEntry = e.NewValue as EditEmiFilesDialogEntry;
        }
    }
}
