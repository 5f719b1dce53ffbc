using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of MasterSyncUnitEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class MasterSyncUnitEditDialog : Window
    {
        public MasterSyncUnitEditDialog()
        {
            InitializeComponent();
        }
    }
}
