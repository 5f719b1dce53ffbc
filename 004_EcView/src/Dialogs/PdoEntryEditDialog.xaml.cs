using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of PdoEntryEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class PdoEntryEditDialog : Window
    {
        public PdoEntryEditDialog()
        {
            InitializeComponent();
        }
    }
}
