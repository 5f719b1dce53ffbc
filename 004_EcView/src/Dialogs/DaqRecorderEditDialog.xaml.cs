using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of DaqRecorderEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class DaqRecorderEditDialog : Window
    {
        public DaqRecorderEditDialog()
        {
            InitializeComponent();
        }
    }
}
