// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System;

    /// <summary>
    /// The links and their events
    /// </summary>
    public class ConnectionServices
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionServices"/> class.
        /// </summary>
        internal ConnectionServices()
        {
            this.ConnectionManagement = new ConnectionManagement();
            Phones.Added += id => this.ConnectionAdded?.Invoke(id);
            Phones.Removed += id => this.ConnectionRemoved?.Invoke(id);
            Phones.Modified += id => this.ConnectionModified?.Invoke(id);
        }

        /// <summary>
        /// Raised when a link is plugged in
        /// </summary>
        public event Action<DtlConnectionIdentifier> ConnectionAdded;

        /// <summary>
        /// Raised when a link is taken out
        /// </summary>
        public event Action<DtlConnectionIdentifier> ConnectionRemoved;

        /// <summary>
        /// Raised when a link is modified
        /// </summary>
        public event Action<DtlConnectionIdentifier> ConnectionModified;

        /// <summary>
        /// Gets the links plugged in now
        /// </summary>
        public ConnectionIdentifiers ConnectionIdentifiers
        {
            get { return new ConnectionIdentifiers(Phones.Identifiers()); }
        }

        /// <summary>
        /// Gets the service adapter pairing
        /// </summary>
        public ConnectionManagement ConnectionManagement { get; private set; }

        /// <summary>
        /// Gets a plugged in link's identifier
        /// </summary>
        /// <param name="guid">the link's id</param>
        /// <returns>the identifier, null for an unknown id</returns>
        public DtlConnectionIdentifier GetConnectionIdentifier(string guid)
        {
            Phones.Link link = Phones.Find(guid);
            return link == null ? null : link.Identifier();
        }
    }
}
