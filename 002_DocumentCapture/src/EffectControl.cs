using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// The base of the controls that set up an image effect.
    /// </summary>
    public class EffectControl : UserControl
    {
    }
}
