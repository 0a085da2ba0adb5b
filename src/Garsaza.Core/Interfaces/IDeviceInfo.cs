/*
 * Reports which mobile platform, iOS or Android, the app runs on.
 */
using Garsaza.Core.Primitives.DeviceInfo;

namespace Garsaza.Core.Interfaces;

public interface IDeviceInfo
{
    DevicePlatform DevicePlatform { get; }
}
