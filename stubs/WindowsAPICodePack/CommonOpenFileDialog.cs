// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs), which the
// NuGet registry here does not serve: only the folder picker that MainWindow calls, handed on
// to System.Windows.Forms.FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string FileName { get; set; }

        public CommonFileDialogResult ShowDialog()
        {
            // IsFolderPicker is ignored; the library shows a file picker when it is false.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
