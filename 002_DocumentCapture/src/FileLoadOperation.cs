namespace DocumentCapture
{
    /// <summary>
    /// serve as a file load operation flag for user input
    /// </summary>
    public enum FileLoadOperation
    {
        /// <summary>
        /// Explicit values keep each number fixed even if members are reordered.
        /// </summary>
        Add = 0,
        Insert = 1,
        Replace = 2,
    }
}
