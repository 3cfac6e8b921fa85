/*
 * Wraps a PNG file both as a database image and as a line-by-line image reader. As a database
 * image it carries a preview Image whose size, resolution and format are set from outside. Open
 * starts a PngReader on the file and fills the same properties, after which ReadLine pulls
 * successive lines until SeekToBegin reopens the file at its start. The optional image file
 * supplies GetProperty values, and Dispose releases both the preview and the reader.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
    class PngDbImage : IDbImage, Mivolix.Imaging.IO.IImageReader, IDisposable
    {
        public int FrameCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Only one frame exists, so the requested index is ignored and 0 is returned.
        /// </summary>
        public int SelectActiveFrame(int index)
        {
            return 0;
        }

        public Size Size { get; set; }

        public float HorizontalResolution { get; set; }

        public float VerticalResolution { get; set; }

        Mivolix.PhotoScan.IO.PngReader readerImpl = null;

        Mivolix.Imaging.IO.IImageFile file;

        /// <summary>
        /// The reader interface wants whole-number dpi, so the float values are rounded: 299.6
        /// becomes 300.
        /// </summary>
        int Mivolix.Imaging.IO.IImageReader.HorizontalResolution
        {
            get
            {
                return (int) Math.Round(HorizontalResolution);
            }
        }

        int Mivolix.Imaging.IO.IImageReader.VerticalResolution
        {
            get
            {
                return (int) Math.Round(VerticalResolution);
            }
        }

        public PixelFormat PixelFormat { get; set; }

        public Image Image { get; set; }

        string fileName = string.Empty;

        /// <summary>
        /// file may be null, as for the preview images PngReaderFactory builds, and GetProperty
        /// then returns null.
        /// </summary>
        public PngDbImage(Mivolix.Imaging.IO.IImageFile file)
        {
            this.file = file;
        }

        public void Dispose()
        {
            if (this.Image != null)
            {
                Image.Dispose();
                Image = null;
            }

            if (readerImpl != null)
            {
                readerImpl.Dispose();
                readerImpl = null;
            }
        }

        public bool Open(string fileName)
        {
            this.fileName = fileName;
            // Any previous reader is released first, so Open can be called again on the same
            // object.
            if (readerImpl != null)
            {
                readerImpl.Dispose();
                readerImpl = null;
            }
            readerImpl = new Mivolix.PhotoScan.IO.PngReader();
            if (readerImpl.Open(fileName))
            {
                this.Size = new System.Drawing.Size(readerImpl.Width, readerImpl.Height);
                // The reader's single dpi value sets both directions.
                this.VerticalResolution = this.HorizontalResolution = readerImpl.Dpi;
                // The stride set next follows the format: width 100 at 24 bits gives
                // (2400+31)/32*4 = 300 bytes, and at 1 bit (100+31)/32*4 = 16.
                this.PixelFormat = readerImpl.Format;
                // A line as ReadLine fills it, padded to four bytes as in a bitmap.
                this.Stride = (readerImpl.Width * System.Drawing.Image.GetPixelFormatSize(readerImpl.Format) + 31) / 32 * 4;
                return true;
            }

            return false;
        }

        public bool ReadLine(byte[] buffer)
        {
            // Without a reader no line can be read, so false is returned.
            if (readerImpl != null)
                return readerImpl.ReadLine(buffer);
            return false;
        }

        public int Stride
        {
            get;
            set;
        }

        public int Width
        {
            get
            {
                return this.Size.Width;
            }
        }

        public int Height
        {
            get
            {
                return this.Size.Height;
            }
        }

        public void SeekToBegin()
        {
            if (readerImpl != null)
            {
                // Rewinding closes the current reader and opens a fresh one on the same file. If
                // the file no longer exists, readerImpl stays null and later ReadLine calls return
                // false.
                readerImpl.Close();
                readerImpl = null;
            }
            if (System.IO.File.Exists(fileName))
            {
                readerImpl = new Mivolix.PhotoScan.IO.PngReader();
                readerImpl.Open(fileName);
            }
        }

        public System.Drawing.Bitmap CreateBitmap()
        {
            // The bitmap is loaded straight from the file path, independent of the line reader's
            // position.
            return new Bitmap(fileName);
        }

        public Color[] Palette
        {
            get
            {
                // With no reader an empty palette is returned rather than null.
                if (readerImpl == null)
                {
                    return new Color[0];
                }
                return readerImpl.Palette;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public object GetProperty(string keyword)
        {
            if (file != null)
                return file.GetProperty(keyword);
            return null;
        }

    }
}
