using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of NotificationTriggerEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class NotificationTriggerEditDialog : Window
    {
        public NotificationTriggerEditDialog()
        {
            InitializeComponent();
        }
    }
}
