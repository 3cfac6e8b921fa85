using System.Windows.Forms;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// Holds the screen dpi used to size previews; Instance is null until one of the Create methods
    /// has run.
    /// </summary>
    class ScreenManager
    {
        static ScreenManager instannce = null;

        /// <summary>
        /// Each call replaces the shared instance.
        /// </summary>
        public static void Create(Control control)
        {
            instannce = new ScreenManager();
            using (Graphics g = control.CreateGraphics())
            {
                instannce = new ScreenManager();
                instannce.DpiX = g.DpiX;
                instannce.DpiY = g.DpiY;
            }
        }

        public static void Create(Graphics g)
        {
            instannce = new ScreenManager();
            instannce.DpiX = g.DpiX;
            instannce.DpiY = g.DpiY;
        }

        public static ScreenManager Instance
        {
            get
            {
                return instannce;
            }
        }

        public float DpiX { get; set; }

        public float DpiY { get; set; }
    }
}
