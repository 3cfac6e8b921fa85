using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DocumentCaptureCore;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Reads page index of an <see cref="InnerImageDB"/> line by line, in the bitmap's own pixel
    /// format and palette. The bitmap is asked for afresh on every use, because the database
    /// keeps only one and disposes it when another page is asked for.
    /// </summary>
    internal class BitmapReader : IImageReader
    {
        readonly InnerImageDB db;
        readonly int index;
        int line;

        internal BitmapReader(InnerImageDB db, int index)
        {
            this.db = db;
            this.index = index;
        }

        public int Width
        {
            get { return db.GetBitmap(index).Width; }
        }

        public int Height
        {
            get { return db.GetBitmap(index).Height; }
        }

        public int Stride
        {
            get { return (Width * Image.GetPixelFormatSize(PixelFormat) + 31) / 32 * 4; }
        }

        public PixelFormat PixelFormat
        {
            get { return db.GetBitmap(index).PixelFormat; }
        }

        public int HorizontalResolution
        {
            get { return (int)Math.Round(db.GetBitmap(index).HorizontalResolution); }
        }

        public int VerticalResolution
        {
            get { return (int)Math.Round(db.GetBitmap(index).VerticalResolution); }
        }

        public Color[] Palette
        {
            get { return db.GetBitmap(index).Palette.Entries; }
        }

        public string FileName
        {
            get { return (string)db.GetImageProperty(index, "FileName"); }
        }

        public object GetProperty(string keyword)
        {
            return db.GetImageProperty(index, keyword);
        }

        /// <summary>
        /// Copies one padded row, Stride bytes, into buffer; false after the last line or on an
        /// error.
        /// </summary>
        public bool ReadLine(byte[] buffer)
        {
            try
            {
                Bitmap bmp = db.GetBitmap(index);
                if (line >= bmp.Height)
                {
                    return false;
                }
                BitmapData data = bmp.LockBits(new Rectangle(0, line, bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);
                try
                {
                    Marshal.Copy(data.Scan0, buffer, 0, data.Stride);
                }
                finally
                {
                    bmp.UnlockBits(data);
                }
                line++;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void SeekToBegin()
        {
            line = 0;
        }

        public Bitmap CreateBitmap()
        {
            return (Bitmap)db.GetBitmap(index).Clone();
        }

        /// <summary>
        /// The bitmap belongs to the database, so there is nothing to release here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
