using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of ChangeSlaveDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class ChangeSlaveDialog : Window
    {
        public ChangeSlaveDialog()
        {
            InitializeComponent();
        }
    }
}
