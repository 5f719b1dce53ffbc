using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of ProgressDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }
    }
}
