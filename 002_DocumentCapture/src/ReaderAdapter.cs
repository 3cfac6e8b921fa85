/*
 * Presents any wrapped image reader as a 24-bit BGR reader. Each ReadLine reads one source line
 * into a private buffer and expands it. Indexed 1- and 8-bit lines go through the palette, 32-bit
 * lines drop their fourth byte, and 24-bit sources pass straight through. Size, resolution, file
 * name, properties, rewinding and disposal all go to the wrapped reader.
 */
using Mivolix.Imaging.IO;
using System.Drawing.Imaging;
using System.Drawing;

namespace DocumentCapture
{
    class ReaderAdapter : IImageReader
    {
        byte[] innerBuffer;
        IImageReader readerImpl;
        PixelFormat innerFormat;

        public ReaderAdapter(IImageReader reader)
        {
            readerImpl = reader;
            innerFormat = reader.PixelFormat;
            if (innerFormat != PixelFormat.Format24bppRgb)
            {
                // The private line buffer is sized for a 32-bit line, four bytes per pixel rounded
                // up to a multiple of four, plus eight spare bytes: width 10 gives 40 + 8 = 48.
                innerBuffer = new byte[(((reader.Width * 4 + 3) & ~3) + 8)];
            }
        }

        public bool ReadLine(byte[] buffer)
        {
            // The caller's buffer must hold at least Width * 3 bytes; 24-bit lines are read into
            // it directly, and all other formats go through innerBuffer.
            if (innerFormat == PixelFormat.Format24bppRgb)
            {
                return readerImpl.ReadLine(buffer);
            }

            int width = readerImpl.Width;

            bool ret = false;

            switch (innerFormat)
            {
                case PixelFormat.Format1bppIndexed:
                    {
                        ret = readerImpl.ReadLine(innerBuffer);

                        Color[] palette = readerImpl.Palette;
                        for (int i = 0; i < width; i++)
                        {
                            // Pixels are packed eight to a byte with the highest bit first, so
                            // pixel 10 is bit 5 of byte 1.
                            int pixel = (innerBuffer[i / 8] >> (7 - (i % 8))) & 0x01;
                            // Each output pixel takes three bytes in blue, green, red order, the
                            // layout of a 24-bit line.
                            buffer[i * 3] = palette[pixel].B;
                            buffer[i * 3 + 1] = palette[pixel].G;
                            buffer[i * 3 + 2] = palette[pixel].R;
                        }
                    }
                    break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    {
                        ret = readerImpl.ReadLine(innerBuffer);
                        for (int i = 0; i < width; i++)
                        {
                            // The first three bytes of each four are copied and the fourth is
                            // dropped.
                            buffer[i * 3] = innerBuffer[i * 4];
                            buffer[i * 3 + 1] = innerBuffer[i * 4 + 1];
                            buffer[i * 3 + 2] = innerBuffer[i * 4 + 2];
                        }
                    }
                    break;
                case PixelFormat.Format8bppIndexed:
                    {
                        ret = readerImpl.ReadLine(innerBuffer);
                        Color[] palette = readerImpl.Palette;
                        for (int i = 0; i < width; i++)
                        {
                            buffer[i * 3] = palette[innerBuffer[i]].B;
                            buffer[i * 3 + 1] = palette[innerBuffer[i]].G;
                            buffer[i * 3 + 2] = palette[innerBuffer[i]].R;
                        }
                    }
                    break;
            }
            // For a format not listed, buffer is left untouched and false is returned.
            return ret;
        }

        public int Stride
        {
            get;
            set;
        }

        public PixelFormat PixelFormat
        {
            get
            {
                // This is 24-bit whatever the wrapped reader's format, since every line is
                // converted.
                return PixelFormat.Format24bppRgb;
            }
        }

        public int Width
        {
            get
            {
                return readerImpl.Width;
            }
        }

        public int Height
        {
            get
            {
                return readerImpl.Height;
            }
        }

        public int VerticalResolution
        {
            get
            {
                return readerImpl.VerticalResolution;
            }
        }

        public int HorizontalResolution
        {
            get
            {
                return readerImpl.HorizontalResolution;
            }
        }

        public void SeekToBegin()
        {
            readerImpl.SeekToBegin();
        }

        public Color[] Palette
        {
            get
            {
                // Converted lines carry their colours directly, so there is no palette.
                return new Color[0];
            }
        }

        public Bitmap CreateBitmap()
        {
            return readerImpl.CreateBitmap();
        }

        public void Dispose()
        {
            readerImpl.Dispose();
        }

        public string FileName
        {
            get
            {
                return readerImpl.FileName;
            }
        }

        public object GetProperty(string keyword)
        {
            return readerImpl.GetProperty(keyword);
        }
    }
}
