/*
 * Turns a page a quarter turn either way, a half turn, or not at all. It works either on a Bitmap
 * in memory or on a page streamed line by line from an IImageReader into a writer made by an
 * IImageWriterFactory. For streamed pages each turn first tries an unmanaged buffer holding the
 * whole 24-bit output, and falls back to disk when that buffer would reach Threshold; the half
 * turn also falls back when allocation runs out of memory. Quarter turns on disk cut the page into
 * tile files, turn each tile and stitch output lines from one tile per tile row, while the half
 * turn writes mirrored lines into a temporary file. Progress is raised through ProgressChanged,
 * rising towards 100. The angle is picked on a RotationControl, stored per image id by
 * OnEndProcess and put back on the control by OnBeginProcess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;

using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// 回転エフェクト
    /// </summary>
    internal class RotationEffect : IBitmapEffect
    {
        /// <summary>
        /// Byte limit for the in-memory paths: when the padded 24-bit output (stride times the
        /// number of output rows) is not below this, the file-based path is used instead.
        /// </summary>
        private const int Threshold = 50331648;

        /// <summary>
        /// 回転角度
        /// </summary>
        public RotationEffectAngle Angle { get; set; }

        /// <summary>
        /// 画像を回転する
        /// </summary>
        /// <param name="bmp">処理対象の画像</param>
        /// <returns>処理後の画像</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public Bitmap Process(Bitmap bmp)
        {
            // Turns the bitmap in place with RotateFlip and returns that same instance, never a
            // new one; an exception from RotateFlip is caught and the bitmap comes back as it
            // stood.
            try
            {
                switch (Angle)
                {
                    case RotationEffectAngle.None:
                        return bmp;
                    case RotationEffectAngle.Clockwise:
                        // A clockwise quarter turn, so the bitmap's width and height swap.
                        bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        return bmp;
                    case RotationEffectAngle.CounterClockwise:
                        // Rotate270 is a counterclockwise quarter turn.
                        bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        return bmp;
                    case RotationEffectAngle.Rot180:
                        bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        return bmp;
                    // Any angle outside the four known values leaves the bitmap unchanged.
                    default:
                        return bmp;
                }
            }
            catch
            {
            }

            return bmp;
        }

        /// <summary>
        /// 画像を回転する
        /// </summary>
        /// <param name="reader">入力</param>
        /// <param name="writerFactory">出力</param>
        /// <exception cref="ApplicationException">何らかのエラーが発生</exception>
        public void Process(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Any failure here reaches the caller as an ApplicationException with the disk-space
            // message, whatever its cause.
            try
            {
                // Rewinds so every helper below reads from the first source line, even if the
                // reader was read before.
                reader.SeekToBegin();
                // An angle outside the four cases writes nothing and returns normally.
                switch (Angle)
                {
                    case RotationEffectAngle.Clockwise:
                        RotateClockwise(reader, writerFactory);
                        break;
                    case RotationEffectAngle.Rot180:
                        Rotate180(reader, writerFactory);
                        break;
                    case RotationEffectAngle.None:
                        CopySourceToDst(reader, writerFactory);
                        break;
                    case RotationEffectAngle.CounterClockwise:
                        RotateCCW(reader, writerFactory);
                        break;
                }
            }
            catch
            {
                throw new ApplicationException(Properties.Resources.Message_DiskSpaceNoEnough);
            }
        }

        private void RotateCCW(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // The in-memory attempt returns false only when the page is at or over Threshold, and
            // then the tile path runs; an OutOfMemoryException from its allocation is not caught
            // here and reaches Process.
            if (!RotateCCWInMemory(reader, writerFactory))
            {
                RotateCCWInTile(reader, writerFactory);
            }
        }

        /// <summary>
        /// Splits the page into tile files and turns each file in place. It then stitches output
        /// lines together from one tile per tile row. Errors go on to the caller.
        /// </summary>
        private void RotateCCWInTile(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Stays null until tiles exist, so DeleteFiles in the finally can tell that there is
            // nothing to remove.
            Dictionary<int, string> tileInfo = null;
            try
            {
                // The map's keys are read by WriteCCWTile as tile row times tile column count plus
                // tile column.
                tileInfo = BitmapTileMaker.CreateBitmapTile(reader, ProgressChanged);
                int count = 0;
                foreach (string file in tileInfo.Values)
                {
                    // Read through memory, so the tile file is not held open and can be saved over.
                    using (Bitmap tile = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(file))))
                    {
                        // Each tile is turned on its own; WriteCCWTile decides where each turned
                        // tile lands in the output.
                        tile.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        tile.Save(file);
                    }
                    count++;
                    // The tile phase reports 10 to 50: with 8 tiles, the third gives 10 + 3 * 40 /
                    // 8 = 25.
                    int progress = 10 + count * 40 / tileInfo.Values.Count;
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(progress, null));
                    }
                }
                // Width and height go in as source height and width, the reverse of
                // CopySourceToDst, because a quarter turn swaps them; output is always 24-bit RGB.
                IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, PixelFormat.Format24bppRgb,
                    reader.HorizontalResolution, reader.VerticalResolution, reader.Palette);
                try
                {
                    // Ceiling division: a height of 2500 with a tile size of 1000 gives (2500 +
                    // 999) / 1000 = 3 tile rows, the last one partial.
                    int tileRows = (reader.Height + BitmapTileMaker.TileSize - 1) / BitmapTileMaker.TileSize;
                    // One open tile bitmap per tile row; WriteCCWTile fills and swaps them, and
                    // DeleteBitmap disposes whatever is left, even after a failure.
                    Bitmap[] bitmaps = new Bitmap[tileRows];
                    try
                    {
                        WriteCCWTile(reader, tileInfo, writer, tileRows, bitmaps);
                    }
                    finally
                    {
                        DeleteBitmap(tileRows, bitmaps);
                    }
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }
            }
            finally
            {
                // The tile files are removed even when turning or writing them failed; the error
                // goes on to the caller.
                DeleteFiles(tileInfo);
            }
        }

        /// <summary>
        /// Builds output line x from row tileLine of every open tile, slot 0 first, so the top of
        /// the source becomes the left end of the line. A counterclockwise turn makes the rightmost
        /// source column the first output line, so slot i starts at the last tile of tile row i and
        /// walks left.
        /// </summary>
        private void WriteCCWTile(IImageReader reader,
            Dictionary<int, string> tileInfo, IImageWriter writer, int tileRows, Bitmap[] bitmaps)
        {
            int tileColumns = (reader.Width + BitmapTileMaker.TileSize - 1) / BitmapTileMaker.TileSize;
            int width = reader.Width;
            int height = reader.Height;
            // Room for one full output line of source height pixels at 3 bytes each, plus padding.
            byte[] buf = new byte[height * 4];
            int[] nextTile = new int[tileRows];
            for (int i = 0; i < tileRows; i++)
            {
                // With 3 tile columns and 2 tile rows, the slots start at tiles 2 and 5, then move
                // to 1 and 4, then to 0 and 3.
                nextTile[i] = i * tileColumns + tileColumns - 1;
            }
            int nextLine = 0;
            int tileLine = 0;
            for (int x = 0; x < width; x++)
            {
                // A new set of tiles is loaded when x reaches nextLine, the first output line past
                // the current set.
                if (x == 0 || nextLine == x)
                {
                    for (int i = 0; i < tileRows; i++)
                    {
                        if (bitmaps[i] != null)
                        {
                            bitmaps[i].Dispose();
                            bitmaps[i] = null;
                        }
                        // The previous tile in the slot is disposed first, so its file handle is
                        // released before the next tile is opened.
                        bitmaps[i] = new Bitmap(tileInfo[nextTile[i]]);
                        nextTile[i]--;
                    }
                    // A turned tile's height equals its source tile's width, so this many output
                    // lines come from the current set. Slot 0 speaks for all slots because tiles
                    // in one tile column share a width, and a narrower last tile column gives a
                    // shorter last set.
                    nextLine += bitmaps[0].Height;
                    tileLine = 0;
                }
                GetLineData(tileRows, buf, bitmaps, tileLine);
                tileLine++;
                writer.WriteLine(buf);
                // The write phase reports 50 up to just below 100.
                int progress = 50 + x * 50 / width;
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(progress, null));
                }
            }
        }

        /// <summary>
        /// Disposes and clears every filled slot and skips empty ones, so it also works after only
        /// some tiles were loaded.
        /// </summary>
        private static void DeleteBitmap(int tileRows, Bitmap[] bitmaps)
        {
            for (int i = 0; i < tileRows; i++)
            {
                if (bitmaps[i] != null)
                {
                    bitmaps[i].Dispose();
                    bitmaps[i] = null;
                }
            }
        }

        /// <summary>
        /// Returns false without reading anything when the page is too large; otherwise it keeps
        /// the whole turned page in unmanaged memory, then writes it out row by row.
        /// </summary>
        private bool RotateCCWInMemory(IImageReader reader, IImageWriterFactory writerFactory)
        {
            bool result = false;
            // Output rows are source columns, so the row length is source height times 3 rounded
            // up to a multiple of 4: height 10 gives 30 + 3 = 33, and 33 & ~3 = 32.
            int stride = reader.Height * 3 + 3 & ~3;
            if (stride * reader.Width < Threshold)
            {
                // Sized from the larger side so one buffer serves both for reading source lines
                // and for copying out output rows of stride bytes.
                byte[] buf = new byte[Math.Max(reader.Width, reader.Height) * 4];
                IntPtr src = IntPtr.Zero;
                try
                {
                    src = Memory.Alloc(stride * reader.Width);
                    int height = reader.Height;
                    int width = reader.Width;
                    for (int y = 0; y < height; y++)
                    {
                        reader.ReadLine(buf);
                        long baseAddress = src.ToInt64();
                        for (int x = 0; x < width; x++)
                        {
                            // Source pixel (x, y) goes to output row width - x - 1, column y: with
                            // width 4, the top-left pixel lands on row 3, column 0, the
                            // bottom-left of the output.
                            long dstAddress = baseAddress + (width - x - 1) * stride + y * 3;
                            IntPtr dst = new IntPtr(dstAddress);
                            // Three bytes per pixel, so source lines are taken as 24-bit.
                            System.Runtime.InteropServices.Marshal.Copy(buf, x * 3, dst, 3);
                        }
                        if (ProgressChanged != null)
                        {
                            // The reading phase reports 0 up to just below 50.
                            ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(y * 50 / height, null));
                        }
                    }
                    using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, PixelFormat.Format24bppRgb,
                        reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                    {
                        for (int x = 0; x < width; x++)
                        {
                            long pos = src.ToInt64() + x * stride;
                            IntPtr line = new IntPtr(pos);
                            // Copies stride bytes, padding included, so the writer gets each row
                            // as it is stored.
                            System.Runtime.InteropServices.Marshal.Copy(line, buf, 0, stride);
                            writer.WriteLine(buf);
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(50 + x * 50 / width, null));
                            }
                        }
                    }
                    // Set only after the writer is disposed, so true means the whole page was
                    // written.
                    result = true;
                }
                finally
                {
                    // Runs on success and on error; src is still IntPtr.Zero if Alloc threw.
                    Memory.Free(src);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same sizing and the same two phases as RotateCCWInMemory; only the destination
        /// address of each pixel differs.
        /// </summary>
        private bool RotateClockwiseInMemory(IImageReader reader, IImageWriterFactory writerFactory)
        {
            bool result = false;
            int stride = reader.Height * 3 + 3 & ~3;
            if (stride * reader.Width < Threshold)
            {
                byte[] buf = new byte[Math.Max(reader.Width, reader.Height) * 4];
                IntPtr src = IntPtr.Zero;
                try
                {
                    src = Memory.Alloc(stride * reader.Width);
                    int height = reader.Height;
                    int width = reader.Width;
                    for (int y = 0; y < height; y++)
                    {
                        reader.ReadLine(buf);
                        long baseAddress = src.ToInt64();
                        for (int x = 0; x < width; x++)
                        {
                            // Source pixel (x, y) goes to output row x, column height - y - 1:
                            // with height 4, the top-left pixel lands on row 0, column 3, the
                            // top-right of the output.
                            long dstAddress = baseAddress + x * stride + (height - y - 1) * 3;
                            IntPtr dst = new IntPtr(dstAddress);
                            System.Runtime.InteropServices.Marshal.Copy(buf, x * 3, dst, 3);
                        }
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(y * 50 / height, null));
                        }
                    }
                    using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, PixelFormat.Format24bppRgb,
                        reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                    {
                        for (int x = 0; x < width; x++)
                        {
                            long pos = src.ToInt64() + x * stride;
                            IntPtr line = new IntPtr(pos);
                            System.Runtime.InteropServices.Marshal.Copy(line, buf, 0, stride);
                            writer.WriteLine(buf);
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(50 + x * 50 / width, null));
                            }
                        }
                    }
                    result = true;
                }
                finally
                {
                    Memory.Free(src);
                }
            }
            return result;
        }

        private void RotateClockwise(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Falls back to tiles only when the in-memory attempt returns false for a page at or
            // over Threshold.
            if (!RotateClockwiseInMemory(reader, writerFactory))
            {
                RotateClockwiseInTile(reader, writerFactory);
            }
        }

        /// <summary>
        /// Follows the same steps as RotateCCWInTile but turns tiles with Rotate90 and stitches
        /// them with WriteClockwiseTile.
        /// </summary>
        private void RotateClockwiseInTile(IImageReader reader, IImageWriterFactory writerFactory)
        {
            Dictionary<int, string> tileInfo = null;
            try
            {
                tileInfo = BitmapTileMaker.CreateBitmapTile(reader, ProgressChanged);
                int count = 0;
                foreach (string file in tileInfo.Values)
                {
                    // Read through memory, so the tile file is not held open and can be saved over.
                    using (Bitmap tile = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(file))))
                    {
                        // Clockwise quarter turn of a single tile, saved back over its own file.
                        tile.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        tile.Save(file);
                    }
                    count++;
                    int progress = 10 + count * 40 / tileInfo.Values.Count;
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(progress, null));
                    }
                }
                IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Height, reader.Width, PixelFormat.Format24bppRgb,
                    reader.HorizontalResolution, reader.VerticalResolution, reader.Palette);
                try
                {
                    int tileRows = (reader.Height + BitmapTileMaker.TileSize - 1) / BitmapTileMaker.TileSize;
                    Bitmap[] bitmaps = new Bitmap[tileRows];
                    try
                    {
                        WriteClockwiseTile(reader, tileInfo, writer, tileRows, bitmaps);
                    }
                    finally
                    {
                        DeleteBitmap(tileRows, bitmaps);
                    }
                }
                finally
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                    }
                }
            }
            finally
            {
                // Tile files are removed whether turning or writing succeeded or not.
                DeleteFiles(tileInfo);
            }
        }

        /// <summary>
        /// For a clockwise turn, the first output line comes from the leftmost source column, with
        /// the bottom tile row at its left end. So slot i starts at the first tile of tile row
        /// tileRows - i - 1 and walks right.
        /// </summary>
        private void WriteClockwiseTile(IImageReader reader,
            Dictionary<int, string> tileInfo, IImageWriter writer, int tileRows, Bitmap[] bitmaps)
        {
            int tileColumns = (reader.Width + BitmapTileMaker.TileSize - 1) / BitmapTileMaker.TileSize;
            int width = reader.Width;
            int height = reader.Height;
            byte[] buf = new byte[height * 4];
            int nextLine = 0;
            int tileLine = 0;
            int[] nextTile = new int[tileRows];
            for (int i = 0; i < tileRows; i++)
            {
                // With 3 tile columns and 2 tile rows, the slots start at tiles 3 and 0, then move
                // to 4 and 1, then to 5 and 2.
                nextTile[i] = (tileRows - i - 1) * tileColumns;
            }
            for (int x = 0; x < width; x++)
            {
                // Uses the same reload rule as WriteCCWTile: a fresh set whenever x reaches the
                // first line past the current tiles.
                if (x == 0 || nextLine == x)
                {
                    for (int i = 0; i < tileRows; i++)
                    {
                        if (bitmaps[i] != null)
                        {
                            bitmaps[i].Dispose();
                            bitmaps[i] = null;
                        }
                        bitmaps[i] = new Bitmap(tileInfo[nextTile[i]]);
                        nextTile[i]++;
                    }
                    // The turned tile height gives the number of output lines the current set
                    // supplies.
                    nextLine += bitmaps[0].Height;
                    tileLine = 0;
                }
                GetLineData(tileRows, buf, bitmaps, tileLine);
                writer.WriteLine(buf);
                tileLine++;
                int progress = 50 + x * 50 / width;
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(progress, null));
                }
            }
        }

        /// <summary>
        /// Joins row line of each slot's bitmap into buf, slot 0 first, locking one row at a time
        /// as 24-bit RGB. pos advances by each tile's width times 3, so for turned tiles the joined
        /// line is as long as the source height; an exception on a slot is swallowed.
        /// </summary>
        private static void GetLineData(int tileRows, byte[] buf, Bitmap[] bitmaps, int line)
        {
            int pos = 0;
            for (int i = 0; i < tileRows; i++)
            {
                BitmapData data = null;
                try
                {
                    data = bitmaps[i].LockBits(new Rectangle(0, line, bitmaps[i].Width, 1), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0, buf, pos, bitmaps[i].Width * 3);
                    pos += bitmaps[i].Width * 3;
                }
                catch
                {
                    // Noinspection... て書いたら握りつぶして大丈夫 EMPR_EmptyCatchBlock_002740
                }
                // Unlocks only when LockBits succeeded.
                if (data != null)
                {
                    bitmaps[i].UnlockBits(data);
                }
            }
        }

        /// <summary>
        /// Deletes each tile file and ignores one that cannot be deleted, so the rest are still
        /// tried.
        /// </summary>
        private static void DeleteFiles(Dictionary<int, string> tileInfo)
        {
            // No map when making the tiles failed.
            if (tileInfo == null)
            {
                return;
            }
            foreach (string file in tileInfo.Values)
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch
                {
                    // Noinspection... て書いたら握りつぶして大丈夫 EMPR_EmptyCatchBlock_002740
                }
            }
        }

        /// <summary>
        /// The in-memory attempt returns false when the page is over Threshold, and it may throw
        /// OutOfMemoryException during allocation. Both cases lead to the file path. Every other
        /// error goes on to the caller.
        /// </summary>
        private void Rotate180(IImageReader reader, IImageWriterFactory writerFactory)
        {
            // Stays false when the in-memory attempt throws OutOfMemoryException, which sends the
            // page to the file path.
            bool result = false;
            try
            {
                result = Process180InMemory(reader, writerFactory);
            }
            catch (OutOfMemoryException)
            {
                // Memory.Alloc() 処理の中でメモリーがたりずに例外になっている模様
            }
            if (!result)
            {
                Process180InFile(reader, writerFactory);
            }
        }

        /// <summary>
        /// 高速化のため、180度回転
        /// </summary>
        /// <returns>true: 成功、false; 送る画像が多すぎてメモリオーバー</returns>
        private bool Process180InMemory(IImageReader reader, IImageWriterFactory writerFactory)
        {

            bool result = false;
            byte[] buf = new byte[reader.Width * 4];

            // A half turn keeps the shape, so rows are source width times 3 padded to a multiple
            // of 4: width 5 gives 15 + 3 = 18, and 18 & ~3 = 16.
            int stride = reader.Width * 3 + 3 & ~3;
            if (stride * reader.Height < Threshold)
            {

                // 48 bit未対応
                IntPtr src = IntPtr.Zero;
                try
                {
                    src = Memory.Alloc(stride * reader.Height);
                    int height = reader.Height;
                    int width = reader.Width;
                    for (int y = 0; y < height; y++)
                    {
                        reader.ReadLine(buf);
                        // Source line y is stored as output row height - y - 1, so the last line
                        // read becomes the first row.
                        long lineAddress = src.ToInt64() + (height - y - 1) * stride;
                        IntPtr dst = new IntPtr(lineAddress);
                        // Mirrors the line in place by swapping pixel x with pixel width - x - 1;
                        // for width 5 it swaps 0 with 4 and 1 with 3, and the middle pixel 2
                        // stays.
                        for (int x = 0; x < width / 2; x++)
                        {
                            byte b = buf[x * 3];
                            byte g = buf[x * 3 + 1];
                            byte r = buf[x * 3 + 2];
                            buf[x * 3] = buf[(width - x - 1) * 3];
                            buf[x * 3 + 1] = buf[(width - x - 1) * 3 + 1];
                            buf[x * 3 + 2] = buf[(width - x - 1) * 3 + 2];
                            buf[(width - x - 1) * 3] = b;
                            buf[(width - x - 1) * 3 + 1] = g;
                            buf[(width - x - 1) * 3 + 2] = r;
                        }
                        // Copies stride bytes, so the pad bytes come from whatever lies in buf
                        // past width times 3.
                        System.Runtime.InteropServices.Marshal.Copy(buf, 0, dst, stride);
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(y * 50 / height, null));
                        }
                    }
                    // Output size equals input size, in the same order, because a half turn keeps
                    // width and height.
                    using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                        reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                    {
                        for (int y = 0; y < height; y++)
                        {
                            long pos = src.ToInt64() + y * stride;
                            IntPtr line = new IntPtr(pos);
                            System.Runtime.InteropServices.Marshal.Copy(line, buf, 0, stride);
                            writer.WriteLine(buf);
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(50 + y * 50 / height, null));
                            }
                        }
                    }
                    result = true;
                }
                finally
                {
                    Memory.Free(src);
                }
            }

            return result;
        }

        /// <summary>
        /// 高速化のため、180度回転（ファイル版）
        /// </summary>
        private bool Process180InFile(IImageReader reader, IImageWriterFactory writerFactory)
        {

            // Temporary file that holds the turned page as raw rows of stride bytes; the finally
            // deletes it whatever happens.
            string file = ProjectUtility.GetTempFileName(".png");
            bool result = false;
            byte[] buf = new byte[reader.Width * 4];

            int stride = reader.Width * 3 + 3 & ~3;
            try
            {
                // 48 bit未対応
                using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Create))
                {
                    int height = reader.Height;
                    int width = reader.Width;
                    for (int y = 0; y < height; y++)
                    {
                        reader.ReadLine(buf);
                        // Places line y at row height - y - 1, the same layout as the in-memory
                        // buffer, so lines fill the file from its end towards its start.
                        long pos = ((height - y - 1)) * stride;
                        stream.Seek(pos, System.IO.SeekOrigin.Begin);
                        for (int x = 0; x < width / 2; x++)
                        {
                            byte b = buf[x * 3];
                            byte g = buf[x * 3 + 1];
                            byte r = buf[x * 3 + 2];
                            buf[x * 3] = buf[(width - x - 1) * 3];
                            buf[x * 3 + 1] = buf[(width - x - 1) * 3 + 1];
                            buf[x * 3 + 2] = buf[(width - x - 1) * 3 + 2];
                            buf[(width - x - 1) * 3] = b;
                            buf[(width - x - 1) * 3 + 1] = g;
                            buf[(width - x - 1) * 3 + 2] = r;
                        }

                        stream.Write(buf, 0, stride);
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(y * 50 / height, null));
                        }
                    }

                    // 結果を送信
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    // After rewinding, rows are read back in file order, which is already the
                    // turned order.
                    using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                        reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                    {
                        for (int y = 0; y < height; y++)
                        {
                            stream.Read(buf, 0, stride);
                            writer.WriteLine(buf);
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(50 + y * 50 / height, null));
                            }
                        }
                    }
                }
                // Reached only when nothing threw, so the method returns true or throws and never
                // returns false.
                result = true;
            }
            finally
            {
                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }
            return result;
        }

        /// <summary>
        /// Handles the None angle for streamed pages: each line is copied unchanged to a writer of
        /// the same size, with progress from 0 up to just below 100.
        /// </summary>
        private void CopySourceToDst(IImageReader reader, IImageWriterFactory writerFactory)
        {
            using (IImageWriter writer = writerFactory.CreateFileWriter(string.Empty, reader.Width, reader.Height, PixelFormat.Format24bppRgb,
                reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
            {
                byte[] buf = new byte[reader.Width * 4];
                int height = reader.Height;
                for (int i = 0; i < height; i++)
                {
                    reader.ReadLine(buf);
                    writer.WriteLine(buf);
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(i * 100 / height, null));
                    }
                }
            }
        }

        #region フィールド

        /// <summary>
        /// プロパティの変更通知イベント
        /// </summary>
        public event EventHandler Update;

        /// <summary>設定値</summary>
        private readonly Dictionary<Guid, RotationEffectAngle> paramDict = new Dictionary<Guid, RotationEffectAngle>();

        /// <summary>
        /// 進捗状況
        /// </summary>
        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        #endregion

        #region プロパティ

        /// <summary>名称</summary>
        public string Name { get { return Properties.Resources.String_Rotation; } }

        /// <summary>完了を待たないといけないか</summary>
        public bool IsCompletionRequired { get { return false; } }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region メソッド

        /// <summary>
        /// UIを作成する
        /// </summary>
        /// <returns>UI</returns>
        public EffectControl CreateControl()
        {
            RotationControl rotationControl = new RotationControl();
            // The handler copies the chosen angle into Angle and raises Update.
            rotationControl.ValueChanged += new EventHandler(rotationControl_ValueChanged);
            return rotationControl;
        }

        void rotationControl_ValueChanged(object sender, EventArgs e)
        {
            // The handler takes sender to be a RotationControl.
            RotationControl control = (RotationControl)sender;
            Angle = control.Angle;
            this.Update(this, EventArgs.Empty);
        }

        /// <summary>
        /// エフェクト取得の初期化
        /// </summary>
        public void OnBeginProcess(Guid imageId, EffectControl control)
        {
            // With no control, no angle is restored.
            if (control != null)
            {
                RotationControl rotationControl = (RotationControl)control;
                // An image seen for the first time starts at None rather than at the last angle
                // used.
                if (paramDict.ContainsKey(imageId))
                {
                    rotationControl.Angle = paramDict[imageId];
                }
                else
                {
                    rotationControl.Angle = RotationEffectAngle.None;
                }
            }
        }

        /// <summary>
        /// エフェクト終了後の終了処理
        /// </summary>
        public void OnEndProcess(Guid imageId, EffectControl control)
        {
            if (control != null)
            {
                RotationControl rotationControl = (RotationControl)control;
                // Stores the control's angle under imageId, replacing any earlier value, for
                // OnBeginProcess to restore.
                paramDict[imageId] = rotationControl.Angle;
            }
        }

        #endregion

    }
}
