/*
 * Shows core-layer AlertDialogMessage values as native dialogs on the activity currently on top,
 * which is resolved lazily from the MvvmCross container. Alert style maps up to three actions to
 * the dialog's buttons; action-sheet style lists the actions as items under a Cancel button. In
 * both styles, cancelling the dialog runs DefaultAction.
 */
using System;
using System.Linq;
using Android.Content;
using Microsoft.Extensions.Logging;
using Garsaza.Core.Models.AlertDialog;
using Garsaza.Core.Utilities.Interfaces;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Garsaza.Droid.Utilities;

public class AlertDialogProcessor : IAlertDialogProcessor
{
    private readonly Lazy<IMvxAndroidCurrentTopActivity> _androidCurrentTopActivity = new(() =>
        Mvx.IoCProvider!.Resolve<IMvxAndroidCurrentTopActivity>()
    );

    public void Show(AlertDialogMessage message)
    {
        // Any other style value shows nothing.
        switch (message.Style)
        {
            case Garsaza.Core.Primitives.AlertStyle.Alert:
                ShowAlert(message);
                break;
            case Garsaza.Core.Primitives.AlertStyle.ActionSheet:
                ShowActionSheet(message);
                break;
        }
    }

    private void ShowAlert(AlertDialogMessage message)
    {
        var activity = _androidCurrentTopActivity.Value.Activity;
        var builder = new Android.App.AlertDialog.Builder(activity!);
        builder.SetTitle(message.Title);
        builder.SetMessage(message.Message);

        // With no actions, a single ОК button runs DefaultAction.
        if (message.Actions == null || message.Actions.Length == 0)
            builder.SetPositiveButton(
                "ОК",
                (_, _) => message.DefaultAction?.Invoke());
        else
            for (int i = 0; i < message.Actions.Length;  i++)
            {
                if (i == 0)
                    builder.SetPositiveButton(
                        message.Actions[0].Title!,
                        (_, _) => message.Actions[0].Action?.Invoke()
                    );

                if (i == 1)
                    builder.SetNeutralButton(
                        message.Actions[1].Title!,
                        (_, _) => message.Actions[1].Action?.Invoke()
                    );

                if (i == 2)
                    builder.SetNegativeButton(
                        message.Actions[2].Title!,
                        (_, _) => message.Actions[2].Action?.Invoke()
                    );
            }

        var dialog = builder.Create();
        // Cancel fires on a back press or a tap outside, not on button taps, so DefaultAction runs
        // for a dismissal without a choice.
        dialog!.CancelEvent += (_, _) => message.DefaultAction?.Invoke();
        dialog!.Show();
    }

    private void ShowActionSheet(AlertDialogMessage message)
    {
        var activity = _androidCurrentTopActivity.Value.Activity;
        var builder = new Android.App.AlertDialog.Builder(activity!);
        // The message goes in the title because an AlertDialog shows either a message or an item
        // list, not both.
        builder.SetTitle(message.Message);
        builder.SetNeutralButton(
            "Отмена",
            (_, _) => message.DefaultAction?.Invoke()
        );

        if (message.Actions is not null && message.Actions.Length > 0)
        {
            var actions = message.Actions.Select(a => a.Title).ToArray();
            // args.Which is the index of the tapped item, which matches the order of Actions.
            builder.SetItems(actions, (_, args) => message.Actions[args.Which].Action?.Invoke());
        }

        var dialog = builder.Create();
        dialog!.CancelEvent += (_, _) => message.DefaultAction?.Invoke();
        dialog!.Show();
    }
}
