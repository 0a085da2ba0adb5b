/*
 * Describes one dialog for IAlertDialogProcessor.Show: title, text, alert or action-sheet style,
 * its buttons and a separate DefaultAction callback.
 */
using Garsaza.Core.Primitives;

namespace Garsaza.Core.Models.AlertDialog;

public class AlertDialogMessage
{
    public string Title { get; init; }

    public string Message { get; init; }    

    public AlertStyle Style { get; init; }

    public AlertDialogAction[] Actions { get; init; }

    public Action DefaultAction { get; init; }
}
