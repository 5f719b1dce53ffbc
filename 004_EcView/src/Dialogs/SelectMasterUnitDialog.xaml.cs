using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of SelectMasterUnitDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class SelectMasterUnitDialog : Window
    {
        public SelectMasterUnitDialog()
        {
            InitializeComponent();
        }
    }
}
