/*
 * Keeps one shared record of the screen's horizontal and vertical dpi, taken from a control's
 * Graphics or from a given Graphics. Instance is null until a Create method has run, and each
 * later call replaces the record.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DocumentCapture
{
    class ScreenManager
    {
        static ScreenManager instance = null;

        public static void Create(Control control)
        {
            instance = new ScreenManager();
            // The Graphics is disposed once its dpi has been read.
            using (Graphics g = control.CreateGraphics())
            {
                instance = new ScreenManager();
                instance.DpiX = g.DpiX;
                instance.DpiY = g.DpiY;
            }
        }

        public static void Create(Graphics g)
        {
            instance = new ScreenManager();
            instance.DpiX = g.DpiX;
            instance.DpiY = g.DpiY;
        }

        public static ScreenManager Instance
        {
            get
            {
                return instance;
            }
        }

        public float DpiX { get; set; }

        public float DpiY { get; set; }
    }
}
