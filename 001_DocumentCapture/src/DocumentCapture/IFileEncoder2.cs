using System;
using System.ComponentModel;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// The file formats of the encoder module.
    /// </summary>
    public enum FileType
    {
        BMP,
        JPEG,
        TIFF,
        MultiTIFF,
        PDF
    }

    /// <summary>
    /// Encodes the added pages into files.
    /// </summary>
    public interface IFileEncoder2
    {
        event ProgressChangedEventHandler ProgressChanged;

        void AddImage(IImageReader reader);

        /// <summary>
        /// Writes page i to <c>generator.CreateFileName(i)</c> plus the format's extension
        /// ("" skips the page) and reports each written file to <paramref name="store"/>.
        /// </summary>
        void Save(IFileNameGenerator generator, IFileNameStore store);

        void Cancel();

        void SetEncoderProperty(string name, object value);
    }

    /// <summary>
    /// The class named "Mivolix.Imaging.IO.FileEncoderFactory2" in ImageEncoder2.dll.
    /// </summary>
    public interface IFileEncoderFactory2
    {
        IFileEncoder2 CreateEncoder(FileType type);

        IFileEncoderUI CreateEncoderUI(FileType type);
    }

    /// <summary>
    /// The settings of one file format.
    /// </summary>
    public interface IFileEncoderUI
    {
        IFileEncoderSettings Settings { get; }
    }

    /// <summary>
    /// The named values of a format's settings (int, bool or string).
    /// </summary>
    public interface IFileEncoderSettings
    {
        int Count { get; }

        string GetKey(int index);

        object GetValue(string key);

        void SetValue(string key, object value);
    }

    public interface IFileNameGenerator
    {
        /// <summary>
        /// The path, without extension, of page <paramref name="index"/>; "" when it is not saved.
        /// </summary>
        string CreateFileName(int index);
    }

    public interface IFileNameStore
    {
        void AddFileName(string fileName);
    }
}
