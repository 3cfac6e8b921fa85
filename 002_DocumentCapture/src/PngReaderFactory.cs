/*
 * Recognises PNG files by extension and builds two kinds of objects from them. One is a preview
 * database image holding a reduced bitmap; the other is a full PngDbImage reader bound to an image
 * file. Preview creation retries at smaller target sizes when the bitmap cannot be made.
 */
using System;
using Mivolix.Imaging.IO;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
    class PngReaderFactory : IDbImageFactory, IImageReaderFactory
    {

        public bool CanCreate(string file)
        {
            // The check ignores case, so "a.Png" matches; the file content is not inspected.
            return Path.GetExtension(file).ToUpperInvariant() == ".PNG";
        }

        public IDbImage CreateImage(string file)
        {
            // Up to five attempts are made, with the target length scaled by 1, 0.5, 0.25, 0.125
            // and 0.0625 in turn. A file that fails to open returns null at once, while a null
            // bitmap or an exception moves on to the next attempt.
            double pow = 1.0;
            int times = 0;
            do
            {
                using (Mivolix.PhotoScan.IO.PngReader reader = new Mivolix.PhotoScan.IO.PngReader())
                {
                    try
                    {
                        if (reader.Open(file))
                        {
                            PngDbImage img = CreateImage(pow, reader);
                            if (img.Image != null)
                            {
                                return img;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch
                    { }
                }
                pow *= 0.5;
                ++times;

            } while (times <= 4);

            return null;
        }

        private static PngDbImage CreateImage(double pow, Mivolix.PhotoScan.IO.PngReader reader)
        {
            PngDbImage img = new PngDbImage(null);
            img.Size = new System.Drawing.Size(reader.Width, reader.Height);
            img.VerticalResolution = img.HorizontalResolution = reader.Dpi;
            img.PixelFormat = reader.Format;

            int maxLength = Math.Max(reader.Width, reader.Height);

            // The target is four times the image's longest side in screen pixels, and at least
            // 2048. A 2000-pixel page at 300 dpi on a 96-dpi screen gives 4*2000*96/300 = 2560.
            float desireWidth = 4 * maxLength * ScreenManager.Instance.DpiX / reader.Dpi;
            float desireHeight = 4 * maxLength * ScreenManager.Instance.DpiY / reader.Dpi;

            int desireLength = (int) (Math.Max(2048, Math.Max(desireWidth, desireHeight)) * pow);

            img.Image = reader.CreateBitmap(desireLength);

            return img;
        }

        public IImageReader Create(IImageFile file)
        {
            if (CanCreate(file.FileName))
            {
                PngDbImage img = new PngDbImage(file);
                if (img.Open(file.FileName))
                {
                    return img;
                }
                else
                {
                    // A reader whose Open fails is disposed here, and null is returned.
                    img.Dispose();
                }
            }
            return null;
        }
    }
}
