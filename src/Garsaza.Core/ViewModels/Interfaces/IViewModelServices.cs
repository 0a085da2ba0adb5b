/*
 * Services every view model reaches through Services: MvvmCross navigation, the dialog processor
 * behind the message helpers, and the messenger.
 */
using Garsaza.Core.Utilities.Interfaces;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Garsaza.Core.ViewModels.Interfaces;

public interface IViewModelServices
{
    IMvxNavigationService Navigation { get; }

    IAlertDialogProcessor Notification { get; }

    IMvxMessenger Messenger { get; }
}
