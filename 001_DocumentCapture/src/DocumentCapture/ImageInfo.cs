/*
 * Holds an image's pixel size, horizontal and vertical resolution and pixel format; resolution is
 * fixed at construction, while derived classes can reset Size and PixelFormat.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
	public class ImageInfo
	{
		private readonly float dpiX;
		private readonly float dpiY;

		public float DpiX { get { return dpiX; } }
		public float DpiY { get { return dpiY; } }

		public Size Size { get; protected set; }
		public PixelFormat PixelFormat { get; protected set; }

		/// <summary>
		/// When no format is given, PixelFormat defaults to 24 bits per pixel RGB.
		/// </summary>
		public ImageInfo(Size imageSize, float dpiX, float dpiY)
		{
			Size = imageSize;
			this.dpiX = dpiX;
			this.dpiY = dpiY;
			PixelFormat = PixelFormat.Format24bppRgb;
		}
		public ImageInfo(Size imageSize, float dpiX, float dpiY, PixelFormat pixelFormat)
		{
			Size = imageSize;
			this.dpiX = dpiX;
			this.dpiY = dpiY;
			PixelFormat = pixelFormat;
		}
	}
}
