/*
 * Pre-scan color handling: off, or enhancing or dropping out one color channel.
 */
namespace DocumentCapture
{
    /// <summary>
    /// スキャナからデータを受け取る前のイメージの設定。
    /// </summary>
    public enum ImageOption
    {
        Off,
        EnhanceRed,
        EnhanceGreen,
        EnhanceBlue,
        DropoutRed,
        DropoutGreen,
        DropoutBlue
    }
}
