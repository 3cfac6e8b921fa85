using System;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// パイプラインによる画像処理に必要なインターフェイスを提供します。
    /// </summary>
    public interface IImageTransform
    {
        /// <summary>
        /// 画像処理を実行します。
        /// </summary>
        /// <param name="img">Image</param>
        /// <returns>画像処理が施された<c>Image</c>オブジェクト</returns>
        Image DoCommand(Image img);
        
        /// <summary>
        /// Lets an image step ask for memory during processing; what the handler does is up to the
        /// subscriber.
        /// </summary>
        event EventHandler RequestMemory;
    }
}
