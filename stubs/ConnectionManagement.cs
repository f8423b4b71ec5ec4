// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Tells which link is paired with the service adapter
    /// </summary>
    public class ConnectionManagement
    {
        /// <summary>
        /// Gets the link paired with the service adapter
        /// </summary>
        /// <returns>the paired link's identifier</returns>
        public DtlConnectionIdentifier GetServiceAdapterPairedConnection()
        {
            if (Phones.PairedLink == null)
            {
                throw new COMException("No link is paired with the service adapter", unchecked((int)0x8400F011));
            }

            return Phones.PairedLink;
        }
    }
}
