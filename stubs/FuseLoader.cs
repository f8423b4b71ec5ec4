// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    /// <summary>
    /// The one Fuse object made from outside; the others come from it
    /// </summary>
    public interface FuseLoader
    {
        /// <summary>
        /// Gets the detection object of this loader
        /// </summary>
        Detection Detection { get; }

        /// <summary>
        /// Gets the connection services of this loader
        /// </summary>
        ConnectionServices ConnectionServices { get; }

        /// <summary>
        /// Creates a DTL connection, attached to no link yet
        /// </summary>
        /// <returns>new DTL connection</returns>
        DtlConnection CreateDtlConnection();
    }
}
