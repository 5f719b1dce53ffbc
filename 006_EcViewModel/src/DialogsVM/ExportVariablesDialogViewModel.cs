using System.Collections.Generic;
using System.Linq;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lets the user pick the format of a process-variable export.
    /// </summary>
    public class ExportVariablesDialogViewModel : DialogViewModelBase
    {
        public ExportVariablesDialogViewModel(List<VariablesExportFormat> formats)
        {
            Formats = formats;
            // Preselects the first format; with an empty list SelectedFormat is null and CanOk
            // keeps OK disabled.
            SelectedFormat = formats.FirstOrDefault();
        }

        public List<VariablesExportFormat> Formats { get; private set; }

        public VariablesExportFormat SelectedFormat { get; set; }

        public override bool CanOk
        {
            get { return SelectedFormat != null; }
        }
    }
}
