using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Mivolix.PhotoScan.IO
{
    /// <summary>
    /// Reads a non-interlaced PNG one line at a time, so a large page is never held whole.
    /// Lines come in the GDI+ layout of <see cref="Format"/>: 1-bit images stay 1bppIndexed, other
    /// grey and palette images become 8bppIndexed, RGB becomes 24bppRgb (B, G, R) and images with
    /// alpha become 32bppArgb (B, G, R, A). 16-bit samples keep their high byte.
    /// </summary>
    public class PngReader : IDisposable
    {
        FileStream file;
        Stream pixels;
        int bitDepth;
        int colorType;
        int channels;
        int line;
        byte[] current;
        byte[] previous;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// From the pHYs chunk; 96 when the file gives none, so it is never zero.
        /// </summary>
        public int Dpi { get; private set; }

        public PixelFormat Format { get; private set; }

        public Color[] Palette { get; private set; }

        /// <summary>
        /// Reads the header chunks up to the first IDAT. False when the file is not a PNG this
        /// reader can stream, an interlaced one included.
        /// </summary>
        public bool Open(string fileName)
        {
            Close();
            try
            {
                file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536);
                byte[] signature = ReadBytes(file, 8);
                if (signature[0] != 0x89 || signature[1] != 'P' || signature[2] != 'N' || signature[3] != 'G')
                {
                    Close();
                    return false;
                }
                Dpi = 96;
                Palette = new Color[0];
                byte[] plte = null;
                int interlace = 0;
                while (true)
                {
                    int length = ReadInt(file);
                    string type = System.Text.Encoding.ASCII.GetString(ReadBytes(file, 4));
                    if (type == "IDAT")
                    {
                        pixels = new IdatStream(file, length);
                        // Skips the two-byte zlib header, which DeflateStream does not read.
                        ReadBytes(pixels, 2);
                        pixels = new DeflateStream(pixels, CompressionMode.Decompress);
                        break;
                    }
                    byte[] data = ReadBytes(file, length);
                    ReadBytes(file, 4);
                    if (type == "IHDR")
                    {
                        Width = ToInt(data, 0);
                        Height = ToInt(data, 4);
                        bitDepth = data[8];
                        colorType = data[9];
                        interlace = data[12];
                    }
                    else if (type == "PLTE")
                    {
                        plte = data;
                    }
                    else if (type == "pHYs" && data[8] == 1)
                    {
                        // Pixels per metre; 11811 gives 300 dpi.
                        int dpi = (int)Math.Round(ToInt(data, 0) * 0.0254);
                        if (dpi > 0)
                        {
                            Dpi = dpi;
                        }
                    }
                    else if (type == "IEND")
                    {
                        Close();
                        return false;
                    }
                }

                channels = new int[] { 1, 0, 3, 1, 2, 0, 4 }[colorType];
                if (interlace != 0 || channels == 0 || Width <= 0 || Height <= 0)
                {
                    Close();
                    return false;
                }

                if (colorType == 0 || colorType == 3)
                {
                    Format = bitDepth == 1 ? PixelFormat.Format1bppIndexed : PixelFormat.Format8bppIndexed;
                    if (plte != null)
                    {
                        Palette = new Color[plte.Length / 3];
                        for (int i = 0; i < Palette.Length; i++)
                        {
                            Palette[i] = Color.FromArgb(plte[i * 3], plte[i * 3 + 1], plte[i * 3 + 2]);
                        }
                    }
                    else
                    {
                        // Grey levels; a 16-bit sample is read as its high byte, so 256 levels.
                        int levels = 1 << Math.Min(bitDepth, 8);
                        Palette = new Color[levels];
                        for (int i = 0; i < levels; i++)
                        {
                            int grey = i * 255 / (levels - 1);
                            Palette[i] = Color.FromArgb(grey, grey, grey);
                        }
                    }
                }
                else
                {
                    Format = colorType == 2 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
                }

                current = new byte[(Width * channels * bitDepth + 7) / 8];
                previous = new byte[current.Length];
                line = 0;
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Reads the next line into buffer; false after the last line or on an error.
        /// </summary>
        public bool ReadLine(byte[] buffer)
        {
            if (pixels == null || line >= Height)
            {
                return false;
            }
            try
            {
                ReadRow();
            }
            catch
            {
                return false;
            }
            line++;

            int width = Width;
            if (Format == PixelFormat.Format1bppIndexed)
            {
                // PNG packs bits most significant first, as GDI+ does.
                Buffer.BlockCopy(current, 0, buffer, 0, current.Length);
            }
            else if (Format == PixelFormat.Format8bppIndexed)
            {
                for (int x = 0; x < width; x++)
                {
                    buffer[x] = Sample(x);
                }
            }
            else if (colorType == 4)
            {
                for (int x = 0; x < width; x++)
                {
                    byte grey = Sample(x * 2);
                    buffer[x * 4] = grey;
                    buffer[x * 4 + 1] = grey;
                    buffer[x * 4 + 2] = grey;
                    buffer[x * 4 + 3] = Sample(x * 2 + 1);
                }
            }
            else
            {
                // RGB(A) becomes B, G, R(, A).
                for (int x = 0; x < width; x++)
                {
                    buffer[x * channels] = Sample(x * channels + 2);
                    buffer[x * channels + 1] = Sample(x * channels + 1);
                    buffer[x * channels + 2] = Sample(x * channels);
                    if (channels == 4)
                    {
                        buffer[x * 4 + 3] = Sample(x * 4 + 3);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Makes a preview in <see cref="Format"/> whose longer side is at most maxLength, picking
        /// the nearest source pixels while the lines stream past. It reads from the current line,
        /// so call it straight after Open. A request larger than the image gives the full size.
        /// </summary>
        public Bitmap CreateBitmap(int maxLength)
        {
            double scale = Math.Min(1.0, (double)maxLength / Math.Max(Width, Height));
            int width = Math.Max(1, (int)(Width * scale));
            int height = Math.Max(1, (int)(Height * scale));
            int bits = Image.GetPixelFormatSize(Format);

            Bitmap bmp = new Bitmap(width, height, Format);
            try
            {
                if (bits <= 8)
                {
                    ColorPalette palette = bmp.Palette;
                    for (int i = 0; i < Palette.Length && i < palette.Entries.Length; i++)
                    {
                        palette.Entries[i] = Palette[i];
                    }
                    bmp.Palette = palette;
                }

                byte[] source = new byte[Width * 4 + 4];
                byte[] target = new byte[(width * bits + 7) / 8];
                // One lock for the whole bitmap: libgdiplus loses writes to a one-row lock of an
                // indexed bitmap.
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, Format);
                int y = 0;
                for (int row = 0; row < height; row++)
                {
                    // Source line for this preview row; lines in between are read and dropped.
                    int sourceLine = (int)((long)row * Height / height);
                    while (y <= sourceLine)
                    {
                        if (!ReadLine(source))
                        {
                            throw new InvalidDataException();
                        }
                        y++;
                    }
                    for (int x = 0; x < width; x++)
                    {
                        int sx = (int)((long)x * Width / width);
                        if (bits == 1)
                        {
                            int bit = (source[sx / 8] >> (7 - sx % 8)) & 1;
                            target[x / 8] = (byte)((target[x / 8] & ~(0x80 >> (x % 8))) | (bit << (7 - x % 8)));
                        }
                        else
                        {
                            Buffer.BlockCopy(source, sx * bits / 8, target, x * bits / 8, bits / 8);
                        }
                    }
                    Marshal.Copy(target, 0, new IntPtr(data.Scan0.ToInt64() + (long)row * data.Stride), target.Length);
                }
                bmp.UnlockBits(data);
            }
            catch
            {
                bmp.Dispose();
                throw;
            }
            return bmp;
        }

        public void Close()
        {
            if (pixels != null)
            {
                pixels.Dispose();
                pixels = null;
            }
            if (file != null)
            {
                file.Dispose();
                file = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Inflates one row and undoes its filter (None, Sub, Up, Average, Paeth).
        /// </summary>
        void ReadRow()
        {
            byte[] swap = previous;
            previous = current;
            current = swap;

            int filter = ReadBytes(pixels, 1)[0];
            int count = current.Length;
            int read = 0;
            while (read < count)
            {
                int n = pixels.Read(current, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }

            // Bytes per complete pixel, at least 1. Both rows start as zeros, so the first row sees
            // a zero row above it.
            int bpp = Math.Max(1, channels * bitDepth / 8);
            for (int i = 0; i < count; i++)
            {
                int a = i >= bpp ? current[i - bpp] : 0;
                int b = previous[i];
                int c = i >= bpp ? previous[i - bpp] : 0;
                switch (filter)
                {
                    case 1:
                        current[i] += (byte)a;
                        break;
                    case 2:
                        current[i] += (byte)b;
                        break;
                    case 3:
                        current[i] += (byte)((a + b) / 2);
                        break;
                    case 4:
                        int p = a + b - c;
                        int pa = Math.Abs(p - a);
                        int pb = Math.Abs(p - b);
                        int pc = Math.Abs(p - c);
                        current[i] += (byte)(pa <= pb && pa <= pc ? a : pb <= pc ? b : c);
                        break;
                }
            }
        }

        /// <summary>
        /// Sample number index of the current row, counted across channels, as a byte.
        /// </summary>
        byte Sample(int index)
        {
            switch (bitDepth)
            {
                case 8:
                    return current[index];
                case 16:
                    return current[index * 2];
                default:
                    int bit = index * bitDepth;
                    return (byte)((current[bit / 8] >> (8 - bitDepth - bit % 8)) & ((1 << bitDepth) - 1));
            }
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return data;
        }

        static int ReadInt(Stream stream)
        {
            return ToInt(ReadBytes(stream, 4), 0);
        }

        static int ToInt(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }

        /// <summary>
        /// The data of consecutive IDAT chunks as one stream; it ends at the first other chunk.
        /// </summary>
        class IdatStream : Stream
        {
            readonly Stream file;
            int remaining;

            public IdatStream(Stream file, int length)
            {
                this.file = file;
                remaining = length;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                while (remaining == 0)
                {
                    // Skips the CRC, then continues only into another IDAT chunk.
                    ReadBytes(file, 4);
                    int length = ReadInt(file);
                    if (System.Text.Encoding.ASCII.GetString(ReadBytes(file, 4)) != "IDAT")
                    {
                        remaining = -1;
                        return 0;
                    }
                    remaining = length;
                }
                if (remaining < 0)
                {
                    return 0;
                }
                int n = file.Read(buffer, offset, Math.Min(count, remaining));
                remaining -= n;
                return n;
            }

            public override bool CanRead { get { return true; } }

            public override bool CanSeek { get { return false; } }

            public override bool CanWrite { get { return false; } }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }
}
