using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of SlaveSelectDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class SlaveSelectDialog : Window
    {
        public SlaveSelectDialog()
        {
            InitializeComponent();
        }
    }
}
