namespace DocumentCapture
{
    /// <summary>
    /// 原稿のスキャンに使用する入力種別を表す列挙型です。
    /// </summary>
    public enum DocumentSource
    {
        /// <summary>
        /// 自動（フラットベッドとADFを切り替える）
        /// </summary>
        Auto,
        /// <summary>
        /// フラットベッド
        /// </summary>
        Flatbed,
        /// <summary>
        /// ADF片面
        /// </summary>
        ADF,
        /// <summary>
        /// ADF両面
        /// </summary>
        DuplexADF,
        /// <summary>
        /// キャリアシート片面
        /// キャリアシートでのスキャンに対応する機種のみ有効
        /// </summary>
        ADF_Single_Carrier_Sheet,
        /// <summary>
        /// スティッチングモード
        /// 対応機種のみ有効
        /// </summary>
        ADF_Stiching,
        /// <summary>
        /// キャリアシート両面
        /// キャリアシートでのスキャンに対応する機種のみ有効
        /// </summary>
        ADF_Duplex_Carrier_Sheet,
    }
}
