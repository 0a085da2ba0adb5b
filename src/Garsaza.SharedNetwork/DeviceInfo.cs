/*
 * Reports the device platform as the constant Android value.
 */
using Garsaza.Core.Interfaces;


namespace Garsaza.Droid;

public class DeviceInfo : IDeviceInfo
{
    public Core.Primitives.DeviceInfo.DevicePlatform DevicePlatform => Core.Primitives.DeviceInfo.DevicePlatform.Android;
}
