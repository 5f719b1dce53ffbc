using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of InitCmdEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class InitCmdEditDialog : Window
    {
        public InitCmdEditDialog()
        {
            InitializeComponent();
        }
    }
}
