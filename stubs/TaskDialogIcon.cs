// Stand-in for System.Windows.Forms.TaskDialogIcon (.NET 5+), which .NET Framework and Mono lack.
namespace System.Windows.Forms;

/// <summary>A dialog's icon, carried as the matching MessageBoxIcon.</summary>
public sealed class TaskDialogIcon
{
    TaskDialogIcon(MessageBoxIcon icon) => MessageBoxIcon = icon;

    public MessageBoxIcon MessageBoxIcon { get; }

    public static readonly TaskDialogIcon Warning = new(MessageBoxIcon.Warning);
}
