namespace Nokia.CareSuite.Connectivity
{
    using Fuse;

    /// <summary>
    /// Factory class for Fuse's COM interop class
    /// </summary>
    internal static class FuseLoaderFactory
    {
        /// <summary>
        /// Factory method for Fuse's COM interop class
        /// </summary>
        /// <returns>new fuse loader instance</returns>
        public static FuseLoader CreateLoader()
        {
            // Every call creates a separate loader COM object, so the caller owns it and must
            // release it.
            return new FuseLoaderClass();
        }
    }
}
