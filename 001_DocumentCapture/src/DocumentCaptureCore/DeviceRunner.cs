using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// How a scan ended.
    /// </summary>
    public enum ScanResult
    {
        Success,

        /// <summary>The scanner is in use.</summary>
        Busy
    }

    /// <summary>
    /// Scans with the driver host DeviceRunner.exe, which lies beside this assembly.
    /// </summary>
    public static class DeviceRunner
    {
        /// <summary>
        /// Scans with the driver <paramref name="driverName"/> and the scan setting file
        /// <paramref name="settingFile"/>. The host is started as
        /// <c>/C /DS:"driver" /F:"settingFile" /O:"outputFolder"</c> and writes the pages as PNG files into
        /// outputFolder, a new folder under the temp directory; the call waits until it ends.
        /// </summary>
        /// <param name="parentHwnd">Parent window of the driver UI; not passed to the host.</param>
        /// <param name="driverName">Driver name</param>
        /// <param name="settingFile">Scan setting file</param>
        /// <param name="flag4">Not passed to the host.</param>
        /// <param name="showConfirmation">Not passed to the host.</param>
        /// <param name="isSilent">Not passed to the host.</param>
        /// <param name="result">Success when the host ends with exit code 0.</param>
        /// <returns>The full paths of the page files in page order; empty when nothing was scanned.</returns>
        /// <exception cref="ApplicationException">The host failed; the message is for the user.</exception>
        public static List<string> DoScan(IntPtr parentHwnd, string driverName, string settingFile, bool flag4, bool showConfirmation, bool isSilent, out ScanResult result)
        {
            string outputFolder = Path.Combine(ProjectUtility.GetTempDirectory(), "Scan" + Guid.NewGuid().ToString("N"));
            int exitCode;
            using (Process p = new Process())
            {
                p.StartInfo.Arguments = "/C /DS:\"" + DeviceManager.QuoteArgument(driverName) + "\" /F:\"" + settingFile + "\" /O:\"" + outputFolder + "\"";
                p.StartInfo.FileName = DeviceManager.GetDeviceRunnerPath();
                p.Start();
                p.WaitForExit();
                exitCode = p.ExitCode;
            }
            if (exitCode != 0)
            {
                throw new ApplicationException(String.Format(CultureInfo.CurrentCulture, "The scan failed: DeviceRunner.exe ended with exit code {0}.", exitCode));
            }

            result = ScanResult.Success;
            List<string> pages = new List<string>();
            if (Directory.Exists(outputFolder))
            {
                // The host names the pages in page order (page0001.png, page0002.png, ...).
                pages.AddRange(Directory.GetFiles(outputFolder, "*.png"));
                pages.Sort(StringComparer.Ordinal);
            }
            return pages;
        }
    }
}
