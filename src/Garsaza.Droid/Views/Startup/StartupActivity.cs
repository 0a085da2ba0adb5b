/*
 * Startup screen for StartupViewModel that adds no bindings of its own beyond the shared loading
 * overlay.
 */
using Android.App;
using Garsaza.Core.ViewModels.Startup;
using Garsaza.Droid.Views;

namespace Garsaza.Droid.Views.Startup
{
    [Activity]
    public class StartupActivity : BaseActivity<StartupViewModel>
    {
        protected override int ActivityLayoutId => Resource.Layout.StartupView;

        protected override void ApplyBindings()
        {
        }
    }
}
