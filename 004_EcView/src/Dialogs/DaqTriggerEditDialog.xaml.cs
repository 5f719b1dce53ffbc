using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of DaqTriggerEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class DaqTriggerEditDialog : Window
    {
        public DaqTriggerEditDialog()
        {
            InitializeComponent();
        }
    }
}
