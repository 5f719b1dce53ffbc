using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of CaptureFileDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class CaptureFileDialog : Window
    {
        public CaptureFileDialog()
        {
            InitializeComponent();
        }
    }
}
