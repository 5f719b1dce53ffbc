using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of LineCrossedDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class LineCrossedDialog : Window
    {
        public LineCrossedDialog()
        {
            InitializeComponent();
        }
    }
}
