using Garsaza.Core.Models.AlertDialog;
using Garsaza.Core.ViewModels.Interfaces;
using Garsaza.Net;
using Garsaza.Net.JsonRPC.Interfaces;

namespace Garsaza.Core.Extensions;

public static class ViewModelExtensions
{
    /// <summary>
    /// Checks the response status; if a failure occured - shows error message and intercepts the flow.
    /// </summary>
    /// <param name="vm">View model to show the message on.</param>
    /// <param name="response">Result of the server request.</param>
    /// <returns><c>true</c> if the error must be intercepted (and processed) and the flow interrupted; <c>false</c> otherwise.</returns>
    /// <remarks>This method provides general error message in all cases.</remarks>
    public static async Task<bool> CheckAndProcessApiError(this IBaseViewModel vm, IJRPCResponse response)
    {
        static string DefaultErrorMessageFactory(ApiActionResult status) => status switch
        {
            ApiActionResult.HttpError => "На сервере произошла ошибка.",
            ApiActionResult.NetworkError => "Не удалось выполнить запрос. Проверьте соединение с интернетом и попробуйте снова.",
            _ => "Произошла ошибка.",
        };

        return await vm.CheckAndProcessApiError(response, DefaultErrorMessageFactory);
    }

    /// <summary>
    /// Checks the response status; if a failure occured - shows error message and intercepts the flow.
    /// </summary>
    /// <param name="vm">View model to show the message on.</param>
    /// <param name="response">Result of the server request.</param>
    /// <param name="messageFactory">Factory delegate which provides error message based on the action result.</param>
    /// <returns><c>true</c> if the error must be intercepted (and processed) and the flow interrupted; <c>false</c> otherwise.</returns>
    public static async Task<bool> CheckAndProcessApiError(this IBaseViewModel vm, IJRPCResponse response, Func<ApiActionResult, string> messageFactory)
    {
        // Only Success passes. Any other status shows a dialog and returns true.
        if (response.Status == ApiActionResult.Success)
        {
            return false;
        }

        var message = messageFactory(response.Status);

        // The awaited task completes only when the user dismisses the dialog. Callers therefore
        // resume after the message is closed.
        await vm.ShowError(message);

        return true;
    }

    /// <summary>
    /// Formats and displays message box on the current view,
    /// "confirmButton" field - button text for making a choice and accepting the message box.
    /// </summary>
    public static Task ShowMessage(this IBaseViewModel viewModel, string title, string message, string confirmButton = "Ок")    
    {
        // The returned task completes only when the notification processor invokes the button's
        // action or DefaultAction.
        var tcs = new TaskCompletionSource();

        var notification = new AlertDialogMessage
        {
            Title = title,
            Message = message,
            Style = Primitives.AlertStyle.Alert,
            Actions = new[]
            {
                new AlertDialogAction
                {
                    Title = confirmButton,
                    Action = () => tcs.SetResult()
                }
            },
            DefaultAction = () => tcs.SetResult(),
        };

        viewModel.Services.Notification.Show(notification);

        return tcs.Task;
    }

    /// <summary>
    /// Formats and displays error message box on the current view, use "Ок" button to hide the message box.
    /// </summary>
    public static Task ShowError(this IBaseViewModel viewModel, string message)
    {
        return viewModel.ShowMessage("Упс..", message);
    }

    /// <summary>
    /// Ask user to make some choice. Variants are given as an argument.
    /// </summary>
    public static Task<AlertDialogAction> AskVariant(this IBaseViewModel viewModel, string title, string message, params string[] variants)
    {
        // The result is the chosen AlertDialogAction. Dismissing through DefaultAction yields
        // null, so callers must handle null.
        var tcs = new TaskCompletionSource<AlertDialogAction>();

        var resultAction = new Action<AlertDialogAction>(a => tcs.SetResult(a));

        // Each action uses the constructor that passes itself to resultAction, which is how the
        // chosen variant reaches the task.
        var variantActions = variants.Select(actionName => new AlertDialogAction(resultAction) { Title = actionName }).ToArray();

        var notification = new AlertDialogMessage
        {
            Title = title,
            Message = message,
            Actions = variantActions,
            Style = Primitives.AlertStyle.ActionSheet,
            DefaultAction = () => tcs.SetResult(null)
        };

        viewModel.Services.Notification.Show(notification);

        return tcs.Task;
    }

    /// <summary>
    /// Formats and displays message box on the current view view with "Yes/No" choice,
    /// "confirmAction" and "declineAction" fields - given variants for making a choice.
    /// </summary>
    public static Task<bool> ShowDialog(this IBaseViewModel viewModel, string title, string message, string confirmAction = "Да", string declineAction = "Нет")    
    {
        // The first action means confirm (true). The second action, and dismissal, both mean
        // false.
        var tcs = new TaskCompletionSource<bool>();

        var notification = new AlertDialogMessage
        {
            Title = title,
            Message = message,
            Actions = new[]
            {
                new AlertDialogAction
                {
                    Title = confirmAction,
                    Action = () => tcs.SetResult(true)
                },
                new AlertDialogAction
                {
                    Title = declineAction,
                    Action = () => tcs.SetResult(false)
                }
            },
            DefaultAction = () => tcs.SetResult(false),
        };

        viewModel.Services.Notification.Show(notification);

        return tcs.Task;
    }
}
