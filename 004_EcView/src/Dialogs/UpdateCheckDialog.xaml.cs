using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of UpdateCheckDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class UpdateCheckDialog : Window
    {
        public UpdateCheckDialog()
        {
            InitializeComponent();
        }
    }
}
