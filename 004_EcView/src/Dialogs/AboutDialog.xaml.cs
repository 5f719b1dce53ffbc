using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of AboutDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
