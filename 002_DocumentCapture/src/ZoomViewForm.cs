/*
 * Shows an image in a resizable window and remembers its size and maximized state between openings
 * through the shared application settings. The constructor applies the stored size and state,
 * closing saves them back, and Escape closes the window.
 */
using System.Drawing;
using System.Windows.Forms;
using DocumentCaptureCore;

namespace DocumentCapture
{
    public partial class ZoomViewForm : Form
    {
        public ZoomViewForm()
        {
            InitializeComponent();

            // Both stored dimensions must be positive, so a zero or unset value keeps the
            // designer's default size.
            if ((AppGlobalSettings.Instance.PreviewWindowWidth > 0)
                && (AppGlobalSettings.Instance.PreviewWindowHeight > 0))
            {
                this.Width = AppGlobalSettings.Instance.PreviewWindowWidth;
                this.Height = AppGlobalSettings.Instance.PreviewWindowHeight;
            }

            if (AppGlobalSettings.Instance.PreviewIsMaximized)
            {
                WindowState = FormWindowState.Maximized;
            }
        }

        public Image TargetImage
        {
            get
            {
                return zoomPicture.Image;
            }
            set
            {
                zoomPicture.Image = value;
            }
        }

        private void ZoomViewForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobalSettings.Instance.PreviewIsMaximized = (WindowState == FormWindowState.Maximized);
            // A maximized or minimized window's own Width and Height describe that state, so
            // RestoreBounds supplies the normal size to reopen with.
            if (AppGlobalSettings.Instance.PreviewIsMaximized  || (WindowState == FormWindowState.Minimized))
            {
                AppGlobalSettings.Instance.PreviewWindowWidth = RestoreBounds.Width;
                AppGlobalSettings.Instance.PreviewWindowHeight = RestoreBounds.Height;
            }
            else
            {
                AppGlobalSettings.Instance.PreviewWindowWidth = this.Width;
                AppGlobalSettings.Instance.PreviewWindowHeight = this.Height;
            }
        }

        private void ZoomViewForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the designer, so Escape reaches the form even when the picture
            // box has focus.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }
    }
}
