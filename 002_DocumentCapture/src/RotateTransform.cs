using System;
using System.IO;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace DocumentCapture
{
	internal class RotateTransform : IImageTransform
	{
		// Delegate method that writes to a File by each lines.
		private delegate void WriteFileDelegate(Bitmap bmp, FileStream fs, byte[] buf);

		private RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;
        public event EventHandler RequestMemory;

		// Constructor
		public RotateTransform(RotateFlipType type)
		{
			rotateFlipType = type;
		}

		/// <summary>
		/// Perform rotate image
		/// </summary>
		/// <param name="img">original image</param>
		/// <returns>rotated image</returns>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public System.Drawing.Image DoCommand(System.Drawing.Image img)
		{
			bool rotated = false;
			try
			{
				// Rotate the image.
				img.RotateFlip(rotateFlipType);
				rotated = true;
				return (Image)(img.Clone());
			}
			// Exception occurs, if the memory is not enough.
			catch (ExternalException)
			{}
			catch (OutOfMemoryException)
			{}
			// When only the clone failed, img is already rotated and is not rotated again.
			return rotated ? img : DoRotateBigImage((Bitmap)img, rotateFlipType);
		}

		/// <summary>
		/// Rotate the image to given direction.
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="rotateFlipType">direction</param>
		/// <returns>rotated image</returns>
		private Image DoRotateBigImage(Bitmap bmp, RotateFlipType rotateFlipType)
		{
			switch (rotateFlipType)
			{
                case RotateFlipType.Rotate180FlipNone:
                    return Rotate180(bmp);
                case RotateFlipType.Rotate90FlipNone:
					return Rotate90(bmp);
                case RotateFlipType.Rotate270FlipNone:
					return Rotate270(bmp);
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Rotate the image 270 degree.
		/// </summary>
		/// <param name="bmp">image</param>
		/// <returns>rotated image</returns>
		private Image Rotate270(Bitmap bmp)
		{
			int w = bmp.Width;
			int h = bmp.Height;
			PixelFormat fmt = bmp.PixelFormat;
			float xRes = bmp.HorizontalResolution;
			float yRes = bmp.VerticalResolution;

			switch (fmt)
			{
				case PixelFormat.Format24bppRgb:
					return Rotate(WriteFile_24bppRotate270, bmp, h, w, fmt, yRes, xRes, 
						new byte[bmp.Height * 3 + 4]);
				case PixelFormat.Format8bppIndexed:
					return Rotate(WriteFile_8bppRotate270, bmp, h, w, fmt, yRes, xRes, 
						new byte[bmp.Height + 4]);
                default:
                    throw new ArgumentException();
			}
		}

		/// <summary>
		/// Rotate the image 90 degree.
		/// </summary>
		/// <param name="bmp">image</param>
		/// <returns>rotated image</returns>
		private Image Rotate90(Bitmap bmp)
		{
			int w = bmp.Width;
			int h = bmp.Height;
			PixelFormat fmt = bmp.PixelFormat;
			float xRes = bmp.HorizontalResolution;
			float yRes = bmp.VerticalResolution;

			switch (fmt)
			{
				case PixelFormat.Format24bppRgb:
					return Rotate(WriteFile_24bppRotate90, bmp, h, w, fmt, yRes, xRes, 
						new byte[bmp.Height * 3 + 4]);
				case PixelFormat.Format8bppIndexed:
					return Rotate(WriteFile_8bppRotate90, bmp, h, w, fmt, yRes, xRes, 
						new byte[bmp.Height + 4]);
                default:
                    throw new ArgumentException();
			}
		}

		/// <summary>
		/// Rotate the image 180 degree.
		/// </summary>
		/// <param name="bmp">image</param>
		/// <returns>rotated image</returns>
		private Image Rotate180(Bitmap bmp)
		{
			int w = bmp.Width;
			int h = bmp.Height;
			PixelFormat fmt = bmp.PixelFormat;
			float xRes = bmp.HorizontalResolution;
			float yRes = bmp.VerticalResolution;

			switch (fmt)
			{
				case PixelFormat.Format24bppRgb:
					return Rotate(WriteFile_24bppRotate180, bmp, w, h, fmt, xRes, yRes, 
						new byte[bmp.Width * 3 + 4]);
				case PixelFormat.Format8bppIndexed:
					return Rotate(WriteFile_8bppRotate180, bmp, w, h, fmt, xRes, yRes, 
						new byte[bmp.Width + 4]);
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Rotate the bitmap.
		/// Write the data to the file, and read and make new image.
		/// </summary>
		/// <param name="delegateWriteFunc">Delegate method that writes to a File by each lines</param>
		/// <param name="bmp">original image</param>
		/// <param name="width">rotated image width</param>
		/// <param name="height">rotated image height</param>
		/// <param name="format">pixel format</param>
		/// <param name="xRes">horizontal resolution</param>
		/// <param name="yRes">vertical resolution</param>
		/// <param name="buf">buffer</param>
		/// <returns>rotated image</returns>
		private Image Rotate(WriteFileDelegate delegateWriteFunc, Bitmap bmp, int width, int height,
							 PixelFormat format, float xRes, float yRes, byte[] buf)
		{
			string tempFile = Path.GetTempFileName();
            
            Bitmap rotatedImage = null;
			try
			{
				using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
				{
					delegateWriteFunc(bmp, fs, buf);

					if (this.RequestMemory != null)
					{
						this.RequestMemory(this, null);
					}

					rotatedImage = ReadRotatedFile(width, height, format, fs, buf, xRes, yRes);
				}
			}
			finally
			{
				// Delete temp file, also when writing it failed
				if (File.Exists(tempFile))
				{
					File.Delete(tempFile);
				}
			}
            if (rotatedImage != null)
            {
                // An indexed image keeps the source palette.
                if ((format & PixelFormat.Indexed) != 0)
                {
                    rotatedImage.Palette = bmp.Palette;
                }
                return rotatedImage;
            }
            throw new ArgumentException();
		}

		/// <summary>
		/// Write 270 degree rotated image to stream.(8bpp image only)
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		private static void WriteFile_8bppRotate270(Bitmap bmp, FileStream fs, byte[] buf)
		{
            int lineBytes = ((bmp.Height + 3) / 4) * 4;

			for (int i = 0; i < bmp.Width; i++)
			{
				// Copy the one vertical lines of original image to array[bmp.Height].
				// Write the array to stream.
				// If there are n vertical lines, repeat n times.
				
				// Get the current vertical line. 
				BitmapData bmpData = null;
                try
                {
                    bmpData = bmp.LockBits(new Rectangle(bmp.Width - i - 1, 0, 1, bmp.Height),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (bmpData != null)
                    {
                        for (int j = 0; j < bmp.Height; j++)
                        {
                            buf[j] = Marshal.ReadByte(bmpData.Scan0, j * bmpData.Stride);
						}
                        fs.Write(buf, 0, lineBytes);
					}
				}
				catch (Exception)
				{
					#if DEBUG
					Trace.WriteLine("RotateTransform.WriteFile_8bppRotate270:過剰OutOfMemoryの可能性があります。");
					#endif
					throw;
				}
				finally
				{
					if (bmpData != null)
					{
						bmp.UnlockBits(bmpData);
					}
				}
			}
		}

		/// <summary>
		/// Write 270 degree rotated image to stream.(24bpp image only)
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		private static void WriteFile_24bppRotate270(Bitmap bmp, FileStream fs, byte[] buf)
		{
            int lineBytes = ((bmp.Height *3 + 3) / 4) * 4;

			for (int i = 0; i < bmp.Width; i++)
			{
				// Copy the one vertical lines of original image to array[bmp.Height * 3].
				// Write the array to stream.
				// If there are n vertical lines, repeat n times.
				
				// Get the current vertical line. 
				BitmapData bmpData = null;
                try
                {
                    bmpData = bmp.LockBits(new Rectangle(bmp.Width - i - 1, 0, 1, bmp.Height),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (bmpData != null)
                    {
                        for (int j = 0; j < bmp.Height; j++)
                        {
                            buf[j * 3] = Marshal.ReadByte(bmpData.Scan0, j * bmpData.Stride);
                            buf[j * 3 + 1] = Marshal.ReadByte(bmpData.Scan0, j * bmpData.Stride + 1);
                            buf[j * 3 + 2] = Marshal.ReadByte(bmpData.Scan0, j * bmpData.Stride + 2);
						}
                        fs.Write(buf, 0, lineBytes);
					}
				}
				catch (Exception)
				{
					#if DEBUG
					Trace.WriteLine("RotateTransform.WriteFile_24bppRotate270:過剰OutOfMemoryの可能性があります。");
					#endif
					throw;
				}
				finally
				{
					if (bmpData != null)
					{
						bmp.UnlockBits(bmpData);
					}
				}
			}
		}

		/// <summary>
		/// Write 90 degree rotated image to stream.(24bpp image only)
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		private static void WriteFile_24bppRotate90(Bitmap bmp, FileStream fs, byte[] buf)
		{
            int lineBytes = ((bmp.Height * 3 + 3) / 4) * 4;
            
            for (int i = 0; i < bmp.Width; i++)
			{
				// Copy the one vertical lines of original image to array[bmp.Height * 3].
				// Write the array to stream.
				// If there are n vertical lines, repeat n times.

				// Get the current vertical line. 
				BitmapData bmpData = null;
                try
                {
                    bmpData = bmp.LockBits(new Rectangle(i, 0, 1, bmp.Height),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (bmpData != null)
                    {
                        for (int j = 0; j < bmp.Height; j++)
                        {
                            buf[j * 3] = Marshal.ReadByte(bmpData.Scan0, (bmp.Height - j - 1) * bmpData.Stride);
                            buf[j * 3 + 1] = Marshal.ReadByte(bmpData.Scan0, (bmp.Height - j - 1) * bmpData.Stride + 1);
                            buf[j * 3 + 2] = Marshal.ReadByte(bmpData.Scan0, (bmp.Height - j - 1) * bmpData.Stride + 2);
						}
						fs.Write(buf, 0, lineBytes);
					}
				}
				catch (Exception)
				{
					#if DEBUG
					Trace.WriteLine("RotateTransform.WriteFile_24bppRotate90:過剰OutOfMemoryの可能性があります。");
					#endif
					throw;
				}
				finally
				{
					if (bmpData != null)
					{
						bmp.UnlockBits(bmpData);
					}
				}
			}
		}

		/// <summary>
		/// Write 90 degree rotated image to stream.(8bpp image only)
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		private static void WriteFile_8bppRotate90(Bitmap bmp, FileStream fs, byte[] buf)
		{
            int lineBytes = ((bmp.Height + 3) / 4) * 4;

			for (int i = 0; i < bmp.Width; i++)
			{
				// Copy the one vertical lines of original image to array[bmp.Height].
				// Write the array to stream.
				// If there are n vertical lines, repeat n times.

				// Get the current vertical line. 
				BitmapData bmpData = null;
                try
                {
                    bmpData = bmp.LockBits(new Rectangle(i, 0, 1, bmp.Height),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (bmpData != null)
                    {
                        for (int j = 0; j < bmp.Height; j++)
                        {
                            buf[j] = Marshal.ReadByte(bmpData.Scan0, (bmp.Height - j - 1) * bmpData.Stride);
						}
						fs.Write(buf, 0, lineBytes);
					}
				}
				catch (Exception)
				{
					#if DEBUG
					Trace.WriteLine("RotateTransform.WriteFile_8bppRotate90:過剰OutOfMemoryの可能性があります。");
					#endif
					throw;
				}
				finally
				{
					if (bmpData != null)
					{
						bmp.UnlockBits(bmpData);
					}
				}
			}
		}

		/// <summary>
		/// Write 180 rotated image to stream.(24bpp image only)
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		private static void WriteFile_24bppRotate180(Bitmap bmp, FileStream fs, byte[] buf)
		{
            int lineCount = 0;

			while (lineCount < bmp.Height)
			{
				// One horizontal line is copied to buf[bmp.Width], and, first of all, 
				// ORDER of 1 element and the last element is changed.
				// the isecond element and the last but one element

				// Get the current horizontal line.
				BitmapData bmpData = null;
                try
                {
                    bmpData = bmp.LockBits(new Rectangle(0, bmp.Height - lineCount - 1, bmp.Width, 1),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (bmpData != null)
                    {
                        Marshal.Copy(bmpData.Scan0, buf, 0, bmpData.Stride);
                        for (int i = 0; i < bmp.Width / 2; i++)
						{
							byte b1;
							byte g1;
							byte r1;
							// Exchange pixels.
							b1 = buf[(bmp.Width - i - 1) * 3];
							g1 = buf[(bmp.Width - i - 1) * 3 + 1];
							r1 = buf[(bmp.Width - i - 1) * 3 + 2];
							buf[(bmp.Width - i - 1) * 3] = buf[i * 3];
							buf[(bmp.Width - i - 1) * 3 + 1] = buf[i * 3 + 1];
							buf[(bmp.Width - i - 1) * 3 + 2] = buf[i * 3 + 2];
							buf[i * 3] = b1;
							buf[i * 3 + 1] = g1;
							buf[i * 3 + 2] = r1;
						}
						fs.Write(buf, 0, bmpData.Stride);
					}
				}
				catch (Exception)
				{
					#if DEBUG
					Trace.WriteLine("RotateTransform.WriteFile_24bppRotate180:過剰OutOfMemoryの可能性があります。");
					#endif
					throw;
				}
				finally
				{
					if (bmpData != null)
					{
						bmp.UnlockBits(bmpData);
					}
				}
				lineCount++;
			}
		}

		/// <summary>
		/// Write 180 rotated image to stream.(8bpp image only)
		/// </summary>
		/// <param name="bmp">original image</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		private static void WriteFile_8bppRotate180(Bitmap bmp, FileStream fs, byte[] buf)
		{
			for (int lineCount = 0; lineCount < bmp.Height; lineCount++)
			{
				// One horizontal line is copied to buf[bmp.Width], and, first of all, 
				// ORDER of 1 element and the last element is changed.
				// the isecond element and the last but one element.

				// Get the current horizontal line.
				BitmapData bmpData = null;
                try
                {
                    bmpData = bmp.LockBits(new Rectangle(0, bmp.Height - lineCount - 1, bmp.Width, 1),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (bmpData != null)
                    {
                        Marshal.Copy(bmpData.Scan0, buf, 0, bmpData.Stride);
                        for (int i = 0; i < bmp.Width / 2; i++)
						{
							byte tmp = buf[bmp.Width - i - 1];

							buf[bmp.Width - i - 1] = buf[i];
							buf[i] = tmp;
						}
						fs.Write(buf, 0, bmpData.Stride);
					}
				}
				catch (Exception)
				{
					#if DEBUG
					Trace.WriteLine("RotateTransform.WriteFile_24bppRotate180:過剰OutOfMemoryの可能性があります。");
					#endif
					throw;
				}
				finally
				{
					if (bmpData != null)
					{
						bmp.UnlockBits(bmpData);
					}
				}
			}
		}

		/// <summary>
		/// Create rotated image and return it.
		/// It read the written data in the file.
		/// </summary>
		/// <param name="width">image width</param>
		/// <param name="height">image height</param>
		/// <param name="format">pixel format</param>
		/// <param name="fs">stream to write to</param>
		/// <param name="buf">buffer</param>
		/// <param name="xRes">horizontal resolution</param>
		/// <param name="yRes">vertical resolution</param>
		/// <returns>Rotated image</returns>
		private static Bitmap ReadRotatedFile(int width, int height, PixelFormat format,
			FileStream fs, byte[] buf, float xRes, float yRes)
		{
			Bitmap img = null;
			try
			{
                img = new Bitmap(width, height, format);
                img.SetResolution(xRes, yRes);
				fs.Seek(0, SeekOrigin.Begin);
				for (int lineCount = 0; lineCount < height; lineCount++)
				{
					// Set byte arrays which is written to temp file to image pixels.
					
					// Get the pixels of the current line.
					BitmapData imgData = null;
                    try
                    {
                        imgData = img.LockBits(new Rectangle(0, lineCount, img.Width, 1),
                            ImageLockMode.WriteOnly, format);

                        if (imgData != null)
                        {
                            fs.Read(buf, 0, imgData.Stride);
                            Marshal.Copy(buf, 0, imgData.Scan0, imgData.Stride);
                        }
                    }
                    catch (Exception)
                    {
                        #if DEBUG
                        Trace.WriteLine("RotateTransform.ReadRotatedFile:過剰OutOfMemoryの可能性があります。");
                        #endif
                        throw;
                    }
					finally
					{
						if (imgData != null)
						{
                            img.UnlockBits(imgData);
						}
					}
				}
				return img;
			}
			catch (Exception)
			{
                #if DEBUG
				Trace.WriteLine("RotateTransform.ReadRotatedFile:過剰OutOfMemoryの可能性があります。");
                #endif
			}
			if (img != null)
			{
				img.Dispose();
			}
            return null;
		}
	}
}
