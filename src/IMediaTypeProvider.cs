namespace Nokia.CareSuite.Connectivity
{
    /// <summary>
    /// Provides the media type of a connection
    /// </summary>
    public interface IMediaTypeProvider
    {
        /// <summary>
        /// Gets media type of a connection
        /// </summary>
        string MediaType { get; }
    }
}
