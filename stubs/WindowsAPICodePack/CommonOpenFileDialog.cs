// Stand-in for the Windows API Code Pack's folder picker (namespace WindowsAPICodePack.Dialogs as FrmPrefSetup imports it;
// not served by the package registry), handing on to WPF's Microsoft.Win32.OpenFolderDialog.
using Microsoft.Win32;

namespace WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog
    {
        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        // Only folder picking is used (IsFolderPicker = true); it is the only kind this stand-in shows.
        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; } = string.Empty;

        public CommonFileDialogResult ShowDialog()
        {
            OpenFolderDialog dialog = new OpenFolderDialog { Title = Title };
            if (dialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }
    }
}
