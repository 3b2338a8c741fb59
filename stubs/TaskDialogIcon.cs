// Stand-in for System.Windows.Forms.TaskDialogIcon (.NET 5+), which .NET Framework and Mono lack.
namespace System.Windows.Forms;

/// <summary>A dialog's icon, as the matching MessageBoxIcon.</summary>
public sealed record TaskDialogIcon(MessageBoxIcon MessageBoxIcon)
{
    public static readonly TaskDialogIcon Warning = new(MessageBoxIcon.Warning);
}
