using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of ConnectionOptionsDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class ConnectionOptionsDialog : Window
    {
        public ConnectionOptionsDialog()
        {
            InitializeComponent();
        }
    }
}
