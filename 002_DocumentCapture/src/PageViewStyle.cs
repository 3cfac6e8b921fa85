namespace DocumentCapture
{
    /// <summary>
    /// enumerates page view styles
    /// </summary>
    public enum PageViewStyle
    {
        /// <summary>
        /// Explicit values keep each number fixed even if members are reordered.
        /// </summary>
        SinglePageContinuous = 0,
        TwoUpContinuous = 1,
        SinglePage = 2,
        TwoUp = 3,
        VerticalTwoUp = 4,
        FourUp = 5,
    }
}
