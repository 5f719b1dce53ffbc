using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of EoeEndpointDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class EoeEndpointDialog : Window
    {
        public EoeEndpointDialog()
        {
            InitializeComponent();
        }
    }
}
