/*
 * Exposes a process-wide, replaceable IImageWriterFactory, preset to a built-in factory that
 * writes PNG files through System.Drawing. The built-in writer builds the whole image in memory,
 * one row per WriteLine call. It saves to the file only when disposed, so callers must dispose it
 * to get output. The static constructor creates the singleton before the class is first used.
 */
namespace DocumentCapture
{
    using System;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Mivolix.Imaging;
    using Mivolix.Imaging.IO;

    public class PngFactoryManager
    {
        private static readonly PngFactoryManager instance;

        static PngFactoryManager()
        {
            instance = new PngFactoryManager();
        }

        private PngFactoryManager()
        {
            Factory = new DummyFactory();
        }

        /// <summary>
        /// Settable, so another factory can replace the built-in one for every later caller of
        /// Instance.
        /// </summary>
        public IImageWriterFactory Factory { get; set; }

        public static PngFactoryManager Instance
        {
            get
            {
                return instance;
            }
        }

        #region Nested type: DummyFactory

        private class DummyFactory : IImageWriterFactory
        {
            #region IImageWriterFactory Members

            public IImageWriter CreateFileWriter(string file, int width, int height, PixelFormat format,
                                                 int horizontalDpi,
                                                 int verticalDpi, Color[] palette)
            {
                return new BitmapWriter(file, width, height, format, horizontalDpi, verticalDpi, palette);
            }

            #endregion

            #region Nested type: BitmapWriter

            /// <summary>
            /// Keeps a Bitmap of the requested size, format and resolution, fills it top to bottom
            /// and saves it as PNG on Dispose.
            /// </summary>
            private class BitmapWriter : IImageWriter, IDisposable
            {
                private Bitmap bmp;
                private readonly ImageFormat format;
                private int lineIndex;
                private readonly string fileName;

                public BitmapWriter(string file, int width, int height, PixelFormat pixelFormat, int horizontalDpi,
                                    int verticalDpi, Color[] palette)
                {
                    fileName = file;
                    bmp = new Bitmap(width, height, pixelFormat);
                    bmp.SetResolution(horizontalDpi, verticalDpi);

                    // Only indexed formats carry a palette. The getter returns a copy, so the
                    // entries are edited on that copy and assigned back. Only the smaller of the
                    // two lengths is copied, for example at most 2 entries for 1bpp.
                    if (bmp.PixelFormat == PixelFormat.Format1bppIndexed
                        || bmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        ColorPalette pal = bmp.Palette;

                        for (int i = 0; i < Math.Min(pal.Entries.Length, palette.Length); i++)
                        {
                            pal.Entries[i] = palette[i];
                        }

                        bmp.Palette = pal;
                    }

                    format = ImageFormat.Png;
                    lineIndex = 0;
                }

                #region IImageWriter Members

                public int Dpi
                {
                    // Reports only the horizontal resolution, truncated to int.
                    get { return (int)bmp.HorizontalResolution; }
                }

                public int Height
                {
                    get { return bmp.Height; }
                }

                public PixelFormat PixelFormat
                {
                    get { return bmp.PixelFormat; }
                }

                /// <summary>
                /// Only stored; the row copy uses the bitmap's own stride, not this value.
                /// </summary>
                public int Stride { get; set; }

                public int Width
                {
                    get { return bmp.Width; }
                }

                public bool WriteLine(byte[] buffer)
                {
                    // Rows are written in order, one per call. After Height calls, every further
                    // call returns false.
                    if (lineIndex >= 0 && lineIndex < Height)
                    {
                        BitmapData data = null;

                        try
                        {
                            // Locks a one-pixel-high strip at the current row and copies
                            // data.Stride bytes from the start of buffer into it. The buffer must
                            // therefore hold at least one full padded row.
                            data = bmp.LockBits(new Rectangle(0, lineIndex, Width, 1), ImageLockMode.ReadWrite,
                                                bmp.PixelFormat);
                            Marshal.Copy(buffer, 0, data.Scan0, data.Stride);
                        }
                        catch
                        {
                        }

                        // Failures while locking or copying are ignored. The strip is unlocked if
                        // it was locked, and the row still counts as written.
                        if (data != null)
                            bmp.UnlockBits(data);

                        lineIndex++;
                        return true;
                    }

                    return false;
                }

                #endregion

                #region IDisposable Members

                public void Dispose()
                {
                    // A failed save is thrown on to the caller; the bitmap is released either way.
                    try
                    {
                        bmp.Save(fileName, format);
                    }
                    finally
                    {
                        bmp.Dispose();

                        bmp = null;
                    }
                }

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
