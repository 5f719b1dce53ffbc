/*
 * Wraps a Windows Forms save-file dialog behind an ISaveFileDialog settings object. The
 * constructor copies the wrapper's options into a concrete dialog. ShowDialog runs it and writes
 * the chosen file name and names back into the same object. Dispose releases the concrete dialog,
 * after which ShowDialog returns Cancel.
 */
using System.Windows.Forms;
using EcResources.Logger;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Encapsulates an SaveFileDialog.
    /// </summary>
    public class SaveFileDialog : System.IDisposable
    {
        private readonly ISaveFileDialog _saveFileDialog;
        private System.Windows.Forms.SaveFileDialog _concreteSaveFileDialog;

        public SaveFileDialog(ISaveFileDialog saveFileDialog)
        {
            // If the assert call reports a null argument, the constructor stops here and both
            // fields stay null, so ShowDialog later returns Cancel.
            if (InternalError.AssertArgument(saveFileDialog != null, "SaveFileDialog: saveFileDialog is null!")) return;

            _saveFileDialog = saveFileDialog;

            _concreteSaveFileDialog = new System.Windows.Forms.SaveFileDialog
                                      {
                                          AddExtension = saveFileDialog.AddExtension,
                                          CheckFileExists = saveFileDialog.CheckFileExists,
                                          CheckPathExists = saveFileDialog.CheckPathExists,
                                          DefaultExt = saveFileDialog.DefaultExt,
                                          FileName = saveFileDialog.FileName,
                                          Filter = saveFileDialog.Filter,
                                          InitialDirectory = ViewModelSettings.WorkingDirectory ?? saveFileDialog.InitialDirectory,
                                          Title = saveFileDialog.Title,
                                          RestoreDirectory = saveFileDialog.RestoreDirectory,
                                          OverwritePrompt = saveFileDialog.OverwritePrompt,
                                          CreatePrompt = saveFileDialog.CreatePrompt
                                      };
        }

        public DialogResult ShowDialog(IWindowWrapper owner)
        {
            if (InternalError.Assert(_concreteSaveFileDialog != null, "ShowDialog: _concreteSaveFileDialog is null!"))
                return DialogResult.Cancel;

            var returnValue = DialogResult.Cancel;
            
            // With InternalError.PexMode set no window opens and the result stays Cancel, but the
            // write-back below still runs.
            if (!InternalError.PexMode)
            {
                returnValue = owner == null
                                  ? _concreteSaveFileDialog.ShowDialog()
                                  : _concreteSaveFileDialog.ShowDialog(new Win32WindowHelper(owner.Handle));
            }

            // Both values are copied back whatever the result, so a cancelled dialog still
            // overwrites the wrapper's FileName with the concrete dialog's current one.
            _saveFileDialog.FileName = _concreteSaveFileDialog.FileName;
            _saveFileDialog.FileNames = _concreteSaveFileDialog.FileNames;

            return returnValue;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~SaveFileDialog()
        {
            Dispose(false);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false and skips the managed dialog, and setting the field to
            // null makes a second Dispose a no-op.
            if (!disposing) return;
            if (_concreteSaveFileDialog == null) return;

            _concreteSaveFileDialog.Dispose();
            _concreteSaveFileDialog = null;
        }
    }
}
