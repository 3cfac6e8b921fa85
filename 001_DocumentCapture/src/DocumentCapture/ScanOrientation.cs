namespace DocumentCapture
{
    /// <summary>
    /// スキャンの方向を表す列挙値です。
    /// </summary>
    public enum ScanOrientation
    {
        /// <summary>
        /// 縦（回転なし）
        /// </summary>
        Portrait,
        /// <summary>
        /// 横（時計回りに90度回転）
        /// </summary>
        Orientation_90,
        /// <summary>
        /// 縦（時計回りに180度回転）
        /// </summary>
        Orientation_180,
        /// <summary>
        /// 横（時計回りに270度回転）
        /// </summary>
        Landscape,
        /// <summary>
        /// 自動回転
        /// </summary>
        Auto
    }
}
