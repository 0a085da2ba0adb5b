/*
 * Once the view appears, hands off to the global navigation service to pick the first real screen,
 * without awaiting it.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Navigation;
using Garsaza.Core.ViewModels.Auth;
using MvvmCross.ViewModels;

namespace Garsaza.Core.ViewModels.Startup;

public class StartupViewModel : BaseViewModel
{
    public override void ViewAppeared()
    {
        GlobalNavigationService
            .NavigateToFirstViewModel()
            .Forget();
    }
}
