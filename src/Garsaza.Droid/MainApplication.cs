/*
 * Application class that starts MvvmCross with the Setup and App types and subscribes to
 * process-wide exception events. It also initializes Firebase and, on Android 8.0 and later,
 * creates the main notification channel.
 */
using System;
using Android.OS;
using Android.App;
using Android.Runtime;
using Garsaza.Core;
using MvvmCross.Platforms.Android.Views;
using System.Runtime;
using System.Threading.Tasks;
using Android.Content;
using Firebase;

namespace Garsaza.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : MvxAndroidApplication<Setup, App>
    {
        /// <summary>
        /// The runtime builds the application object through this JNI constructor, so the handlers
        /// are attached before OnCreate runs.
        /// </summary>
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // A failed Firebase initialization is written to the console and startup carries on
            // without it.
            try
            {
                FirebaseApp.InitializeApp(this);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Garsaza] Firebase init skipped: {e}");
            }

            // Channels exist only from API 26. Creating a channel whose id already exists does not
            // add a second one, so this can run on every launch.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel("main_notification_channel", "Main Notification Channel", NotificationImportance.Default);
                var channelManager = (NotificationManager)GetSystemService(NotificationService);
                channelManager.CreateNotificationChannel(channel);
            }
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var newExc = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var newExc = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
        }
    }
}
