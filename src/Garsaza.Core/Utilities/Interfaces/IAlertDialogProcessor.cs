/*
 * Shows an AlertDialogMessage. The view-model helpers call Show and await the button callbacks.
 */
using Garsaza.Core.Models.AlertDialog;

namespace Garsaza.Core.Utilities.Interfaces;

public interface IAlertDialogProcessor
{
    void Show(AlertDialogMessage message);
}
