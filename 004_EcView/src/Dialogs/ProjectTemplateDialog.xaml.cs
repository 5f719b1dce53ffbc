using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of ProjectTemplateDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class ProjectTemplateDialog : Window
    {
        public ProjectTemplateDialog()
        {
            InitializeComponent();
        }
    }
}
