using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace DocumentCapture
{
    /// <summary>
    /// Defines paths of directories and files those are used for Document Capture Pro.
    /// </summary>
    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
    public static class SpecialPath
    {
        /// <summary>
        /// The folder name under the Mivolix application data folder; PhotoScanDataFolder is built
        /// from it.
        /// </summary>
        private const string ProductSignature = "Copy Utility";

        /// <summary>
        /// Path of file to load list of connecting devices.
        /// </summary>
        public static string DeviceListFile
        {
            get
            {
                return Path.Combine(PhotoScanDataFolder, "AllMivolixDS.ini");
            }
        }

        /// <summary>
        /// Path of file to load list of connecting wia devices.
        /// </summary>
        public static string WiaDeviceListFile
        {
            get
            {
                return Path.Combine(PhotoScanDataFolder, "WIADevices.ini");
            }
        }

        /// <summary>
        /// Path of directory contains Action DLLs.
        /// </summary>
        public static string ActionExtensionsDir
        {
            get
            {
                // Plug-ins are looked up relative to the running executable, not the current
                // directory.
                return Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar +
                    "Resources" + Path.DirectorySeparatorChar + "Applications" + Path.DirectorySeparatorChar + "Extensions";
            }
        }

        /// <summary>
        /// Get PhotoScanDataFolder of indicated device. According to ModelDependency flag value, 
        /// the path is /ModelID/ModelID.ini or PhotoScanDataFolder/ModelID.ini 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string GetDeviceDirectory(DeviceInfo device)
        {
            string deviceDir;
            if (device.ModelDependency)
            {
                // Model-dependent devices get a subfolder named after the model id as four
                // uppercase hex digits, so model 300 gives "Model012C".
                deviceDir = PhotoScanDataFolder + Path.DirectorySeparatorChar + "Model" + device.ModelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                deviceDir = PhotoScanDataFolder;
            }
            return deviceDir;
        }

        private static string programCommonDir = String.Empty;

        /// <summary>
        /// Path + Mivolix Software + Common
        /// </summary>
        private static string EventManagerProgramCommonDir
        {
            get
            {
                // Computed once and cached. Unlike the data folders, this directory is not
                // created.
                if (String.IsNullOrEmpty(programCommonDir))
                {
                    programCommonDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                        + Path.DirectorySeparatorChar + "Mivolix Software" + Path.DirectorySeparatorChar + "Common";
                }
                return programCommonDir;
            }
        }

        /// <summary>
        /// Path of directory contains EventInfo files.
        /// </summary>
        public static string EventInfoDir
        {
            get
            {
                return Path.Combine(EventManagerProgramCommonDir, "EventInfo");
            }
        }

        /// <summary>
        /// Path of directory contains AppInfo file.
        /// </summary>
        public static string AppInfoFolder
        {
            get
            {
                return Path.Combine(EventManagerProgramCommonDir, "AppInfo1");
            }
        }

        /// <summary>
        /// Path of file to cache device capability.
        /// </summary>
        public static string ScannerCapabilityFile
        {
            get
            {
                // The directory is created on each read if missing. The result has a doubled
                // separator, because a backslash is appended to a path that already ends in one.
                string deviceCapability = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Mivolix\\Scan Assistant\\";
                if (!Directory.Exists(deviceCapability))
                {
                    Directory.CreateDirectory(deviceCapability);
                }
                return deviceCapability + "\\ScannerCap.ini";
            }
        }
        
        /// <summary>
        /// Path of directory to cache Project files for MonitorFolder feature.
        /// </summary>
        public static string MonitorFolderProjectDir
        {
            get
            {
                string monitorFolder = Path.Combine(PhotoScanDataFolder, "MonitorFolder2");
                string path = Path.Combine(monitorFolder, "AppInfo1");
                // Reading this property creates the folder if it is missing.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Path of directory to cache action DLLs for MonitorFolder feature.
        /// </summary>
        public static string MonitorFolderActionDir
        {
            get
            {
                string monitorFolder = Path.Combine(PhotoScanDataFolder, "MonitorFolder2");
                return Path.Combine(monitorFolder, "actions");
            }
        }

        /// <summary>
        /// Path of file to load Model IDs which support specified device.
        /// </summary>
        public static string DeviceInfoFile
        {
            get
            {
                return Path.Combine(PhotoScanDataFolder, "ScanModule.ini");
            }
        }

        /// <summary>
        /// Path of file to load mapping between scan source and event manager event.
        /// </summary>
        public static string EventMappingFile
        {
            get
            {
                return Path.Combine(EventManagerDataFolder, "MappingTable.ini");
            }
        }

        /// <summary>
        /// Path of file to load the list of device driver version for each model.
        /// </summary>
        public static string DevInfFile
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DEVINF.def");
            }
        }

        private static string documentCaptureDataFolder = String.Empty;

        /// <summary>
        /// Path of %APPDATA%\Mivolix\Copy Utility
        /// </summary>
        public static string PhotoScanDataFolder
        {
            get
            {
                // Cached after the first read. The folder is created only on that first read, so
                // if it is removed later it is not created again.
                if (String.IsNullOrEmpty(documentCaptureDataFolder))
                {
                    string dataFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix");
                    dataFolder = Path.Combine(dataFolder, ProductSignature);
                    documentCaptureDataFolder = dataFolder;
                    if (!Directory.Exists(documentCaptureDataFolder))
                    {
                        Directory.CreateDirectory(documentCaptureDataFolder);
                    }
                }
                return documentCaptureDataFolder;
            }
        }

        private static string eventManagerDataFolder = String.Empty;

        /// <summary>
        /// GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Mivolix" + "Event Manager"
        /// </summary>
        public static string EventManagerDataFolder
        {
            get
            {
                if (String.IsNullOrEmpty(eventManagerDataFolder))
                {
                    string dataFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix");
                    dataFolder = Path.Combine(dataFolder, "Event Manager");
                    if (!Directory.Exists(dataFolder))
                    {
                        Directory.CreateDirectory(dataFolder);
                    }
                    eventManagerDataFolder = dataFolder;
                }
                return eventManagerDataFolder;
            }
        }

        /// <summary>
        /// Path to file to load/save Event Manager settings.
        /// </summary>
        public static string EventSettingFile
        {
            get { return Path.Combine(EventManagerDataFolder, "EventSetting.ini"); }
        }

        /// <summary>
        /// Get Save format plugin from named file
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string GetSaveFormatModulePath(SaveFormat format)
        {
            string filename;
            // BMP and PNG return an empty string, meaning no plug-in file; unknown formats fall
            // back to the JPEG module. Module paths are relative to this assembly, not the
            // executable.
            switch (format)
            {
                case SaveFormat.BMP:
                    return String.Empty;
                case SaveFormat.JPEG:
                    filename = "epjpg.dll";
                    break;
                case SaveFormat.MultiTiff:
                    filename = "Epmtf.dll";
                    break;
                case SaveFormat.PDF:
                    filename = "eppdf.dll";
                    break;
                case SaveFormat.TIFF:
                    filename = "eptif.dll";
                    break;
                case SaveFormat.PNG:
                    return String.Empty;
                default:
                    filename = "epjpg.dll";
                    break;
            }
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filename);
        }
    }
}
