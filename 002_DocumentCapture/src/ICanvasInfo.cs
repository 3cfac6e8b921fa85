using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// Defines the image canvas information
    /// </summary>
    public interface ICanvasInfo
    {
        /// <summary>
        /// get the image canvas size
        /// </summary>
        Size CanvasSize { get; }

        /// <summary>
        /// get the horizontal scroll position
        /// </summary>
        int HorizontalScrollPosition { get; }

        /// <summary>
        /// get the vertical scroll position
        /// </summary>
        int VerticalScrollPosition { get; }
    }
}
