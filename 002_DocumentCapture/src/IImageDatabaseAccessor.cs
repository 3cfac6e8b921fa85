namespace DocumentCapture
{
    /// <summary>
    /// provides access to the image database
    /// </summary>
    public interface IImageDatabaseAccessor
    {
        /// <summary>
        /// get the image database
        /// </summary>
        /// <returns>image database</returns>
        ImageDatabase GetDatabase();
    } // end of interface IImageDatabaseAccessor
}
