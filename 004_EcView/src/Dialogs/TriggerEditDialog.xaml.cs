using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of TriggerEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class TriggerEditDialog : Window
    {
        public TriggerEditDialog()
        {
            InitializeComponent();
        }
    }
}
