/*
 * Supplies image writers that produce PNG files line by line. The factory creates a nested writer
 * and opens it at once with the size, dpi, format and palette. The caller then pushes lines with
 * WriteLine and disposes the writer to release the underlying PngWriter.
 */
using System;
using Mivolix.Imaging.IO;
using Mivolix.PhotoScan.IO;
using System.Drawing.Imaging;
using System.Drawing;

namespace DocumentCapture {
    class PngFileWriterFactory : IImageWriterFactory
    {
        #region IImageWriterFactory メンバ

        public virtual IImageWriter CreateFileWriter(string fileName, int width, int height, PixelFormat format, int horizontalDPI, int verticalDPI, Color[] palette)
        {
            // The writer is returned already opened, ready for the first WriteLine.
            PngFileWriterImpl wrap = new PngFileWriterImpl();
            wrap.Open(fileName, width, height, horizontalDPI, verticalDPI, format, palette);
            return wrap;
        }

        #endregion

        class PngFileWriterImpl : IImageWriter {
            PngWriter writer = null;
            string fileName = null;
            /// <summary>
            /// Counts WriteLine calls made while a writer exists; Open resets it to zero.
            /// </summary>
            int lineIndex = 0;

            public PngFileWriterImpl()
            {
            }

            public void Open(string fileName, int width, int height, int horizontalDPI, int verticalDPI, PixelFormat format, Color [] palette) {

                lineIndex = 0;

                this.fileName = fileName;
                // Reopening disposes the previous PngWriter, so one object can write several files
                // in turn.
                if (writer != null) {
                    writer.Dispose();
                }
                writer = new PngWriter();

                // The horizontal dpi is the one stored and passed to the PngWriter.
                this.Dpi = horizontalDPI;
                PixelFormat = format;
                // Stride is each line's byte count rounded up to a multiple of four. Width 10
                // gives 12 at 8 bits, (10+7)/8 = 2 then 4 at 1 bit, and 30 then 32 at 24 bits.
                // Other formats leave Stride at its earlier value, 0 on a first Open.
                if (format == PixelFormat.Format8bppIndexed)
                {
                    this.Stride = (width + 3) & ~3;
                }
                else if (format == PixelFormat.Format1bppIndexed)
                {
                    this.Stride = (((width + 7) / 8) + 3) & ~3;
                }
                else if (format == PixelFormat.Format24bppRgb)
                {
                    this.Stride = (width * 3 + 3) & ~3;
                }

                writer.OpenStream(fileName, width, height, horizontalDPI, format, palette);
            }

            public bool WriteLine(byte[] buffer)
            {
                if (writer != null) {
                    ++lineIndex;
                    return writer.WriteLine(buffer);
                }
                return false;
            }

            public int Stride
            {
                get;
                private set;
            }

            public PixelFormat PixelFormat
            {
                get;
                private set;
            }

            public int Width
            {
                get {
                    // Width and Height read the PngWriter, so they are only valid between Open and
                    // Dispose.
                    return writer.Width;
                }
            }

            public int Height
            {
                get {
                    return writer.Height;
                }
            }

            public int Dpi {
                get;
                private set;
            }

            #region IDisposable メンバ

            public void Dispose()
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }

            #endregion
        }
    }
}
