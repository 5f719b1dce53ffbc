using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of MasterDiffDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class MasterDiffDialog : Window
    {
        public MasterDiffDialog()
        {
            InitializeComponent();
        }
    }
}
