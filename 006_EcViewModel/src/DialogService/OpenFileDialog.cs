using System.Windows.Forms;
using EcResources.Logger;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Encapsulates an OpenFileDialog.
    /// </summary>
    public class OpenFileDialog : System.IDisposable
    {
        private readonly IOpenFileDialog _openFileDialog;
        private System.Windows.Forms.OpenFileDialog _concreteOpenFileDialog;

        public OpenFileDialog(IOpenFileDialog openFileDialog)
        {
            // When this check fails the constructor stops here and leaves both fields null, so
            // ShowDialog returns Cancel at its own null check.
            if (InternalError.AssertArgument(openFileDialog != null, "OpenFileDialog: openFileDialog is null!")) return;

            _openFileDialog = openFileDialog;

            // ViewModelSettings.WorkingDirectory, when not null, takes precedence over the
            // caller's InitialDirectory.
            _concreteOpenFileDialog = new System.Windows.Forms.OpenFileDialog
                                      {
                                          AddExtension = openFileDialog.AddExtension,
                                          CheckFileExists = openFileDialog.CheckFileExists,
                                          CheckPathExists = openFileDialog.CheckPathExists,
                                          DefaultExt = openFileDialog.DefaultExt,
                                          FileName = openFileDialog.FileName,
                                          Filter = openFileDialog.Filter,
                                          InitialDirectory = ViewModelSettings.WorkingDirectory ?? openFileDialog.InitialDirectory,
                                          Title = openFileDialog.Title,
                                          RestoreDirectory = openFileDialog.RestoreDirectory,
                                          Multiselect = openFileDialog.Multiselect
                                      };
        }

        public DialogResult ShowDialog(IWindowWrapper owner)
        {
            if (InternalError.Assert(_concreteOpenFileDialog != null, "ShowDialog: _concreteOpenFileDialog is null!"))
                return DialogResult.Cancel;

            var returnValue = DialogResult.Cancel;
            
            // In PexMode no dialog is shown and the result stays Cancel.
            if (!InternalError.PexMode)
            {
                returnValue = owner == null
                                  ? _concreteOpenFileDialog.ShowDialog()
                                  : _concreteOpenFileDialog.ShowDialog(new Win32WindowHelper(owner.Handle));
            }

            // These are copied back whatever the result, so callers must check the returned
            // DialogResult before using the names.
            _openFileDialog.FileName = _concreteOpenFileDialog.FileName;
            _openFileDialog.FileNames = _concreteOpenFileDialog.FileNames;

            return returnValue;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~OpenFileDialog()
        {
            Dispose(false);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the dialog. The finalizer path must not touch
            // other managed objects.
            if (!disposing) return;
            if (_concreteOpenFileDialog == null) return;

            _concreteOpenFileDialog.Dispose();
            // Setting this to null makes a second Dispose a no-op.
            _concreteOpenFileDialog = null;
        }
    }
}
