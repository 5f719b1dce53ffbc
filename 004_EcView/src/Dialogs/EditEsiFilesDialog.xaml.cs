using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of EditEsiFilesDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class EditEsiFilesDialog : Window
    {
        public EditEsiFilesDialog()
        {
            InitializeComponent();
        }
    }
}
