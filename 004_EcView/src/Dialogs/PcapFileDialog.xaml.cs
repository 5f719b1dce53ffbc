using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of PcapFileDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class PcapFileDialog : Window
    {
        public PcapFileDialog()
        {
            InitializeComponent();
        }
    }
}
