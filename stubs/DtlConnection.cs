// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A data connection to the phone side of one link
    /// </summary>
    public class DtlConnection
    {
        /// <summary>
        /// The link attached to
        /// </summary>
        private Phones.Link link;

        /// <summary>
        /// Attaches the connection to a plugged in link
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        public void Attach(DtlConnectionIdentifier identifier)
        {
            this.link = identifier == null ? null : Phones.Find(identifier.Guid);
            if (this.link == null)
            {
                throw new COMException("The link is not plugged in");
            }
        }

        /// <summary>
        /// Gets the attached link's configuration
        /// </summary>
        /// <returns>space separated KEY:VALUE items</returns>
        public string GetConfiguration()
        {
            return this.link.Configuration;
        }
    }
}
