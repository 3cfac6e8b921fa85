using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// A list view that paints through a buffer, so that its owner-drawn thumbnails do not flicker.
    /// </summary>
    public class DoubleBufferedListView : ListView
    {
        public DoubleBufferedListView()
        {
            this.DoubleBuffered = true;
        }
    }
}
