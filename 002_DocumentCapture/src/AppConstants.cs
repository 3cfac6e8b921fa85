namespace DocumentCapture
{
    /// <summary>
    /// application wise constant definition. this is used to manage under same place under same context
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// Shared upper limit on name length for the whole application.
        /// </summary>
        public const int MaxNameLen = 100;
    }// end of class AppConstants
}
