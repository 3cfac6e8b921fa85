using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// The picture box of the page view.
    /// </summary>
    public class EPPictureBox : PictureBox
    {
    }
}
