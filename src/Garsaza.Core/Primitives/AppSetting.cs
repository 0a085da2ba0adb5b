/*
 * Names of secure-storage entries; the enum extensions use each member's name as the key string.
 */
namespace Garsaza.Core.Primitives;

public enum AppSetting
{
    CurrentSession,
    CurrentDeviceToken,
    PreviousService,
    PreviousLogin,
}
