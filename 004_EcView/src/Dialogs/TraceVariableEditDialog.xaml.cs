using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of TraceVariableEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class TraceVariableEditDialog : Window
    {
        public TraceVariableEditDialog()
        {
            InitializeComponent();
        }
    }
}
