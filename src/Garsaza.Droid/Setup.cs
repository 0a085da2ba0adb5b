/*
 * MvvmCross setup that swaps in the FakeLogger provider and factory and registers platform
 * services into the IoC container in two stages. Secure storage and the alert dialog processor go
 * in the first-chance step, early in initialization. The shared network services and device info
 * go in the last-chance step, after the framework's own registrations.
 */
using Android.Content;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;
using Garsaza.Core;
using Garsaza.DTO;
using Garsaza.Droid.Utilities;
using Garsaza.Core.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Android.Runtime;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.Core.Utilities;
using Microsoft.Extensions.Logging;

namespace Garsaza.Droid
{
    public class Setup : MvxAndroidSetup<App>
    {
        protected override ILoggerProvider CreateLogProvider() => new FakeLoggerProvider();
        protected override Microsoft.Extensions.Logging.ILoggerFactory CreateLogFactory() => new FakeLoggerFactory();

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeFirstChance(iocProvider);
            RegisterParamountDependencies(iocProvider);
        }

        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeLastChance(iocProvider);
            RegisterSecondaryDependencies(iocProvider);
        }

        /// <summary>
        /// ConstructAndRegisterSingleton builds each instance at registration, so these
        /// constructors run during setup and cannot rely on services registered in the later step.
        /// </summary>
        private void RegisterParamountDependencies(IMvxIoCProvider provider)
        {
            provider.ConstructAndRegisterSingleton<ISecureValueStorage, SharedPreferencesStorage>();
            provider.ConstructAndRegisterSingleton<IAlertDialogProcessor, AlertDialogProcessor>();
        }

        private void RegisterSecondaryDependencies(IMvxIoCProvider provider)
        {
            SharedNetwork.SharedNetwork.RegisterDependencies(provider);
            provider.ConstructAndRegisterSingleton<IDeviceInfo, DeviceInfo>();
        }
    }
}
