using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of GroupDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class GroupDialog : Window
    {
        public GroupDialog()
        {
            InitializeComponent();
        }
    }
}
