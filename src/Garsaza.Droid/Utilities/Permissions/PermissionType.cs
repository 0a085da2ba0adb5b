/*
 * Flags naming the runtime permissions to request; the values are powers of two so they combine
 * with |.
 */
using System;

namespace Garsaza.Droid.Utilities.Permissions;

[Flags]
public enum PermissionType
{
    Camera = 1,
    Microphone = 2,
    Notifications = 4
}
