// A stand-in for the scanner driver host DeviceRunner.exe, which is not rebuilt: it drives no scanner.
// It answers the switches DocumentCapture.exe starts it with (values may be wrapped in "..."):
//   /E /F:<file>                 writes the scanner list: [AllMivolixDS] count=N, name0..name{N-1}.
//   /M /DS:<name> /F:<file>      writes [<name>] ModelID, EventType, EventCount, DevInfAlias, ModelDependency and
//                                PSUSupport into <file> (ScanModule.ini), keeping its other sections; a name that
//                                is not in the scanner list gets nothing, so its ModelID stays 0.
//   /C /DS:<name> /F:<setting> /O:<folder>
//                                scans: one PNG page per image file (png, jpg, jpeg, bmp, tif, tiff, gif) in the
//                                feed folder, in name order, written to <folder> as page0001.png, page0002.png, ...
//                                as 24-bit colour with the resolution of [General] Resolution in <setting> (a pHYs
//                                chunk). No images, no pages.
//   any other switch             does nothing.
// Settings, from environment variables:
//   DEVICERUNNER_SCANNERS        comma-separated scanner names; default "Virtual Scanner".
//   DEVICERUNNER_FEED            the feed folder; default <ApplicationData>/Mivolix/Copy Utility/ScannerFeed,
//                                i.e. ~/.config/Mivolix/Copy Utility/ScannerFeed under Mono.
// The exit code is 0 on success and 1 on an error, whose message goes to standard error.
namespace DeviceRunner
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Text;

    internal static class Program
    {
        private const string DefaultScanners = "Virtual Scanner";

        /// <summary>
        /// The model id written for every scanner; any value but 0 marks the model info as read.
        /// </summary>
        private const int ModelId = 1;

        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".tif", ".tiff", ".gif" };

        private static int Main(string[] args)
        {
            try
            {
                string file = GetSwitchValue(args, "/F:");
                string device = GetSwitchValue(args, "/DS:");
                if (Array.IndexOf(args, "/E") >= 0)
                {
                    WriteScannerList(file);
                }
                else if (Array.IndexOf(args, "/M") >= 0)
                {
                    WriteModelInfo(device, file);
                }
                else if (Array.IndexOf(args, "/C") >= 0)
                {
                    Scan(file, GetSwitchValue(args, "/O:"));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The rest of the first argument that starts with <paramref name="prefix"/>; null when there is none.
        /// </summary>
        private static string GetSwitchValue(string[] args, string prefix)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return arg.Substring(prefix.Length);
                }
            }
            return null;
        }

        private static List<string> ScannerNames()
        {
            string value = Environment.GetEnvironmentVariable("DEVICERUNNER_SCANNERS") ?? DefaultScanners;
            List<string> names = new List<string>();
            foreach (string name in value.Split(','))
            {
                if (name.Trim().Length > 0)
                {
                    names.Add(name.Trim());
                }
            }
            return names;
        }

        private static void WriteScannerList(string file)
        {
            List<string> names = ScannerNames();
            StringBuilder text = new StringBuilder();
            text.Append("[AllMivolixDS]\r\n");
            text.Append("count=").Append(names.Count.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            for (int i = 0; i < names.Count; i++)
            {
                text.Append("name").Append(i.ToString(CultureInfo.InvariantCulture)).Append('=').Append(names[i]).Append("\r\n");
            }
            File.WriteAllText(file, text.ToString(), Encoding.Default);
        }

        private static void WriteModelInfo(string device, string file)
        {
            if (!ScannerNames().Contains(device))
            {
                return;
            }

            // The other sections are copied as they are; the device's own section is written anew at the end.
            List<string> lines = new List<string>();
            if (File.Exists(file))
            {
                bool inDeviceSection = false;
                foreach (string line in File.ReadAllLines(file, Encoding.Default))
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("[", StringComparison.Ordinal) && trimmed.EndsWith("]", StringComparison.Ordinal))
                    {
                        inDeviceSection = String.Equals(trimmed.Substring(1, trimmed.Length - 2).Trim(), device, StringComparison.OrdinalIgnoreCase);
                    }
                    if (!inDeviceSection)
                    {
                        lines.Add(line);
                    }
                }
            }
            lines.Add("[" + device + "]");
            lines.Add("ModelID=" + ModelId.ToString(CultureInfo.InvariantCulture));
            // ScannerEventType.Button; Hopper (4) would disable scanning.
            lines.Add("EventType=1");
            lines.Add("EventCount=1");
            lines.Add("DevInfAlias=");
            lines.Add("ModelDependency=0");
            lines.Add("PSUSupport=0");
            File.WriteAllLines(file, lines.ToArray(), Encoding.Default);
        }

        private static void Scan(string settingFile, string outputFolder)
        {
            int resolution = ReadResolution(settingFile);

            string feed = Environment.GetEnvironmentVariable("DEVICERUNNER_FEED") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix", "Copy Utility", "ScannerFeed");
            List<string> images = new List<string>();
            if (Directory.Exists(feed))
            {
                foreach (string path in Directory.GetFiles(feed))
                {
                    if (Array.IndexOf(ImageExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0)
                    {
                        images.Add(path);
                    }
                }
            }
            images.Sort(StringComparer.Ordinal);

            Directory.CreateDirectory(outputFolder);
            for (int i = 0; i < images.Count; i++)
            {
                // Each page is a 24-bit colour scan of the image on white paper.
                byte[] png;
                using (Bitmap image = new Bitmap(images[i]))
                using (Bitmap page = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Graphics graphics = Graphics.FromImage(page))
                    {
                        graphics.Clear(Color.White);
                        graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                    }
                    page.Save(stream, ImageFormat.Png);
                    png = stream.ToArray();
                }
                string pageFile = Path.Combine(outputFolder, String.Format(CultureInfo.InvariantCulture, "page{0:D4}.png", i + 1));
                File.WriteAllBytes(pageFile, SetPngResolution(png, resolution));
            }
        }

        /// <summary>
        /// The PNG <paramref name="png"/> with one pHYs chunk of <paramref name="resolution"/> dpi after its header.
        /// libgdiplus saves no resolution in a PNG (Bitmap.SetResolution is lost), so the chunk is written here.
        /// </summary>
        private static byte[] SetPngResolution(byte[] png, int resolution)
        {
            // Rounded up, so that the dpi read back is not below the resolution (300 dpi gives 11812, i.e. 300.02).
            int pixelsPerMeter = (int)Math.Ceiling(resolution / 0.0254);
            byte[] data = new byte[9];
            WriteBigEndian(data, 0, pixelsPerMeter);
            WriteBigEndian(data, 4, pixelsPerMeter);
            data[8] = 1;

            using (MemoryStream result = new MemoryStream())
            {
                // The 8-byte signature, then chunks of length, type, data and CRC; any pHYs already there is dropped.
                result.Write(png, 0, 8);
                int offset = 8;
                while (offset < png.Length)
                {
                    int length = (png[offset] << 24) | (png[offset + 1] << 16) | (png[offset + 2] << 8) | png[offset + 3];
                    string type = Encoding.ASCII.GetString(png, offset + 4, 4);
                    if (type != "pHYs")
                    {
                        result.Write(png, offset, length + 12);
                    }
                    if (type == "IHDR")
                    {
                        WriteChunk(result, "pHYs", data);
                    }
                    offset += length + 12;
                }
                return result.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            // The CRC covers the type and the data.
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteBigEndian(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// [General] Resolution of the scan setting file; 200 when the key is missing, as ScanSetting reads it.
        /// </summary>
        private static int ReadResolution(string settingFile)
        {
            bool inGeneral = false;
            foreach (string line in File.ReadAllLines(settingFile, Encoding.Default))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("[", StringComparison.Ordinal) && trimmed.EndsWith("]", StringComparison.Ordinal))
                {
                    inGeneral = String.Equals(trimmed, "[General]", StringComparison.OrdinalIgnoreCase);
                }
                else if (inGeneral && trimmed.StartsWith("Resolution=", StringComparison.OrdinalIgnoreCase))
                {
                    return Int32.Parse(trimmed.Substring("Resolution=".Length).Trim(), CultureInfo.InvariantCulture);
                }
            }
            return 200;
        }
    }
}
