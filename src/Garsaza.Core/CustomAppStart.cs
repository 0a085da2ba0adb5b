/*
 * Picks the first screen at startup from an optional push payload and passes it to the global
 * navigation service.
 */
using Garsaza.Core.Navigation;
using Garsaza.Core.Primitives;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Garsaza.Core;

public class CustomAppStart : MvxAppStart
{
    public class Parameter
    {
        public Parameter(PushData? pushData = null) => PushData = pushData;

        public PushData? PushData { get; }
    }

    public CustomAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        : base(application, navigationService)
    {
    }

    protected override async Task NavigateToFirstViewModel(object? hint = null)
    {
        PushData? pushData = null;

        // The hint can come either as a pending Task or as a ready Parameter. Any other hint, null
        // included, leaves pushData null.
        if (hint is Task<Parameter> taskParameter)
        {
            pushData = (await taskParameter).PushData;
        }
        else if (hint is Parameter directParameter)
        {
            pushData = directParameter.PushData;
        }

        await GlobalNavigationService.NavigateByPush(pushData);
    }
}
