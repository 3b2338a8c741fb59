using System.Windows.Forms;

namespace Valnovik.Common;

public static class ValnovikDialogs
{
    /// <summary>A modal note with an OK button: the heading, then the text.</summary>
    public static void Note(IWin32Window owner, string caption, string heading, string text, TaskDialogIcon icon) =>
        MessageBox.Show(owner, heading + "\n\n" + text, caption, MessageBoxButtons.OK, icon == TaskDialogIcon.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.None);
}
