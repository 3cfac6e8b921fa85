/*
 * Holds the pixel margins the zoom calculations leave around and between pages.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.PhotoScan.IO;

namespace DocumentCapture
{
    class PagePresentationManager
    {

        public const int PageItemMargin = 16;
        public const int PageCenterMargin = 6;

    }
}
