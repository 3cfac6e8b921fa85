using System.Windows.Forms;
namespace DocumentCapture
{
    /// <summary>
    /// 認識結果ウィンドウインタフェース。
    /// </summary>
    public interface IRecognitionResultWindow
    {
        /// <summary>
        /// ダイアログを表示します。
        /// </summary>
        /// <param name="setting">設定情報</param>
        /// <param name="database">ImageDatabase</param>
        /// <param name="isSeparator">true：セパレータシートあり、false：セパレータシート無し</param>
        /// <returns>ダイアログの結果</returns>
        DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator);
    }
}
