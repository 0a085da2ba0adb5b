/*
 * The platforms the app tells apart: iOS and Android.
 */
namespace Garsaza.Core.Primitives.DeviceInfo;

public enum DevicePlatform
{
    iOS,
    Android,
}
