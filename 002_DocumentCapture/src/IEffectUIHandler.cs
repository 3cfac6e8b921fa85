using System.Drawing;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// This interface is used when effect editor need to handle UI interactions
    /// </summary>
    interface IEffectUIHandler
    {
        /// <summary>
        /// This method get invoked before image control invoke mouse down event.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="canvasSize"></param>
        /// <param name="imageSize"></param>
        void OnBeforeImageMouseDown(MouseEventArgs e, Size canvasSize, Size imageSize);

        /// <summary>
        /// This method get invoked before image control invokes mouse move event.
        /// This method can intervene all mouse move activity.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="canvasSize"></param>
        /// <param name="imageSize"></param>
        /// <param name="cursor"></param>
        void OnBeforeImageMouseMove(MouseEventArgs e, Size canvasSize, Size imageSize, ref Cursor cursor);

        /// <summary>
        /// This method get invoked before image control invokes mouse up event.
        /// This method can intervene all mouse move activity.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="canvasSize"></param>
        /// <param name="imageSize"></param>
        void OnBeforeImageMouseUp(MouseEventArgs e, Size canvasSize, Size imageSize);

        /// <summary>
        /// the method is invoked before image control draws itself. By implementing this interface,
        /// you can intervene image control drawing operation (e.g. draw overlay, text, line, etc)
        /// </summary>
        /// <param name="e">PaintEventArgs contains graphics object as well as event information</param>
        /// <param name="canvasSize">Canvas Size</param>
        /// <param name="imageSize">Current image size </param>
        void OnBeforeImageDrawItem(PaintEventArgs e, Size canvasSize, Size imageSize);
      
      
    }// end of IEffectUIHandler
}
