using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// IPageZoom
    /// defines zooming information for the PageViewer
    /// </summary>
    public interface IPageZoom
    {   
        /// <summary>
        /// calculate the zoomed size based on the specified elements.
        /// </summary>
        /// <param name="screenInfo"></param>
        /// <param name="imageInfo"></param>
        /// <param name="pageViewStyle"></param>
        /// <returns></returns>
        Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle);

        /// <summary>
        /// get the zoom ratio based on the specified elements.
        /// </summary>
        /// <param name="screenInfo"></param>
        /// <param name="imageInfo"></param>
        /// <param name="pageViewStyle"></param>
        /// <returns></returns>
        double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle);
    }
}
