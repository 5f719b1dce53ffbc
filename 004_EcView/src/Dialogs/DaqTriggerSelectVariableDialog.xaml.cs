using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of DaqTriggerSelectVariableDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class DaqTriggerSelectVariableDialog : Window
    {
        public DaqTriggerSelectVariableDialog()
        {
            InitializeComponent();
        }
    }
}
