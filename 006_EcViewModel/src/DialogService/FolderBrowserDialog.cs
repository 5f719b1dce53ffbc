/*
 * Wraps a Windows Forms folder picker behind an IFolderBrowserDialog settings object. The
 * constructor copies the description, start path and new-folder flag into a concrete dialog,
 * ShowDialog runs it and writes the chosen path back into the same object, and Dispose releases
 * the concrete dialog.
 */
using System.Windows.Forms;
using EcResources.Logger;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Encapsulates an FolderBrowserDialog.
    /// </summary>
    public class FolderBrowserDialog : System.IDisposable
    {
        private readonly IFolderBrowserDialog _folderBrowserDialog;
        /// <summary>
        /// Not readonly because Dispose clears it, and a null value makes ShowDialog return Cancel.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog _concreteFolderBrowserDialog;

        public FolderBrowserDialog(IFolderBrowserDialog folderBrowserDialog)
        {
            // If the assert call reports a null argument, the constructor stops here and both
            // fields stay null.
            if (InternalError.AssertArgument(folderBrowserDialog != null, "FolderBrowserDialog: folderBrowserDialog is null!")) return;

            _folderBrowserDialog = folderBrowserDialog;

            _concreteFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
                                           {
                                               Description = folderBrowserDialog.Description,
                                               SelectedPath = folderBrowserDialog.SelectedPath,
                                               ShowNewFolderButton = folderBrowserDialog.ShowNewFolderButton
                                           };
        }

        public DialogResult ShowDialog(IWindowWrapper owner)
        {
            if (InternalError.Assert(_concreteFolderBrowserDialog != null, "ShowDialog: _concreteFolderBrowserDialog is null!"))
                return DialogResult.Cancel;

            var returnValue = DialogResult.Cancel;

            // With InternalError.PexMode set no window opens, the result stays Cancel, and the
            // path written back is the one copied in at construction.
            if (!InternalError.PexMode)
            {
                returnValue = owner == null
                                  ? _concreteFolderBrowserDialog.ShowDialog()
                                  : _concreteFolderBrowserDialog.ShowDialog(new Win32WindowHelper(owner.Handle));
            }
            
            // Copied whatever the result, so a cancelled dialog still writes its current path
            // back.
            _folderBrowserDialog.SelectedPath = _concreteFolderBrowserDialog.SelectedPath;
            
            return returnValue;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~FolderBrowserDialog()
        {
            Dispose(false);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false and skips the managed dialog, and clearing the field
            // makes a second Dispose do nothing.
            if (!disposing) return;
            if (_concreteFolderBrowserDialog == null) return;

            _concreteFolderBrowserDialog.Dispose();
            _concreteFolderBrowserDialog = null;
        }
    }
}
