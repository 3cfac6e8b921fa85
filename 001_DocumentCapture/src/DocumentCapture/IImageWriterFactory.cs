using Mivolix.Imaging.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// 画像出力のインスタンスを作るファクトリーインタフェースです。
    /// </summary>
    public interface IImageWriterFactory
    {
        /// <summary>
        /// ファイルに画像データを書き込むための、<see cref="IImageWriter"/>のインスタンスを作ります。
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <param name="width">出力する画像の幅（ピクセル）</param>
        /// <param name="height">出力する画像の高さ（ピクセル）</param>
        /// <param name="format"><c>PixelFormat</c> enum</param>
        /// <param name="horizontalDpi">水平解像度（Dpiを単位とする）</param>
        /// <param name="verticalDpi">垂直解像度（Dpiを単位とする）</param>
        /// <param name="palette">出力する画像の色パレットの配列。</param>
        /// <returns><see cref="IImageWriter"/>オブジェクト</returns>
        IImageWriter CreateFileWriter(string file, int width, int height, PixelFormat format, int horizontalDpi, int verticalDpi, Color[] palette);
    }
}
