// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    /// <summary>
    /// The loader, made with new
    /// </summary>
    public class FuseLoaderClass : FuseLoader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FuseLoaderClass"/> class.
        /// </summary>
        public FuseLoaderClass()
        {
            this.Detection = new Detection();
            this.ConnectionServices = new ConnectionServices();
        }

        /// <summary>
        /// Gets the detection object of this loader
        /// </summary>
        public Detection Detection { get; private set; }

        /// <summary>
        /// Gets the connection services of this loader
        /// </summary>
        public ConnectionServices ConnectionServices { get; private set; }

        /// <summary>
        /// Creates a DTL connection, attached to no link yet
        /// </summary>
        /// <returns>new DTL connection</returns>
        public DtlConnection CreateDtlConnection()
        {
            return new DtlConnection();
        }
    }
}
