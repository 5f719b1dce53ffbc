using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of FoeFileDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class FoeFileDialog : Window
    {
        public FoeFileDialog()
        {
            InitializeComponent();
        }
    }
}
