using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
	/// <summary>
	/// <see cref="IImageDatabase"/> によって保持される画像データの外部入力用のインターフェイス。
	/// </summary>
	public interface IDbImage : System.IDisposable
    {
        /// <summary>
        /// アクティブフレーム総数を取得します。
        /// </summary>
        int FrameCount { get; }
        /// <summary>
        /// アクティブフレームを選択します。
        /// </summary>
        /// <param name="index">アクティブフレームのインデックス</param>
        /// <returns>指定したインデックス</returns>
        int SelectActiveFrame(int index);
        /// <summary>
        /// 画像のサイズを取得します。
        /// </summary>
        /// <value>
        /// 画像サイズ（ピクセル単位）。
        /// </value>
        Size Size { get; }
        /// <summary>
        /// 画像の水平方向の解像度を取得します。
        /// </summary>
        /// <value>水平方向の解像度（dpi単位）。</value>
        float HorizontalResolution { get; }
        /// <summary>
        /// 画像の垂直方向の解像度を取得します。
        /// </summary>
        /// <value>
        /// 垂直方向の解像度（dpi単位）。
        /// </value>
        float VerticalResolution { get; }
        /// <summary>
        /// 画像のピクセルデータのフォーマットを取得します。
        /// </summary>
        /// <returns>画像のピクセルデータのフォーマット（<see cref="PixelFormat"/> 値）</returns>
        PixelFormat PixelFormat { get; }
        /// <summary>
        /// 画像のピクセルデータを取得します。
        /// </summary>
        /// <returns>画像のピクセルデータを表した <see cref="Image"/> オブジェクト</returns>
        Image Image { get; }
    }
}
