// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Whether phones are on the links, and events for the registered links
    /// </summary>
    public class ProductPresence
    {
        /// <summary>
        /// Ids of the registered links
        /// </summary>
        private readonly HashSet<string> registered = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductPresence"/> class.
        /// </summary>
        internal ProductPresence()
        {
            Phones.PresenceChanged += link =>
            {
                if (this.registered.Contains(link.Guid))
                {
                    this.ProductPresenceChanged?.Invoke(link.Identifier(), link.Presence());
                }
            };
        }

        /// <summary>
        /// Raised when a phone is put on or taken off a registered link
        /// </summary>
        public event Action<DtlConnectionIdentifier, EnumDtlProductPresenceState> ProductPresenceChanged;

        /// <summary>
        /// Reads whether a phone is on a link
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        /// <returns>the presence state</returns>
        public EnumDtlProductPresenceState ReadProductPresence(DtlConnectionIdentifier identifier)
        {
            Phones.Link link = Phones.Find(identifier.Guid);
            return link == null ? EnumDtlProductPresenceState.enumDtlProductPresenceStateConnectedProductNotPresent : link.Presence();
        }

        /// <summary>
        /// Registers a link to the presence events
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        public void RegisterToProductPresenceEvents(DtlConnectionIdentifier identifier)
        {
            this.registered.Add(identifier.Guid);
        }

        /// <summary>
        /// Unregisters a link from the presence events
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        public void UnregisterProductPresenceEvents(DtlConnectionIdentifier identifier)
        {
            this.registered.Remove(identifier.Guid);
        }
    }
}
