using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of PortSelectDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class PortSelectDialog : Window
    {
        public PortSelectDialog()
        {
            InitializeComponent();
        }
    }
}
