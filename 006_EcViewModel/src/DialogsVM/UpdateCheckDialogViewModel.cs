using Mileria.Version;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Shows the installed version and lets the user switch off the update check at start.
    /// </summary>
    public class UpdateCheckDialogViewModel : DialogViewModelBase
    {
        public UpdateCheckDialogViewModel(MainDialogViewModel mainDialogVm)
        {
        }

        public string CurrentVersion
        {
            get { return AppVersion.Version; }
        }

        public bool DisableUpdateCheck
        {
            get { return ViewModelSettings.DisableUpdateCheck; }
            set { ViewModelSettings.DisableUpdateCheck = value; }
        }
    }
}
