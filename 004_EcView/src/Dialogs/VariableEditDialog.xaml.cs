using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of VariableEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class VariableEditDialog : Window
    {
        public VariableEditDialog()
        {
            InitializeComponent();
        }
    }
}
