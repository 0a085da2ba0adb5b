/*
 * A dialog button: a Title and the Action run when it is picked. The callback constructor hands
 * the button itself to the handler.
 */
namespace Garsaza.Core.Models.AlertDialog;

public class AlertDialogAction
{
    public AlertDialogAction()
    {
    }

    public AlertDialogAction(Action<AlertDialogAction> action)
    {
        Action = () => action(this);
    }

    public string Title { get; init; }

    public Action Action { get; init; }
}
