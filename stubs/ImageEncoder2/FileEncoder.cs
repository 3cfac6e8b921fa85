/*
 * Pages are collected with AddImage and written only when Save runs. MultiTIFF and PDF put every
 * page into one file named by CreateFileName(0), while each other type writes page i to its own
 * file named by CreateFileName(i), and an empty name skips that file. The extension from
 * GetExtension is appended, the finished name goes to the store, and ProgressChanged reports
 * (pages done) * 100 / page count, so a one-file save reports 100 once. Cancel only sets a flag
 * that the page loops test before each page. The JPEG quality set through SetEncoderProperty also
 * applies to the JPEG images inside a PDF.
 */
namespace Mivolix.Imaging.IO
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using BitMiracle.LibTiff.Classic;
    using PdfSharp.Drawing;
    using PdfSharp.Pdf;

    /// <summary>
    /// Encodes the added pages in one format (see FileEncoderFactory2.cs).
    /// </summary>
    internal class FileEncoder : IFileEncoder2
    {
        private readonly FileType type;
        private readonly List<IImageReader> pages = new List<IImageReader>();
        private long quality = FileEncoderSettings.DefaultQuality;
        private bool cancelRequested;

        public FileEncoder(FileType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Percent of the pages written; UserState is the file.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public void AddImage(IImageReader reader)
        {
            pages.Add(reader);
        }

        public void Cancel()
        {
            cancelRequested = true;
        }

        public void SetEncoderProperty(string name, object value)
        {
            IFileEncoderSettings settings = value as IFileEncoderSettings;
            if (name == "FormatSettings" && settings != null && settings.GetValue(FileEncoderSettings.QualityKey) is int)
            {
                quality = (int)settings.GetValue(FileEncoderSettings.QualityKey);
            }
        }

        public void Save(IFileNameGenerator generator, IFileNameStore store)
        {
            if (type == FileType.MultiTIFF || type == FileType.PDF)
            {
                // All pages of a file may have been skipped; then no name is taken and no file is written.
                if (pages.Count == 0)
                {
                    return;
                }
                string name = generator.CreateFileName(0);
                if (name.Length == 0)
                {
                    return;
                }
                string file = name + GetExtension();
                if (type == FileType.PDF)
                {
                    SavePdf(file);
                }
                else
                {
                    SaveTiff(file, 0, pages.Count);
                }
                store.AddFileName(file);
                OnProgressChanged(pages.Count - 1, file);
                return;
            }

            for (int i = 0; i < pages.Count && !cancelRequested; i++)
            {
                string name = generator.CreateFileName(i);
                if (name.Length == 0)
                {
                    continue;
                }
                string file = name + GetExtension();
                if (type == FileType.TIFF)
                {
                    SaveTiff(file, i, i + 1);
                }
                else
                {
                    SaveImage(file, pages[i]);
                }
                store.AddFileName(file);
                OnProgressChanged(i, file);
            }
        }

        private string GetExtension()
        {
            switch (type)
            {
                case FileType.BMP:
                    return ".bmp";
                case FileType.JPEG:
                    return ".jpg";
                case FileType.PDF:
                    return ".pdf";
                default:
                    return ".tif";
            }
        }

        private void OnProgressChanged(int pageIndex, string file)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs((pageIndex + 1) * 100 / pages.Count, file));
            }
        }

        private static ImageCodecInfo GetJpegCodec()
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        private EncoderParameters GetJpegParameters()
        {
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
            return parameters;
        }

        /// <summary>
        /// A JPEG or BMP file with the page's resolution, which GDI+ under Mono does not write into them.
        /// </summary>
        private void SaveImage(string file, IImageReader reader)
        {
            byte[] data;
            using (Bitmap page = reader.CreateBitmap())
            using (MemoryStream stream = new MemoryStream())
            {
                if (type == FileType.JPEG)
                {
                    page.Save(stream, GetJpegCodec(), GetJpegParameters());
                }
                else
                {
                    page.Save(stream, ImageFormat.Bmp);
                }
                data = stream.ToArray();
            }
            if (type == FileType.JPEG)
            {
                // The JFIF header: units 1 (dots per inch), then the X and Y densities, big-endian.
                data[13] = 1;
                data[14] = (byte)(reader.HorizontalResolution >> 8);
                data[15] = (byte)reader.HorizontalResolution;
                data[16] = (byte)(reader.VerticalResolution >> 8);
                data[17] = (byte)reader.VerticalResolution;
            }
            else
            {
                // The BITMAPINFOHEADER: biXPelsPerMeter and biYPelsPerMeter, little-endian.
                BitConverter.GetBytes((int)Math.Round(reader.HorizontalResolution / 0.0254)).CopyTo(data, 38);
                BitConverter.GetBytes((int)Math.Round(reader.VerticalResolution / 0.0254)).CopyTo(data, 42);
            }
            File.WriteAllBytes(file, data);
        }

        /// <summary>
        /// One PDF page per image, as large as the image at its resolution.
        /// </summary>
        private void SavePdf(string file)
        {
            using (PdfDocument document = new PdfDocument())
            {
                for (int i = 0; i < pages.Count && !cancelRequested; i++)
                {
                    using (Bitmap page = pages[i].CreateBitmap())
                    using (MemoryStream jpeg = new MemoryStream())
                    {
                        page.Save(jpeg, GetJpegCodec(), GetJpegParameters());
                        jpeg.Position = 0;
                        PdfPage pdfPage = document.AddPage();
                        pdfPage.Width = XUnit.FromInch((double)page.Width / pages[i].HorizontalResolution);
                        pdfPage.Height = XUnit.FromInch((double)page.Height / pages[i].VerticalResolution);
                        using (XImage image = XImage.FromStream(jpeg))
                        using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                        {
                            graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                        }
                    }
                }
                document.Save(file);
            }
        }

        /// <summary>
        /// Pages <paramref name="first"/> to <paramref name="end"/> - 1 in one TIFF file, one TIFF page (24-bit RGB,
        /// LZW) each, with their resolution.
        /// </summary>
        private void SaveTiff(string file, int first, int end)
        {
            using (Tiff tiff = Tiff.Open(file, "w"))
            {
                for (int i = first; i < end && !cancelRequested; i++)
                {
                    using (Bitmap page = pages[i].CreateBitmap())
                    {
                        tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
                        tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
                        tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                        tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                        tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                        tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                        tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                        tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
                        tiff.SetField(TiffTag.XRESOLUTION, (double)pages[i].HorizontalResolution);
                        tiff.SetField(TiffTag.YRESOLUTION, (double)pages[i].VerticalResolution);
                        tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                        tiff.SetField(TiffTag.SUBFILETYPE, BitMiracle.LibTiff.Classic.FileType.PAGE);
                        tiff.SetField(TiffTag.PAGENUMBER, i - first, end - first);

                        BitmapData data = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                        try
                        {
                            byte[] line = new byte[data.Stride];
                            for (int y = 0; y < page.Height; y++)
                            {
                                Marshal.Copy(data.Scan0 + (y * data.Stride), line, 0, data.Stride);
                                // GDI+ keeps 24-bit pixels as B, G, R; TIFF wants R, G, B.
                                for (int x = 0; x < page.Width; x++)
                                {
                                    byte blue = line[x * 3];
                                    line[x * 3] = line[(x * 3) + 2];
                                    line[(x * 3) + 2] = blue;
                                }
                                tiff.WriteScanline(line, y);
                            }
                        }
                        finally
                        {
                            page.UnlockBits(data);
                        }
                        tiff.WriteDirectory();
                    }
                }
            }
        }
    }
}
