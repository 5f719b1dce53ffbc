using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of EditTopologyDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class EditTopologyDialog : Window
    {
        public EditTopologyDialog()
        {
            InitializeComponent();
        }
    }
}
