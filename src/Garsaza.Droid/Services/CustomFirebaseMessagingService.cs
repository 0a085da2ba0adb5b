/*
 * Receives Firebase Cloud Messaging events. A new token is passed to the push service for device
 * registration, and each data message becomes a high-priority notification. The message's title,
 * body and url are serialized into the tap intent, so MainActivity, brought to the top with
 * ClearTop, can read them back under PushData.Key.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Garsaza.Core.Services.Interfaces;
using MvvmCross.Base;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using MvvmCross;
using Garsaza.Core.Primitives;
using Newtonsoft.Json;
using AndroidX.Core.App;

namespace Garsaza.Droid.Services;

[Service(Exported = false)]
[IntentFilter(["com.google.firebase.MESSAGING_EVENT"])]
public class CustomFirebaseMessagingService : FirebaseMessagingService
{
    /// <summary>
    /// Seeded from the tick count so ids are unlikely to repeat those of an earlier process.
    /// Interlocked keeps each id unique even when calls overlap.
    /// </summary>
    private static int _lastNotificationId = Environment.TickCount;

    private readonly Lazy<IPushService?> _pushService = new LazyResolve<IPushService?>();
    private readonly Lazy<IAlertDialogProcessor?> _alertDialogProcessor = new LazyResolve<IAlertDialogProcessor?>();
    private readonly Lazy<IMvxMainThreadAsyncDispatcher?> _mainThreadDispatcher = new LazyResolve<IMvxMainThreadAsyncDispatcher>();

    public override void OnNewToken(string token)
    {
        base.OnNewToken(token);
        _pushService.Value!.RegisterDevice(token);
    }

    public override void OnMessageReceived(RemoteMessage message)
    {
        base.OnMessageReceived(message);

        // Only data payloads are handled; a missing key leaves its title, body or url null.
        if (message?.Data is null)
            return;

        message.Data.TryGetValue("title", out string title);
        message.Data.TryGetValue("body", out string body);
        message.Data.TryGetValue("url", out string url);

        var context = Application.Context;

        Intent intent = new Intent(context, typeof(Views.Main.MainActivity));
        intent.AddFlags(ActivityFlags.ClearTop);

        var pushData = new PushData { Title = title, Body = body, Url = url };
        intent.PutExtra(PushData.Key, JsonConvert.SerializeObject(pushData));

        // The id doubles as the pending intent's request code, so each notification keeps its own
        // extras instead of sharing one PendingIntent.
        var notificationId = Interlocked.Increment(ref _lastNotificationId);
        PendingIntent pendingIntent = PendingIntent.GetActivity(
            context,
            notificationId,
            intent,
            PendingIntentFlags.OneShot | PendingIntentFlags.Immutable
        );

        var notificationManager = NotificationManagerCompat.From(context);
        // Posts to main_notification_channel, which must already exist on Android 8 and later or
        // the notification is not shown.
        Notification notification = new NotificationCompat.Builder(context, "main_notification_channel")
            .SetSmallIcon(Resource.Drawable.login_logo)
            .SetContentTitle(title)
            .SetContentText(body)
            .SetPriority(NotificationCompat.PriorityHigh)
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent)
            .Build();

        notificationManager.Notify(notificationId, notification);
    }
}
