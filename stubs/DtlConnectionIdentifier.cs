// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    /// <summary>
    /// What a link was when the identifier was handed out
    /// </summary>
    public class DtlConnectionIdentifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DtlConnectionIdentifier"/> class.
        /// </summary>
        /// <param name="guid">the link's id</param>
        /// <param name="friendlyName">the link's name</param>
        /// <param name="ipInformation">the link's IP information</param>
        internal DtlConnectionIdentifier(string guid, string friendlyName, string ipInformation)
        {
            this.Guid = guid;
            this.FriendlyName = friendlyName;
            this.IpInformation = ipInformation;
        }

        /// <summary>
        /// Gets the link's id
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        /// Gets the link's name
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Gets the link's IP information
        /// </summary>
        public string IpInformation { get; private set; }
    }
}
