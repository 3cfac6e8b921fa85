/*
 * Holds the options for writing captured images: output format, target folder, file naming, job
 * separation and per-format options, loaded from and stored to an INI file through IniDocument.
 * SaveSetting reads or writes its own three keys, then has FileNamingScheme, JobSeparationSetting
 * and FileFormatSetting each load or save the same file by name. This happens either in the
 * default "Save" section or in a section the caller chooses. Each save step loads the file again,
 * sets its keys and saves, so the order of calls in Save is the order of writes to the file.
 * FileFormatSetting keeps per-format values in nested dictionaries and stores the two PDF password
 * entries DES-encrypted as Base64, with a marker key that GetData checks before decrypting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace DocumentCapture
{
    /// <summary>
    /// Attributes for saving a file.
    /// </summary>
    public class SaveSetting
    {
        /// <summary>
        /// Section used by the one-argument constructor and Save(string); FileFormatSetting gets it
        /// as its section prefix, while FileNamingScheme and JobSeparationSetting load and save
        /// without a section in those paths.
        /// </summary>
        private const string SaveKey = "Save";

        /// <summary>
        /// Format of save file.
        /// </summary>
        public SaveFormat Format
        {
            get;
            set;
        }

        /// <summary>
        /// Directory to save file.
        /// </summary>
        public TargetFolderIndex TargetFolderIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Folder path to save file.
        /// </summary>
        public string TargetFolder
        {
            get;
            set;
        }

        /// <summary>
        /// File naming scheme.
        /// </summary>
        public FileNamingScheme FileNamingScheme
        {
            get;
            set;
        }

        /// <summary>
        /// Job separation setting.
        /// </summary>
        public JobSeparationSetting JobSeparationSettings
        {
            get;
            set;
        }

        /// <summary>
        /// File format setting.
        /// </summary>
        public FileFormatSetting FileFormatSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SaveSetting()
        {
            // Defaults for a new setting: JPEG into the Pictures folder, and names built from a
            // fixed string, a date/time item and a counter item created with 3 and 1.
            Format                  = SaveFormat.JPEG;
            TargetFolderIndex       = TargetFolderIndex.Pictures;
            TargetFolder            = String.Empty;

            FileNamingScheme = new FileNamingScheme();
            FileNamingScheme.Add(new FixedStringCharacterNamingItem());
            FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            FileNamingScheme.Add(new CounterCharacterNamingItem(3, 1));
            
            JobSeparationSettings = new JobSeparationSetting();
            FileFormatSettings    = new FileFormatSetting();
        }

        /// <summary>
        /// Personal and Pictures resolve to the current user's special folders at call time; any
        /// other index returns TargetFolder as stored, which may be empty.
        /// </summary>
        public string GetSaveFolder()
        {
            string folder;
            switch (TargetFolderIndex)
            {
                case TargetFolderIndex.Personal:
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;
                case TargetFolderIndex.Pictures:
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    break;
                default:
                    folder = TargetFolder;
                    break;
            }
            return folder;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SaveSetting(string fileName)
        {
            IniDocument ini = new IniDocument ();
            ini.Load(fileName);

            // A missing key falls back to JPEG and Personal, unlike the Pictures default of the
            // parameterless constructor; stored ints are cast to the enums without a range check,
            // so an unknown folder index reaches the default branch of GetSaveFolder.
            Format              = (SaveFormat)ini.GetValueAsInt(SaveKey, "FileFormat", (int)SaveFormat.JPEG);
            TargetFolderIndex   = (TargetFolderIndex)ini.GetValueAsInt(SaveKey, "TargetFolderIndex", (int)TargetFolderIndex.Personal);
            TargetFolder        = ini.GetValueAsString(SaveKey, "TargetFolder", String.Empty);
            
            FileNamingScheme = new FileNamingScheme();
            // Each part opens the file by name on its own, so the file is read once per part.
            FileNamingScheme.Load(fileName);

            JobSeparationSettings = new JobSeparationSetting();
            JobSeparationSettings.Load(fileName);
            
            FileFormatSettings  = new FileFormatSetting(fileName, SaveKey);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SaveSetting(string fileName, string sectionName)
        {
            // Same as the one-argument constructor, but every part reads from sectionName,
            // including the naming scheme and job separation.
            IniDocument ini = new IniDocument ();
            ini.Load(fileName);

            Format              = (SaveFormat)ini.GetValueAsInt(sectionName, "FileFormat", (int)SaveFormat.JPEG);
            TargetFolderIndex   = (TargetFolderIndex)ini.GetValueAsInt(sectionName, "TargetFolderIndex", (int)TargetFolderIndex.Personal);
            TargetFolder        = ini.GetValueAsString(sectionName, "TargetFolder", String.Empty);
            
            FileNamingScheme = new FileNamingScheme();
            FileNamingScheme.Load(fileName, sectionName);

            JobSeparationSettings = new JobSeparationSetting();
            JobSeparationSettings.Load(fileName, sectionName);
            
            FileFormatSettings = new FileFormatSetting(fileName, sectionName);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SaveSetting(SaveSetting setting)
        {
            // Scalar values are copied, and each nested setting is rebuilt through its own copy
            // constructor, so the copy does not share those objects with the source.
            Format               = setting.Format;
            TargetFolderIndex    = setting.TargetFolderIndex;
            TargetFolder         = setting.TargetFolder;
            FileNamingScheme     = new FileNamingScheme(setting.FileNamingScheme);
            JobSeparationSettings = new JobSeparationSetting(setting.JobSeparationSettings);
            FileFormatSettings   = new FileFormatSetting(setting.FileFormatSettings);
        }

        /// <summary>
        /// Save settings.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void Save(string fileName)
        {
            IniDocument ini = new IniDocument ();
            ini.Load(fileName);

            ini.SetValueAsInt   (SaveKey, "FileFormat", (int)Format);
            ini.SetValueAsInt   (SaveKey, "TargetFolderIndex", (int)TargetFolderIndex);
            ini.SetValueAsString(SaveKey, "TargetFolder", TargetFolder);

            // The parts save after this call and each loads the file itself, so they start from a
            // file that already holds these keys.
            ini.Save(fileName);

            FileNamingScheme    .Save(fileName);
            JobSeparationSettings.Save(fileName);
            FileFormatSettings  .Save(fileName, SaveKey);
        }

        /// <summary>
        /// Save settings.
        /// </summary>
        /// <param name="file">File name.</param>
        /// <param name="section">Section name.</param>
        internal void Save(string file, string section)
        {
            // Section-aware twin of Save(string): every part, including the naming scheme and job
            // separation, writes under section.
            IniDocument ini = new IniDocument ();
            ini.Load(file);

            ini.SetValueAsInt   (section, "FileFormat", (int)Format);
            ini.SetValueAsInt   (section, "TargetFolderIndex", (int)TargetFolderIndex);
            ini.SetValueAsString(section, "TargetFolder", TargetFolder);

            ini.Save(file);

            FileNamingScheme    .Save(file, section);
            JobSeparationSettings.Save(file, section);
            FileFormatSettings  .Save(file, section);
        }

        /// <summary>
        /// Return file extension for save format.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <returns>file extension</returns>
        public static string GetFileExtension(SaveFormat format)
        {
            // TIFF and MultiTiff share ".tif"; a format without a case yields an empty string, so
            // a name built from it gets no extension.
            switch (format)
            {
                case SaveFormat.BMP:
                    return ".bmp";
                case SaveFormat.JPEG:
                    return ".jpg";
                case SaveFormat.TIFF:
                case SaveFormat.MultiTiff:
                    return ".tif";
                case SaveFormat.PDF:
                    return ".pdf";
                case SaveFormat.PNG:
                    return ".png";
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// Information for Save file format.
    /// </summary>
    public class FileFormatSetting
    {
        /// <summary>
        /// Per-format values live in INI sections named section.FileFormatSettings.format, e.g.
        /// Save.FileFormatSettings.PDF.
        /// </summary>
        private const string KeySectionName = "FileFormatSettings";
        /// <summary>
        /// Marker stored in a format's dictionary beside encrypted entries; the value "0" tells
        /// GetData that secure entries were written by EncryptString.
        /// </summary>
        private const string SecureMethodKey = "SecureKeyMethod";

        /// <summary>
        /// Key text passed to KeyUtility for both encryption and decryption; changing it leaves
        /// previously stored passwords undecryptable.
        /// </summary>
        private const string SecureKeySeq = "<ENCRYPTION_KEY>";

        /// <summary>
        /// Settings.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();

        public FileFormatSetting()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public FileFormatSetting(FileFormatSetting src)
        {
            // Builds new inner dictionaries entry by entry, so later SetData calls on either
            // object do not affect the other.
            foreach (string mainKey in src.settings.Keys)
            {
                settings[mainKey] = new Dictionary<string, string>();
                foreach (string tag in src.settings[mainKey].Keys)
                {
                    settings[mainKey][tag] = src.settings[mainKey][tag];
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileFormatSetting(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);

            // Read values from file.
            foreach (string format in Enum.GetNames(typeof(SaveFormat)))
            {
                settings[format] = new Dictionary<string, string>();

                string section = sectionName + "." + KeySectionName + "." + format;
                IEnumerable<string> keys = ini.GetSectionKeys(section);
                foreach (string keyName in keys)
                {
                    settings[format][keyName] = ini.GetValueAsString(section, keyName, String.Empty);
                }
            }
        }

        /// <summary>
        /// Only the two PDF password keys count as secure; every other key is stored and returned
        /// as given.
        /// </summary>
        private bool IsSecureData(SaveFormat format, string keyName)
        {
            if ((format == SaveFormat.PDF) &&
                    ((keyName == "OpenEncryptPassword") || (keyName == "PrivilegesEncryptPassword")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets data.
        /// </summary>
        /// <param name="format">Save format.</param>
        /// <param name="keyName">Settings key name.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Value specified by key name, or defaultValue if not found.</returns>
        public string GetData(SaveFormat format, string keyName, string defaultValue)
        {
            string formatName = format.ToString();

            if (settings.ContainsKey(formatName) && settings[formatName].ContainsKey(keyName))
            {
                // Decrypts only when the key is secure, the marker is "0" and the value is
                // non-empty; a secure value without the marker is returned as stored, and
                // decryption errors reach the caller as CryptographicException.
                if (IsSecureData(format, keyName) &&
                        settings[formatName].ContainsKey(SecureMethodKey) &&
                        (settings[formatName][SecureMethodKey] == "0") &&
                        !string.IsNullOrEmpty(settings[formatName][keyName]))
                {
                    return KeyUtility.DecryptString(settings[formatName][keyName], SecureKeySeq);
                }

                return settings[formatName][keyName];
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets data.
        /// </summary>
        /// <param name="format">Save format.</param>
        /// <param name="keyName">Settings key name.</param>
        /// <param name="value">Value.</param>
        public void SetData(SaveFormat format, string keyName, string value)
        {
            string formatName = format.ToString();

            if (!settings.ContainsKey(formatName))
            {
                settings[formatName] = new Dictionary<string, string>();
            }

            // A non-empty password is encrypted and the format's marker is set to "0"; an empty
            // one is stored as is, leaving the marker alone, and GetData returns it unchanged
            // because it skips empty values.
            if (IsSecureData(format, keyName) && !string.IsNullOrEmpty(value))
            {
                settings[formatName][keyName] = KeyUtility.EncryptString(value, SecureKeySeq);
                settings[formatName][SecureMethodKey] = "0";
            }
            else
            {
                settings[formatName][keyName] = value;
            }
        }

        /// <summary>
        /// Saves all setting values.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="sectionName">Section name.</param>
        public void Save(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument ();
            ini.Load(fileName);

            // Write values to file.
            foreach (string format in settings.Keys)
            {
                foreach (string keyName in settings[format].Keys)
                {
                    string section = sectionName + "." + KeySectionName + "." + format;
                    ini.SetValueAsString(section, keyName, settings[format][keyName]);
                }
            }

            ini.Save(fileName);
        }

        /// <summary>
        /// DES helpers for the password entries: the key text is UTF-8 encoded and fitted to the
        /// key and IV lengths by ResizeBytesArray, so both are made from the same bytes, and
        /// ciphertext is carried as Base64.
        /// </summary>
        internal static class KeyUtility
        {
            public static string EncryptString(string text, string key)
            {
                byte[] bytesIn = Encoding.UTF8.GetBytes(text);

                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    byte[] bytesKey = Encoding.UTF8.GetBytes(key);

                    // The provider's generated Key and IV are read only for their lengths, 8 bytes
                    // each for DES, and then replaced.
                    des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                    des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

                    try
                    {
                        return EncryptBytes(bytesIn, des);
                    }
                    catch (ArgumentException)
                    {
                        // Argument errors from the transform are rethrown as
                        // CryptographicException, so callers see one exception type for bad input.
                        throw new CryptographicException();
                    }
                }
            }

            private static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
            {
                using (MemoryStream msOut = new MemoryStream())
                {
                    using (ICryptoTransform desencrypt = des.CreateEncryptor())
                    {
                        using (CryptoStream cryptostreamEncr = new CryptoStream(msOut, desencrypt, CryptoStreamMode.Write))
                        {
                            cryptostreamEncr.Write(bytesIn, 0, bytesIn.Length);
                            cryptostreamEncr.FlushFinalBlock();
                        }

                        // The CryptoStream has already been disposed, which closes msOut, but
                        // MemoryStream.ToArray still works after close, and FlushFinalBlock has
                        // written the padded last block.
                        var bytesOut = msOut.ToArray();
                        return Convert.ToBase64String(bytesOut);
                    }
                }
            }

            public static string DecryptString(string text, string key)
            {
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    try
                    {
                        byte[] bytesKey = Encoding.UTF8.GetBytes(key);

                        des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                        des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

                        // Invalid Base64 throws FormatException, which is not an ArgumentException
                        // and so passes out unchanged.
                        byte[] encryptedBytes = Convert.FromBase64String(text);
                        using (MemoryStream msIn = new MemoryStream(encryptedBytes))
                        {
                            return DecryptFromStream(des, msIn);
                        }
                    }
                    catch (ArgumentException)
                    {
                        throw new CryptographicException();
                    }
                }
            }

            private static string DecryptFromStream(DESCryptoServiceProvider des, MemoryStream msIn)
            {
                using (ICryptoTransform desdecrypt = des.CreateDecryptor())
                {
                    using (CryptoStream cryptostreamDecr = new CryptoStream(msIn, desdecrypt, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptostreamDecr, Encoding.UTF8))
                        {
                            // Decodes the decrypted bytes as UTF-8, the encoding EncryptString
                            // used for the plaintext.
                            return reader.ReadToEnd();
                        }
                    }
                }
            }

            /// <summary>
            /// Shorter input is zero-padded; longer input is folded by XOR-ing byte i into slot i
            /// mod newSize, so 16 bytes into 8 give newBytes[k] = bytes[k] ^ bytes[k + 8].
            /// </summary>
            private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
            {
                byte[] newBytes = new byte[newSize];
                if (bytes.Length <= newSize)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newBytes[i] = bytes[i];
                    }
                }
                else
                {
                    int j = 0;
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newBytes[j++] ^= bytes[i];
                        if (j >= newBytes.Length)
                        {
                            j = 0;
                        }
                    }
                }

                return newBytes;
            }
        }
    }
}
