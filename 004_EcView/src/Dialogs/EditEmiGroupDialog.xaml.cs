using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of EditEmiGroupDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class EditEmiGroupDialog : Window
    {
        public EditEmiGroupDialog()
        {
            InitializeComponent();
        }
    }
}
