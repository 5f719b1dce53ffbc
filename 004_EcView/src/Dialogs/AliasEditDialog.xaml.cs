using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of AliasEditDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class AliasEditDialog : Window
    {
        public AliasEditDialog()
        {
            InitializeComponent();
        }
    }
}
