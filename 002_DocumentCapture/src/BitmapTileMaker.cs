using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Cuts a page into 1024 x 1024 tiles (smaller at the right and bottom edges), each saved as a
    /// temporary BMP, which is quicker to write and read back than PNG. The caller deletes the
    /// files.
    /// </summary>
    internal static class BitmapTileMaker
    {
        internal const int TileSize = 1024;

        /// <summary>
        /// Reads the 24-bit reader from its current line, which must be the first. The key of a
        /// tile is its tile row times the tiles per row plus its tile column. Progress runs from 0
        /// to 10 percent; progress may be null.
        /// </summary>
        public static Dictionary<int, string> CreateBitmapTile(IImageReader reader, ProgressChangedEventHandler progress)
        {
            Dictionary<int, string> tiles = new Dictionary<int, string>();
            int width = reader.Width;
            int height = reader.Height;
            int columns = (width + TileSize - 1) / TileSize;
            int rows = (height + TileSize - 1) / TileSize;
            byte[] line = new byte[width * 4];

            for (int row = 0; row < rows; row++)
            {
                int tileHeight = Math.Min(TileSize, height - row * TileSize);
                Bitmap[] bitmaps = new Bitmap[columns];
                BitmapData[] data = new BitmapData[columns];
                try
                {
                    for (int column = 0; column < columns; column++)
                    {
                        bitmaps[column] = new Bitmap(Math.Min(TileSize, width - column * TileSize), tileHeight, PixelFormat.Format24bppRgb);
                        data[column] = bitmaps[column].LockBits(new Rectangle(0, 0, bitmaps[column].Width, tileHeight), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    }
                    for (int y = 0; y < tileHeight; y++)
                    {
                        reader.ReadLine(line);
                        for (int column = 0; column < columns; column++)
                        {
                            IntPtr target = new IntPtr(data[column].Scan0.ToInt64() + (long)y * data[column].Stride);
                            Marshal.Copy(line, column * TileSize * 3, target, bitmaps[column].Width * 3);
                        }
                    }
                    for (int column = 0; column < columns; column++)
                    {
                        bitmaps[column].UnlockBits(data[column]);
                        data[column] = null;
                        string file = ProjectUtility.GetTempFileName(".bmp");
                        bitmaps[column].Save(file, ImageFormat.Bmp);
                        tiles.Add(row * columns + column, file);
                    }
                }
                finally
                {
                    for (int column = 0; column < columns; column++)
                    {
                        if (bitmaps[column] != null)
                        {
                            if (data[column] != null)
                            {
                                bitmaps[column].UnlockBits(data[column]);
                            }
                            bitmaps[column].Dispose();
                        }
                    }
                }

                if (progress != null)
                {
                    progress(null, new ProgressChangedEventArgs((row + 1) * 10 / rows, null));
                }
            }
            return tiles;
        }
    }
}
