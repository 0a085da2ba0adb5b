/*
 * Maps PermissionType flags to Android permission names and asks for all of them in one runtime
 * request on the given activity.
 */
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace Garsaza.Droid.Utilities.Permissions;

public static class PermissionsManager
{
    public static void RequestPermission(Activity context, PermissionType permissionTypes)
    {
        var requestTypes = new List<string>() { };

        if (permissionTypes.HasFlag(PermissionType.Camera))
            requestTypes.Add(Manifest.Permission.Camera);

        if (permissionTypes.HasFlag(PermissionType.Microphone))
            requestTypes.Add(Manifest.Permission.RecordAudio);

        // POST_NOTIFICATIONS exists only from API 33 (Tiramisu); on older releases notifications
        // need no runtime grant, so the flag is ignored there.
        var isPostNotifyType = Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu;
        if (permissionTypes.HasFlag(PermissionType.Notifications) && isPostNotifyType)
            requestTypes.Add(Manifest.Permission.PostNotifications);

        // Storage write is requested on every call whatever flags are passed, so the list is never
        // empty.
        requestTypes.Add(Manifest.Permission.WriteExternalStorage);

        RequestPermission(context, requestTypes.ToArray());
    }

    private static void RequestPermission(Activity context, string[] androidPermissions)
    {
        // Request code 0; the result returns to the activity's OnRequestPermissionsResult.
        ActivityCompat.RequestPermissions(context, androidPermissions, 0);
    }

    private static bool CheckPermission(Context context, string androidPermission)
    {
        return ContextCompat.CheckSelfPermission(context, androidPermission) == Permission.Granted;
    }
}
