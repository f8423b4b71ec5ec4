// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Who the phones on the links are, and events for the registered links
    /// </summary>
    public class ProductIdentification
    {
        /// <summary>
        /// Field masks of the registered links, by link id
        /// </summary>
        private readonly Dictionary<string, uint> registered = new Dictionary<string, uint>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductIdentification"/> class.
        /// </summary>
        internal ProductIdentification()
        {
            Phones.Identified += link =>
            {
                uint mask;
                if (this.registered.TryGetValue(link.Guid, out mask))
                {
                    this.ProductIdentified?.Invoke(link.Identifier(), link.Identity(mask));
                }
            };
        }

        /// <summary>
        /// Raised when the phone on a registered link is identified
        /// </summary>
        public event Action<DtlConnectionIdentifier, ProductIdentity> ProductIdentified;

        /// <summary>
        /// Reads the identity of the phone on a link
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        /// <param name="mask">the fields asked for</param>
        /// <returns>the fields asked for that the phone has</returns>
        public ProductIdentity ReadProductIdentity(DtlConnectionIdentifier identifier, uint mask)
        {
            Phones.Link link = Phones.Find(identifier.Guid);
            if (link == null || !link.PhonePresent)
            {
                throw new COMException("No phone on the link");
            }

            return link.Identity(mask);
        }

        /// <summary>
        /// Registers a link to the identification events
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        /// <param name="mask">the fields the events hand on</param>
        public void RegisterToProductIdentificationEvents(DtlConnectionIdentifier identifier, uint mask)
        {
            this.registered[identifier.Guid] = mask;
        }

        /// <summary>
        /// Unregisters a link from the identification events
        /// </summary>
        /// <param name="identifier">the link's identifier</param>
        public void UnregisterProductIdentificationEvents(DtlConnectionIdentifier identifier)
        {
            this.registered.Remove(identifier.Guid);
        }
    }
}
