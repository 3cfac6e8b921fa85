/*
 * Static helpers for the capture code: hex parsing and formatting, unique file names in a per-user
 * temporary folder, byte-length checks and truncation under Encoding.Default, localized strings
 * read from .def files through IniDocument, size comparisons with a tolerance, registry key names
 * built from model and project numbers, folder-token path conversion and PNG saving with a
 * fallback. The temp-file methods share two static fields. The folder in tempPath is resolved once
 * and then reused. The counter in tempCounter only grows, so later lookups start at the last
 * number found taken. PathToEnvironmentVariable turns known folder prefixes into tokens, and
 * EnvironmentVariableToPath expands the same tokens against the current user's folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;

#pragma warning disable 1634
#pragma warning disable 1591

namespace DocumentCapture
{
	public static class ProjectUtility
	{
        /// <summary>
        /// Tolerance used by IsAlmostGreater, in the same units as the SizeF values, so an area
        /// 0.05 short of the paper in a dimension still counts as reaching it.
        /// </summary>
        private const float Epsilon = 0.1f;
        /// <summary>
        /// Tokens written into stored paths by PathToEnvironmentVariable and expanded by
        /// EnvironmentVariableToPath; DOCUMENTS and PERSONAL both stand for the Personal special
        /// folder.
        /// </summary>
        private const string PICTURES = "%PICTURES%";
        private const string DOCUMENTS = "%DOCUMENTS%";
        private const string DESKTOP = "%DESKTOP%";
        private const string APPDATA = "%APPDATA%";
        private const string PERSONAL = "%PERSONAL%";
        private const string TEMP = "%TEMP%";
        /// <summary>
        /// Numeric suffix for generated temp names. It moves only when a file with the current name
        /// exists, so two calls with no file created between them return the same name.
        /// </summary>
        private static int tempCounter;
        /// <summary>
        /// Cached temp folder under the system temp path; null until GetTempFolder or
        /// GetTempDirectory first runs, and reassigned by the parameterless GetTempFileName.
        /// </summary>
        private static string tempPath;

        /// <summary>
        /// Strings of three characters or fewer return 0 without parsing, so "FF" gives 0 while
        /// "0x1F" gives 31, since Convert.ToInt32 with base 16 accepts a 0x prefix; the length test
        /// runs before Trim, so padding spaces count toward it.
        /// </summary>
        public static int ReadHex (string value)
        {
            if (value.Length > 3)
            {
                value = value.Trim();

                return Convert.ToInt32 (value, 16);
            }

            return 0;
        }

        public static string CreateHexString (int value)
		{
        	// Pads to at least four uppercase hex digits, so 26 becomes "0x001A" and 70000 becomes
        	// "0x11170"; ReadHex turns either back into the number.
        	return "0x" + value.ToString ("X4", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Builds temp0, temp1, ... with the extension appended as given, so ".jpg" yields
		/// temp0.jpg but "jpg" yields temp0jpg; the counter is advanced past every name already on
		/// disk.
		/// </summary>
		public static string GetTempFileName (string extension)
		{
            // This local hides the static field of the same name; GetTempDirectory still fills the
            // field on its first call.
            string tempPath = ProjectUtility.GetTempDirectory ();

            // A failure to create the folder is swallowed here, so it only surfaces when the
            // caller writes to the returned name.
            try
            {
                if (!Directory.Exists (tempPath))
                {
                    Directory.CreateDirectory (tempPath);
                }
            }
            catch
            {
            }

            string tempFileName = Path.Combine (tempPath, string.Concat ("temp", tempCounter.ToString (CultureInfo.InvariantCulture), extension));

		    while (File.Exists (tempFileName))
           	{
            	tempCounter++;
            	tempFileName = Path.Combine (tempPath, string.Concat ("temp", tempCounter.ToString (CultureInfo.InvariantCulture), extension));
            }
        	return tempFileName;
		}

        /// <summary>
        /// Lazily builds and creates the EpCU folder under Path.GetTempPath on the first call;
        /// after that the cached path is returned without checking that the folder still exists,
        /// and creation errors propagate to the caller.
        /// </summary>
        public static string GetTempFolder ()
        {
            if (ProjectUtility.tempPath == null)
            {
                tempPath = Path.Combine (Path.GetTempPath (), "EpCU");

                if (!Directory.Exists (ProjectUtility.tempPath))
                {
                    Directory.CreateDirectory (ProjectUtility.tempPath);
                }
            }

            return ProjectUtility.tempPath;
        }

        /// <summary>
        /// Same counter scheme as the overload that takes an extension, but always with .tmp:
        /// temp0.tmp, then temp1.tmp once temp0.tmp exists; it also writes the folder back into the
        /// static field.
        /// </summary>
        public static string GetTempFileName ()
        {
            tempPath = GetTempFolder ();

            string tempFileName = Path.Combine (tempPath, "temp" + tempCounter.ToString (CultureInfo.InvariantCulture) + ".tmp");
            while (File.Exists (tempFileName))
            {
                tempCounter++;
                tempFileName = Path.Combine (tempPath, "temp" + tempCounter.ToString (CultureInfo.InvariantCulture) + ".tmp");
            }

            return tempFileName;
        }

        /// <summary>
        /// Shares the cached field with GetTempFolder, so whichever of the two runs first creates
        /// and fixes the folder.
        /// </summary>
        public static string GetTempDirectory ()
        {
            if (tempPath == null)
            {
                tempPath = Path.Combine (Path.GetTempPath (), "EpCU");

                if (!Directory.Exists (ProjectUtility.tempPath))
                {
                    Directory.CreateDirectory (ProjectUtility.tempPath);
                }
            }

            return tempPath;
        }

        /// <summary>
        /// Byte counts come from Encoding.Default, so a non-ASCII character may take more than one
        /// byte depending on the platform's default encoding; a null or empty string is valid for
        /// any limit of zero or more.
        /// </summary>
        public static bool IsValidLengthStringInBytes (string text, int maxLengthInBytes)
        {
            if (string.IsNullOrEmpty (text))
            {
                return (maxLengthInBytes >= 0);
            }

            return (Encoding.Default.GetByteCount (text) <= maxLengthInBytes);
        }

        /// <summary>
        /// Encodes one character at a time and stops at the first one that would exceed the limit,
        /// so the result is always a prefix and a multi-byte character is never split; with a limit
        /// of 5 and characters of 2, 2 and 2 bytes it returns the first two, 4 bytes.
        /// </summary>
        public static string SubStringWithByteLength (string text, int maxLenInBytes)
        {
            int len = 0;

            StringBuilder sb = new StringBuilder ();

            foreach (char c in text)
            {
                byte[] b = Encoding.Default.GetBytes (new char[] { c });
                if (b.Length + len > maxLenInBytes)
                {
                    break;
                }

                sb.Append (c);
                len += b.Length;
            }

            return sb.ToString ();
        }

        /// <summary>
        /// Reads keyName from the "String" section of the culture-matched .def file and falls back
        /// to the "-" section when that value is missing or empty; returns an empty string when no
        /// candidate file exists.
        /// </summary>
        public static string LoadString (string baseDir, string name, string keyName)
        {
            string fileName = GetStringFileName (baseDir, name);
            if (File.Exists (fileName))
            {
                IniDocument ini = new IniDocument ();
                ini.Load (fileName);

                string str = ini.GetValueAsString ("String", keyName, string.Empty);
                if (string.IsNullOrEmpty (str))
                {
                    str = ini.GetValueAsString ("-", keyName, string.Empty);
                }

                return str;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces only when the candidate is at least as large in both dimensions; for largest
        /// 10x20 and candidate 12x18, largest stays 10x20.
        /// </summary>
        public static void ReplaceIfLarge (ref SizeF largest, SizeF candidate)
        {
            if (largest.Width <= candidate.Width && largest.Height <= candidate.Height)
            {
                largest = candidate;
            }
        }

        /// <summary>
        /// Both dimensions must reach the paper within Epsilon: against 210x297, an area of
        /// 209.95x297 passes and 209.8x297 does not; only the rectangle's Width and Height are
        /// used, not its position.
        /// </summary>
        public static bool IsAlmostGreater (SizeF szArea, RectangleF paperArea)
        {
            return (szArea.Width   + Epsilon >= paperArea.Width &&
                    szArea.Height  + Epsilon >= paperArea.Height);
        }

        public static string GetPhotoScanSaveFormatRegistryKey (DeviceInfo di)
        {
            // The model id is written as at least four uppercase hex digits, so ModelId 0x12 gives
            // a key ending in "Model0012"; MakeSaveRegistryName uses the same prefix.
            return "Software\\Mivolix\\Copy Utility\\Model" + di.ModelId.ToString ("X4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rewrites each component after the root with the spelling stored on disk by listing the
        /// current folder for that name, e.g. C:\DATA\scans can become C:\Data\Scans. For a path
        /// that does not exist it recurses on the parent and appends the last name unchanged, so
        /// only the existing part is rewritten. The input comes back unchanged when there is no
        /// directory part or when a component does not match exactly one entry.
        /// </summary>
        public static string GetLongPath (string path)
        {
            if (string.IsNullOrEmpty (path))
            {
                return path;
            }

            if (!File.Exists (path) && !Directory.Exists (path))
            {
                try
                {
                    string currentDirectory = Path.GetDirectoryName (path);
                    if (string.IsNullOrEmpty (currentDirectory))
                    {
                        return path;
                    }

                    return Path.Combine (GetLongPath (currentDirectory), Path.GetFileName (path));
                }
                catch (ArgumentException)
                {
                    return path;
                }
            }

            // Get Top
            string[] names;
            // The root keeps the caller's spelling; only the names after it are looked up.
            string root = Path.GetPathRoot (path);

            names = path.Substring (root.Length).Split (new char[] { Path.DirectorySeparatorChar });

            string currentPath = root;
            foreach (string name in names)
            {
                DirectoryInfo info = new DirectoryInfo (currentPath);
                FileSystemInfo[] infos = info.GetFileSystemInfos (name);

                // Exactly one match is required; a name containing wildcard characters can match
                // several entries, and then the original path is returned.
                if (infos.Length == 1)
                {
                    currentPath = infos[0].FullName;
                }
                else
                {
                    return path;
                }
            }

            return currentPath;
        }

        public static string MakeSaveRegistryName (int modelId, int projectId, int streamNumber)
        {
            // Stream 0 gets no suffix; other streams append a two-digit number. Model 0x1A,
            // project 5, stream 3 gives a key ending in Model001A\CustomProject0005.03, and stream
            // 0 ends at CustomProject0005. The model id is hex and the project decimal.
            if (0 == streamNumber)
            {
                return "Software\\Mivolix\\Copy Utility\\Model" + modelId.ToString ("X4", CultureInfo.InvariantCulture) + "\\CustomProject" + projectId.ToString ("D4", CultureInfo.InvariantCulture);
            }
            else
            {
                return "Software\\Mivolix\\Copy Utility\\Model" + modelId.ToString ("X4", CultureInfo.InvariantCulture) + "\\CustomProject" + projectId.ToString ("D4", CultureInfo.InvariantCulture) + "." + streamNumber.ToString ("D2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Candidates under baseDir\name are tried in turn. For fr-CA these are String_fr_CA.def,
        /// then String_fr.def, then String.def. The last candidate is returned even if it is
        /// missing, and LoadString checks for that.
        /// </summary>
        private static string GetStringFileName (string baseDir, string name)
        {
            string basePath = baseDir + "\\" + name;

            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string postfix = culture.IetfLanguageTag;
            postfix = postfix.Replace ('-', '_'); // ver2のための、互換性確保のため
            string fileName = basePath + Path.DirectorySeparatorChar + "String_" + postfix + ".def";
            if (!File.Exists (fileName))
            {
                fileName = basePath + Path.DirectorySeparatorChar + "String_" + culture.TwoLetterISOLanguageName + ".def";

                if (!File.Exists (fileName))
                {
                    fileName = basePath + Path.DirectorySeparatorChar + "String" + ".def";
                }
            }

            return fileName;
        }

        /// <summary>
        /// An empty path, or a special folder that does not resolve on this machine, leaves the
        /// path unchanged; the prefix test ignores case, while Replace acts on every occurrence in
        /// the whole string.
        /// </summary>
        private static string ReplacePathWithEnvironmentVariable(string path, Environment.SpecialFolder specialFolder, string environmentVariable)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            string basePath = Environment.GetFolderPath(specialFolder);
            if (string.IsNullOrEmpty(basePath))
            {
                return path;
            }

            if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(basePath, environmentVariable);
            }

            return path;
        }

        /// <summary>
        /// Each step sees the previous step's output, so the first matching folder wins: when
        /// Pictures lies inside Documents, a picture path becomes %PICTURES%\... rather than
        /// %DOCUMENTS%\....
        /// </summary>
        public static string PathToEnvironmentVariable(string path)
        {
            path = GetLongPath(path);

            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.MyPictures, PICTURES);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.Personal, DOCUMENTS);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.DesktopDirectory, DESKTOP);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.ApplicationData, APPDATA);

            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.Personal, PERSONAL);

            //'temp' folder is "X:\root\Temp".
            //Getting "X:\root" is impossible by .Net.
            //But we know "Temp directory" name is "Temp" since it's restricted by OS. So, this logic works by now.
            //To erase "\Temp" in path text at [%TEMP%] or "%TEMP%" restoring.
            string rootPath = Path.GetDirectoryName(Path.GetTempPath());
            // Path.GetTempPath ends with a separator, so GetDirectoryName only drops that
            // separator and rootPath is the temp folder itself, e.g. C:\Tmp\ gives C:\Tmp; this
            // runs last, so a path already turned into a token cannot match.
            if (!string.IsNullOrEmpty(rootPath)
                &&
                    (!string.IsNullOrEmpty(path) && path.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase)) )
            {
                path = path.Replace(rootPath, TEMP);
            }
            return path;
        }

        /// <summary>
        /// Each token is expanded only when it starts the path, using the same folder sources as
        /// PathToEnvironmentVariable, so a stored path resolves to the current user's folders; a
        /// path without a token is returned as is, and null throws.
        /// </summary>
        public static string EnvironmentVariableToPath(string path)
        {
            if (path.StartsWith(PICTURES, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(PICTURES, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            if (path.StartsWith(DOCUMENTS, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(DOCUMENTS, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            if (path.StartsWith(DESKTOP, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(DESKTOP, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            }
            if (path.StartsWith(APPDATA, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(APPDATA, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            if (path.StartsWith(PERSONAL, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(PERSONAL, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            if (path.StartsWith(TEMP, StringComparison.OrdinalIgnoreCase))
            {
                // Uses the same GetDirectoryName expression as the forward conversion, so %TEMP%
                // expands to the temp folder without its trailing separator.
                path = path.Replace(TEMP, Path.GetDirectoryName (Path.GetTempPath()));
            }
            return path;
        }

        /// <summary>
        /// Tries a direct PNG save and discards any exception from it. On failure, a 24-bit RGB
        /// image is re-saved through its locked pixel memory and any other format through a new
        /// Bitmap copy. Exceptions from these fallback saves reach the caller. The attribute
        /// requires callers to hold unmanaged-code permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void SaveAsPng(Image img, string fileName)
        {
            bool saved = false;
            try
            {
                img.Save(fileName, ImageFormat.Png);
                saved = true;
            }
            catch (Exception)
            {
            }

            if (!saved)
            {
                if (img.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    SavePngWithRawBytes(img, fileName);
                }
                else
                {
                    using (Bitmap image = new Bitmap(img))
                    {
                        image.Save (fileName, ImageFormat.Png);
                    }
                }
            }
        }

        /// <summary>
        /// Remove invalid char for file and directory name in local language
        /// </summary>
        /// <param name="fileName">file and directory name</param>
        /// <returns></returns>
        public static string GetValidFileName(string fileName)
        {
            // Removes every occurrence of each invalid character instead of replacing it, so
            // "a:b?.jpg" becomes "ab.jpg", and a name made only of invalid characters becomes
            // empty.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char ch in invalidChars)
            {
                int pos;
                while ((pos = fileName.IndexOf(ch)) >= 0)
                {
                    fileName = fileName.Remove(pos, 1);
                }
            }
            return fileName;
        }

        /// <summary>
        /// Get predefined date fomat from culture
        /// </summary>
        /// <returns_res>Correct date format</returns_res>
        public static DateFormat GetDefaultDateFormat()
        {
            // Uses the UI culture rather than the formatting culture: Japanese, Korean and any
            // Chinese culture get year first, the culture whose LCID is 1033 gets month first, and
            // all others get day first.
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            if (ci.ThreeLetterISOLanguageName == "jpn" || ci.ThreeLetterISOLanguageName == "kor" || ci.TwoLetterISOLanguageName == "zh")
            {
                return DateFormat.YYYYMMDD;
            }
            else if (ci.LCID == 1033)
            {
                return DateFormat.MMDDYYYY;
            }
            return DateFormat.DDMMYYYY;
        }

        /// <summary>
        /// Locks the pixels read-only and wraps that memory in a second Bitmap with the same stride
        /// and pixel format, copying the resolution so the PNG keeps the source DPI. The wrapper
        /// reads the locked buffer, so it is disposed inside try, before UnlockBits runs in
        /// finally. The cast requires img to be a Bitmap.
        /// </summary>
        private static void SavePngWithRawBytes(Image img, string fileName)
        {
            BitmapData data = null;
            Bitmap bmp = (Bitmap)img;
            try
            {
                data = bmp.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
                using (Bitmap image = new Bitmap(img.Width, img.Height, data.Stride, img.PixelFormat, data.Scan0))
                {
                    image.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                    image.Save (fileName, ImageFormat.Png);
                }
            }
            finally
            {
                if (data != null)
                {
                    bmp.UnlockBits(data);
                }
            }
        }

	}
}
