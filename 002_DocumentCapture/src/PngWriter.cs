/*
 * Streams a PNG to disk one row at a time. OpenStream writes the signature, IHDR, pHYs and, for
 * indexed formats, PLTE, then sets up a zlib stream: a header written by hand, followed by a
 * DeflateStream that writes into a 64 KB BufferedStream over IdatStream, which turns each block
 * into an IDAT chunk through WriteChunk. WriteLine reorders each row to PNG order, adds it to the
 * running Adler-32 and compresses it. Dispose closes the deflate data, writes the Adler-32
 * trailer, flushes the last IDAT and writes IEND. Calls must come in the order OpenStream, then
 * WriteLine for each row, then Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;

namespace Mivolix.PhotoScan.IO
{
    /// <summary>
    /// Writes a PNG one line at a time: 1bppIndexed and 8bppIndexed with their palette, 24bppRgb
    /// as RGB. Rows are stored unfiltered. Dispose completes the file.
    /// </summary>
    public class PngWriter : IDisposable
    {
        /// <summary>
        /// Built once per type, then shared by every instance.
        /// </summary>
        static readonly uint[] crcTable = CreateCrcTable();

        FileStream file;
        Stream idat;
        DeflateStream deflate;
        PixelFormat format;
        byte[] row;
        /// <summary>
        /// Adler-32 starts at 1. It is taken over the uncompressed bytes, filter bytes included,
        /// because the zlib trailer checks that data.
        /// </summary>
        uint adler = 1;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Creates the file and writes the header; dpi is stored for both axes.
        /// </summary>
        public void OpenStream(string fileName, int width, int height, int dpi, PixelFormat format, Color[] palette)
        {
            // These defaults describe 8bppIndexed: palette colour type 3 at 8 bits per pixel.
            int bitDepth = 8;
            int colorType = 3;
            if (format == PixelFormat.Format1bppIndexed)
            {
                bitDepth = 1;
            }
            else if (format == PixelFormat.Format24bppRgb)
            {
                colorType = 2;
            }
            else if (format != PixelFormat.Format8bppIndexed)
            {
                throw new NotSupportedException(format.ToString());
            }

            Width = width;
            Height = height;
            this.format = format;
            // Holds one filter byte, then the packed pixels. Index 0 is never written, so it stays
            // 0, the filter type None. Width 10 gives 1 + 2 = 3 bytes at 1 bit and 1 + 30 = 31
            // bytes at 24 bits.
            row = new byte[1 + (width * (colorType == 2 ? 24 : bitDepth) + 7) / 8];
            file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 65536);
            file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

            // Bytes 10 to 12 stay zero: deflate compression, filter method 0, no interlacing.
            byte[] header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = (byte)bitDepth;
            header[9] = (byte)colorType;
            WriteChunk("IHDR", header, header.Length);

            // Pixels per metre; 300 dpi gives 11811.
            byte[] phys = new byte[9];
            int ppm = (int)Math.Round(dpi / 0.0254);
            PutInt(phys, 0, ppm);
            PutInt(phys, 4, ppm);
            // Unit 1 marks the values as pixels per metre.
            phys[8] = 1;
            WriteChunk("pHYs", phys, phys.Length);

            if (colorType == 3)
            {
                // A palette longer than the bit depth allows is cut to 2 entries at 1 bit or 256
                // at 8 bits. A shorter one is written at its own length. The palette must not be
                // null for indexed formats.
                int count = Math.Min(palette.Length, 1 << bitDepth);
                byte[] plte = new byte[count * 3];
                for (int i = 0; i < count; i++)
                {
                    plte[i * 3] = palette[i].R;
                    plte[i * 3 + 1] = palette[i].G;
                    plte[i * 3 + 2] = palette[i].B;
                }
                WriteChunk("PLTE", plte, plte.Length);
            }

            // Every block the compressor writes becomes IDAT chunks of up to 64 KB.
            idat = new BufferedStream(new IdatStream(this), 65536);
            // DeflateStream writes raw deflate with no zlib wrapper, so the two-byte header is
            // written here. 0x789C equals 31 × 996, which passes the zlib header check.
            idat.Write(new byte[] { 0x78, 0x9C }, 0, 2);
            // leaveOpen keeps idat open after deflate is disposed, because the Adler-32 trailer
            // still has to go into it.
            deflate = new DeflateStream(idat, CompressionMode.Compress, true);
        }

        /// <summary>
        /// Writes the next line, given in the GDI+ layout of the format (B, G, R for 24bppRgb).
        /// </summary>
        public bool WriteLine(byte[] buffer)
        {
            // Returns false before OpenStream and after Dispose.
            if (deflate == null)
            {
                return false;
            }
            if (format == PixelFormat.Format24bppRgb)
            {
                // Swaps B and R so GDI+ B, G, R becomes PNG R, G, B.
                for (int x = 0; x < Width; x++)
                {
                    row[1 + x * 3] = buffer[x * 3 + 2];
                    row[2 + x * 3] = buffer[x * 3 + 1];
                    row[3 + x * 3] = buffer[x * 3];
                }
            }
            else
            {
                // Indexed rows are copied unchanged; both formats pack 1-bit pixels most
                // significant bit first. The buffer must hold at least row.Length - 1 bytes.
                Buffer.BlockCopy(buffer, 0, row, 1, row.Length - 1);
            }
            adler = Adler32(adler, row);
            deflate.Write(row, 0, row.Length);
            return true;
        }

        /// <summary>
        /// Ends the compressed data with its Adler-32 and writes IEND. Safe to call twice.
        /// </summary>
        public void Dispose()
        {
            if (file == null)
            {
                return;
            }
            try
            {
                if (deflate != null)
                {
                    // Disposing the compressor writes its final block into idat.
                    deflate.Dispose();
                    byte[] sum = new byte[4];
                    // Adler-32 is written big-endian. Flush then pushes the buffered remainder out
                    // as the last IDAT, before IEND.
                    PutInt(sum, 0, (int)adler);
                    idat.Write(sum, 0, 4);
                    idat.Flush();
                    WriteChunk("IEND", new byte[0], 0);
                }
            }
            finally
            {
                // The file is closed even if finishing it throws. Setting file to null makes a
                // second call return at once.
                file.Dispose();
                file = null;
                deflate = null;
            }
        }

        void WriteChunk(string type, byte[] data, int length)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            // The CRC covers the type and the data but not the length. It starts at all ones and
            // is inverted at the end.
            uint crc = Crc32(0xFFFFFFFF, head, 4, 4);
            crc = Crc32(crc, data, 0, length) ^ 0xFFFFFFFF;
            byte[] tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            file.Write(head, 0, 8);
            file.Write(data, 0, length);
            file.Write(tail, 0, 4);
        }

        static void PutInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Standard CRC-32 table for the reflected polynomial 0xEDB88320, one entry per byte value.
        /// </summary>
        static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        static uint Crc32(uint crc, byte[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        static uint Adler32(uint adler, byte[] data)
        {
            // The state packs b into the high 16 bits and a into the low 16, so the sum can
            // continue from one row to the next.
            uint a = adler & 0xFFFF;
            uint b = adler >> 16;
            // 5552 bytes is the most that can be summed before the modulo without overflow.
            for (int i = 0; i < data.Length;)
            {
                int end = Math.Min(data.Length, i + 5552);
                for (; i < end; i++)
                {
                    a += data[i];
                    b += a;
                }
                // 65521 is the largest prime below 65536, the Adler-32 modulus.
                a %= 65521;
                b %= 65521;
            }
            return b << 16 | a;
        }

        /// <summary>
        /// Writes each block it is given as one IDAT chunk.
        /// </summary>
        class IdatStream : Stream
        {
            readonly PngWriter owner;

            public IdatStream(PngWriter owner)
            {
                this.owner = owner;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Empty writes make no chunk. The block is copied because WriteChunk always reads
                // its data from index 0.
                if (count > 0)
                {
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, offset, data, 0, count);
                    owner.WriteChunk("IDAT", data, count);
                }
            }

            public override bool CanRead { get { return false; } }

            public override bool CanSeek { get { return false; } }

            public override bool CanWrite { get { return true; } }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Nothing to do here: each write already goes straight to the file.
            /// </summary>
            public override void Flush()
            {
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }
        }
    }
}
