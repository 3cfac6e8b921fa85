using DocumentCaptureCore;

namespace DocumentCapture {
    /// <summary>
    /// 出力ファイルのファイル名を取得する方法を決定するメソッドを表します。
    /// </summary>
    /// <returns>出力ファイルのファイル名を取得するのに使用する情報を取得するのに必要な <see cref="FileNameCreationMode"/> 要素。</returns>
    public delegate FileNameCreationMode FileNameRequiredDelegate();
}
