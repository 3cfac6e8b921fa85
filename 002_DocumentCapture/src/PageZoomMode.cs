namespace DocumentCapture
{
    /// <summary>
    /// enumerates page zoom modes
    /// </summary>
    public enum PageZoomMode
    {
        /// <summary>
        /// Explicit values keep each number fixed even if members are reordered.
        /// </summary>
        Height_Fit = 0,
        Width_Fit = 1,
        Page_Fit = 2,
        Actual_Size = 3,
    }
}
