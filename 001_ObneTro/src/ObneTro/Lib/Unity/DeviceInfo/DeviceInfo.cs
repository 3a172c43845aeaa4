using System;

namespace ObneTro.Lib.Unity.DeviceInfo
{
    /// <summary>
    /// Describes the device for error reports: platform, operating system and device.
    /// </summary>
    public static class DeviceInfo
    {
        public static string GetDeviceInfo =>
            "Platform: " + UnityEngine.Application.platform + "\n" +
            "OS: " + Environment.OSVersion.VersionString + "\n" +
            "Device: " + Environment.MachineName + " (" + Environment.ProcessorCount + " processors)";
    }
}
