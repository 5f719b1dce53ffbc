using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of CyclicTaskEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class CyclicTaskEditDialog : Window
    {
        public CyclicTaskEditDialog()
        {
            InitializeComponent();
        }
    }
}
