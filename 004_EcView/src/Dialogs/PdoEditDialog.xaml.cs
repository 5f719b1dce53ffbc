using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of PdoEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class PdoEditDialog : Window
    {
        public PdoEditDialog()
        {
            InitializeComponent();
        }
    }
}
