// A small working replacement of the maker's codec module ImageEncoder2.dll, which is not rebuilt.
// FileEncoderFactory2 makes the encoders FileEncodeManager loads by name:
//   JPEG, BMP         one file per page, written with System.Drawing (GDI+).
//   TIFF, MultiTIFF   one file per page, or all pages added to one encoder in one file: 24-bit RGB, LZW, written
//                     with BitMiracle.LibTiff.NET 2.4.660 (libgdiplus has no multi-frame SaveAdd).
//   PDF               all pages added to one encoder in one file, each page a JPEG image, written with PDFsharp 6.2.4.
// Every file keeps the pages' resolution (IImageReader.HorizontalResolution/VerticalResolution), and a PDF page is
// as large as its image at that resolution.
// FileEncodeManager gives each output file an encoder of its own, so a one-page format names page i
// generator.CreateFileName(i) and a multi-page format names its file CreateFileName(0); the format's extension is
// added, and "" skips the page or file. The only format setting is JPEG's "Quality" (1-100, default 85); PDF pages
// use the default. "RegistryBase" is not used.
namespace Mivolix.Imaging.IO
{
    using System.Collections.Generic;

    public class FileEncoderFactory2 : IFileEncoderFactory2
    {
        public IFileEncoder2 CreateEncoder(FileType type)
        {
            return new FileEncoder(type);
        }

        public IFileEncoderUI CreateEncoderUI(FileType type)
        {
            return new FileEncoderSettings(type);
        }
    }

    /// <summary>
    /// The settings of one format, with their defaults.
    /// </summary>
    internal class FileEncoderSettings : IFileEncoderUI, IFileEncoderSettings
    {
        public const string QualityKey = "Quality";

        public const int DefaultQuality = 85;

        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public FileEncoderSettings(FileType type)
        {
            if (type == FileType.JPEG)
            {
                keys.Add(QualityKey);
                values[QualityKey] = DefaultQuality;
            }
        }

        public IFileEncoderSettings Settings
        {
            get { return this; }
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public string GetKey(int index)
        {
            return keys[index];
        }

        /// <summary>
        /// Null for a key the format does not have.
        /// </summary>
        public object GetValue(string key)
        {
            object value;
            values.TryGetValue(key, out value);
            return value;
        }

        public void SetValue(string key, object value)
        {
            values[key] = value;
        }
    }
}
