// A stand-in for the maker's PDF renderer (Mivolix.IO.Imaging.PDFDecoder), which is not rebuilt: it reads no PDF and renders no page.
namespace Mivolix.IO.Imaging
{
    using System;
    using System.Drawing;

    /// <summary>
    /// One rendered page; the page owns its Bitmap.
    /// </summary>
    internal interface IPdfPage : IDisposable
    {
        Bitmap Bitmap { get; }
    }

    internal class PDFDecoder
    {
        /// <summary>
        /// Always 0: no page is ever read.
        /// </summary>
        public int PageCount
        {
            get { return 0; }
        }

        public void ReadFile(string fileName)
        {
        }

        public IPdfPage GetImage(int index)
        {
            throw new NotSupportedException("PDF files cannot be rendered: the PDF renderer is not part of this build.");
        }
    }
}
