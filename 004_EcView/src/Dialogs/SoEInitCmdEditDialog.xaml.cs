using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of SoEInitCmdEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class SoEInitCmdEditDialog : Window
    {
        public SoEInitCmdEditDialog()
        {
            InitializeComponent();
        }
    }
}
