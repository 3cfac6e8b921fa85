namespace DocumentCapture
{
    /// <summary>
    /// provides new name based on the specified fixed page list
    /// </summary>
    interface IImageNameProvider
    {
        /// <summary>
        /// create a new name using base name
        /// </summary>
        /// <param name="baseName">base name</param>
        /// <returns>new name</returns>
        string Create(string baseName);

        /// <summary>
        /// create a new name using naming scheme
        /// </summary>
        /// <param name="scheme">naming scheme</param>
        /// <returns>new name</returns>
        string CreateNew(FileNamingScheme scheme);
    } // end of interface IImageNameProvider
}
