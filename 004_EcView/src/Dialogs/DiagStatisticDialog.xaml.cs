using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// The window of DiagStatisticDialogViewModel (WindowViewModelMappings).
    /// </summary>
    public partial class DiagStatisticDialog : Window
    {
        public DiagStatisticDialog()
        {
            InitializeComponent();
        }
    }
}
