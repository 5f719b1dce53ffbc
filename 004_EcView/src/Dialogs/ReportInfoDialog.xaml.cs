using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of ReportInfoDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class ReportInfoDialog : Window
    {
        public ReportInfoDialog()
        {
            InitializeComponent();
        }
    }
}
