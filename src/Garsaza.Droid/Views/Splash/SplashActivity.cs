/*
 * Launcher splash screen that lets MvvmCross finish setup and leaves no history entry. When it is
 * started with extras, as from a notification, it saves the title, body and url as JSON under
 * PushData.Key, which MainActivity reads in OnStart. Any extras at all write an entry, even if all
 * three values are null.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Garsaza.Core.Primitives;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using Newtonsoft.Json;

namespace Garsaza.Droid.Views.Splash
{
    [Activity(
        NoHistory = true,
        MainLauncher = true,
        Label = "@string/app_name",
        Theme = "@style/AppTheme.Splash",
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round"
    )]
    public class SplashActivity : MvxSplashScreenActivity
    {
        /// <summary>
        /// Resolved only on first use, which comes after base.OnCreate.
        /// </summary>
        private readonly Lazy<ISecureValueStorage> _secureStorage = new LazyResolve<ISecureValueStorage>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var extras = Intent?.Extras;
            if (extras == null)
                return;

            var title = extras.GetString("title");
            var body = extras.GetString("body");
            var url = extras.GetString("url");

            var pushData = new PushData { Title = title, Body = body, Url = url };

            _secureStorage.Value.Add(
                PushData.Key,
                JsonConvert.SerializeObject(pushData)
            );
        }
    }
}
