using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// ファイルを指定したフォーマットの <see cref="IImageReader"/> クラスのインスタンスを生成するクラスが実装する必要があるインターフェースです。
    /// </summary>
    public interface IImageReaderFactory
    {
        /// <summary>
        /// ファイルをよみ込む<see cref="IImageReader"/> クラスのインスタンスを生成します。
        /// </summary>
        /// <param name="file">ファイル</param>
        /// <returns><see cref="IImageReader"/> オブジェクト</returns>
        IImageReader Create(IImageFile file);
    }
}
