using System.Windows.Input;
using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Base of the modal dialog view models: the OK and Cancel commands close the dialog through
    /// RequestClose and leave the result in DialogResult. Closing the window any other way counts as
    /// Cancel.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase
    {
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;

        protected DialogViewModelBase()
        {
            DialogResult = DialogResultType.Cancel;
        }

        public DialogResultType DialogResult { get; protected set; }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(param => Ok(), param => CanOk)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => Cancel())); }
        }

        /// <summary>
        /// Whether the entered data may be accepted.
        /// </summary>
        public virtual bool CanOk
        {
            get { return true; }
        }

        /// <summary>
        /// Called before the dialog closes with OK; false keeps it open.
        /// </summary>
        protected virtual bool OnOk()
        {
            return true;
        }

        public void Ok()
        {
            if (!CanOk || !OnOk())
                return;
            DialogResult = DialogResultType.OK;
            OnRequestClose();
        }

        public void Cancel()
        {
            DialogResult = DialogResultType.Cancel;
            OnRequestClose();
        }
    }
}
