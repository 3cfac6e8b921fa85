using System;

namespace DocumentCapture
{
    /// <summary>
    /// One scanner model: the model info that DeviceRunner.exe /M writes into section [device name] of
    /// ScanModule.ini (keys ModelID, EventType, EventCount, DevInfAlias, ModelDependency, PSUSupport).
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Reads section [<paramref name="deviceName"/>] of ScanModule.ini. Never null; a missing key gives 0,
        /// an empty string or false, so ModelId is 0 when the section is missing.
        /// </summary>
        /// <param name="deviceName">Driver name</param>
        /// <param name="scanModuleIni">ScanModule.ini</param>
        public static DeviceInfo Create(string deviceName, IniDocument scanModuleIni)
        {
            DeviceInfo info = new DeviceInfo();
            info.ModelId = scanModuleIni.GetValueAsInt(deviceName, "ModelID", 0);
            info.EventType = (ScannerEventType)scanModuleIni.GetValueAsInt(deviceName, "EventType", 0);
            info.EventCount = scanModuleIni.GetValueAsInt(deviceName, "EventCount", 0);
            info.DevInfAlias = scanModuleIni.GetValueAsString(deviceName, "DevInfAlias", String.Empty);
            info.ModelDependency = scanModuleIni.GetValueAsInt(deviceName, "ModelDependency", 0) != 0;
            info.PSUSupport = scanModuleIni.GetValueAsInt(deviceName, "PSUSupport", 0) != 0;
            return info;
        }

        /// <summary>
        /// Always throws NotSupportedException: this build keeps no model info in the registry, only in
        /// ScanModule.ini.
        /// </summary>
        /// <param name="driverName">Driver name</param>
        public static DeviceInfo CreateFromRegistry(string driverName)
        {
            throw new NotSupportedException("No model info in the registry: " + driverName);
        }

        /// <summary>Model id; 0 when the model info is not known.</summary>
        public int ModelId { get; private set; }

        public DriverProperty DriverInfo { get; set; }

        public ScannerCapability Capability { get; set; }

        /// <summary>Whether the scanner supports the PSU (ScannerDevCap.ini PSUSupported).</summary>
        public bool PSUSupport { get; set; }

        /// <summary>How the scanner signals its events; Hopper disables the scan commands.</summary>
        public ScannerEventType EventType { get; private set; }

        /// <summary>The device.inf name to look the event ids up by; empty to use the driver name.</summary>
        public string DevInfAlias { get; private set; }

        /// <summary>The number of scanner events.</summary>
        public int EventCount { get; private set; }

        /// <summary>Whether the model has its own data folder (Model%04X).</summary>
        public bool ModelDependency { get; private set; }
    }

    /// <summary>
    /// A scanner driver as the driver list names it.
    /// </summary>
    public class DriverProperty
    {
        public string Name { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }
    }
}
