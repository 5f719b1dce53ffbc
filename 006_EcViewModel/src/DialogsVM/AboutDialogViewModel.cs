using Mileria.Version;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Shows the product name, version, company and copyright.
    /// </summary>
    public class AboutDialogViewModel : DialogViewModelBase
    {
        public AboutDialogViewModel(MainDialogViewModel mainDialogVm)
        {
            DisplayName = EcDefaultSettings.ProductName;
        }

        /// <summary>
        /// These getters read the static values on every get; nothing is cached here.
        /// </summary>
        public string ProductName
        {
            get { return EcDefaultSettings.ProductName; }
        }

        public string Version
        {
            get { return AppVersion.Version; }
        }

        public string Company
        {
            get { return AppVersion.Company; }
        }

        public string Copyright
        {
            get { return AppVersion.Copyright; }
        }
    }
}
