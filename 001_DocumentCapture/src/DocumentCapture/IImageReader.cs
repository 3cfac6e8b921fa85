using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// An image file with its properties.
    /// </summary>
    public interface IImageFile
    {
        string FileName { get; }

        /// <summary>
        /// The property stored under <paramref name="keyword"/>, or null.
        /// </summary>
        object GetProperty(string keyword);
    }

    /// <summary>
    /// Reads an image line by line, top to bottom, in the GDI+ layout of <see cref="PixelFormat"/>.
    /// </summary>
    public interface IImageReader : IImageFile, IDisposable
    {
        int Width { get; }

        int Height { get; }

        int Stride { get; }

        PixelFormat PixelFormat { get; }

        int HorizontalResolution { get; }

        int VerticalResolution { get; }

        Color[] Palette { get; }

        /// <summary>
        /// Reads the next line into <paramref name="buffer"/>; false at the end or on an error.
        /// </summary>
        bool ReadLine(byte[] buffer);

        /// <summary>
        /// Goes back to the first line.
        /// </summary>
        void SeekToBegin();

        Bitmap CreateBitmap();
    }

    /// <summary>
    /// Writes an image line by line, top to bottom; Dispose completes the file.
    /// </summary>
    public interface IImageWriter : IDisposable
    {
        int Width { get; }

        int Height { get; }

        int Stride { get; }

        int Dpi { get; }

        PixelFormat PixelFormat { get; }

        bool WriteLine(byte[] buffer);
    }
}
