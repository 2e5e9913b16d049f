/*
 * Stand-in for the SimpleX engine, which is not part of this project: system diagnostics,
 * logging and string helpers. Plain: the diagnostics hold what .NET can tell, null for the rest,
 * and describe the stand-in's one software device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Zenlelio.DortaRa.SimpleX
{
    /// <summary>
    /// Imitates the engine's system and display diagnostics, looks up a log4net logger by joining
    /// category and name with a dot, and formats strings with the invariant culture.
    /// </summary>
    public sealed class SystemInfo
    {
        public string OSName { get; internal set; }
        public int? DirectXMajorVersion { get; internal set; }
        public int? DirectXMinorVersion { get; internal set; }
        public string ProcessorName { get; internal set; }
        public string SystemModelName { get; internal set; }
        public long? PhysicalMemorySize { get; internal set; }
        public bool? IsD3DDebugRuntime { get; internal set; }
        public int? D3DDebugLevel { get; internal set; }
    }

    public sealed class DisplayInfo
    {
        public string DeviceDescription { get; internal set; }
        public long? DeviceMemorySize { get; internal set; }
        public string ChipType { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string DriverName { get; internal set; }
        public string DriverVersion { get; internal set; }
        public DateTime? DriverDate { get; internal set; }
        public string DriverAttributes { get; internal set; }
        public int? DisplayWidth { get; internal set; }
        public int? DisplayHeight { get; internal set; }
        public int? DisplayBpp { get; internal set; }
        public int? DisplayRefreshRate { get; internal set; }
        public bool? NoHardware { get; internal set; }
        public bool? D3DAccelerationExists { get; internal set; }
        public bool? D3DAccelerationEnabled { get; internal set; }
    }

    public sealed class DisplayInfoCollection : ReadOnlyCollection<DisplayInfo>
    {
        internal DisplayInfoCollection(IList<DisplayInfo> list)
            : base(list)
        {
        }
    }

    public static class SystemDiagnostics
    {
        public static SystemInfo GetSystemInfo() => new SystemInfo { OSName = Environment.OSVersion.ToString() };

        public static DisplayInfoCollection GetDisplayInfo()
        {
            DisplayInfo device = new DisplayInfo { DeviceDescription = "SimpleX stand-in software device", NoHardware = true, D3DAccelerationExists = false, D3DAccelerationEnabled = false };
            return new DisplayInfoCollection(new[] { device });
        }
    }

    public static class LogExtensions
    {
        /// <summary>The log4net logger named "{category}.{name}".</summary>
        public static log4net.ILog GetLogger(string category, string name) => log4net.LogManager.GetLogger(category + "." + name);
    }

    public static class StringFormatting
    {
        public static string ToInvariantString(this string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
