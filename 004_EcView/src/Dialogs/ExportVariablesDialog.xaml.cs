using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of ExportVariablesDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class ExportVariablesDialog : Window
    {
        public ExportVariablesDialog()
        {
            InitializeComponent();
        }
    }
}
