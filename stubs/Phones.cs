// Stand-in for the phones on the Fuse layer's links, for the example and the tests: the links
// live in this one process-wide place that every loader sees, and events are raised on the
// caller's thread.
namespace Fuse
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Plugs links in and out and puts phones on them
    /// </summary>
    public static class Phones
    {
        /// <summary>
        /// The links plugged in
        /// </summary>
        private static readonly List<Link> Links = new List<Link>();

        /// <summary>
        /// Raised when a link is plugged in
        /// </summary>
        internal static event Action<DtlConnectionIdentifier> Added;

        /// <summary>
        /// Raised when a link is taken out
        /// </summary>
        internal static event Action<DtlConnectionIdentifier> Removed;

        /// <summary>
        /// Raised when a link is renamed
        /// </summary>
        internal static event Action<DtlConnectionIdentifier> Modified;

        /// <summary>
        /// Raised when a phone is put on or taken off a link
        /// </summary>
        internal static event Action<Link> PresenceChanged;

        /// <summary>
        /// Raised when the phone on a link is identified
        /// </summary>
        internal static event Action<Link> Identified;

        /// <summary>
        /// Gets the link paired with the service adapter, null for none
        /// </summary>
        internal static DtlConnectionIdentifier PairedLink { get; private set; }

        /// <summary>
        /// Plugs a link in
        /// </summary>
        /// <param name="friendlyName">the link's name</param>
        /// <param name="configuration">space separated KEY:VALUE items</param>
        /// <param name="ipInformation">the link's IP information</param>
        /// <returns>the new link's id</returns>
        public static string PlugIn(string friendlyName, string configuration, string ipInformation)
        {
            Link link = new Link
            {
                Guid = System.Guid.NewGuid().ToString(),
                FriendlyName = friendlyName,
                Configuration = configuration,
                IpInformation = ipInformation
            };
            Links.Add(link);
            Added?.Invoke(link.Identifier());
            return link.Guid;
        }

        /// <summary>
        /// Takes a link out
        /// </summary>
        /// <param name="guid">the link's id</param>
        public static void TakeOut(string guid)
        {
            Link link = Find(guid);
            Links.Remove(link);
            Removed?.Invoke(link.Identifier());
        }

        /// <summary>
        /// Renames a link
        /// </summary>
        /// <param name="guid">the link's id</param>
        /// <param name="friendlyName">the new name</param>
        public static void Rename(string guid, string friendlyName)
        {
            Link link = Find(guid);
            link.FriendlyName = friendlyName;
            Modified?.Invoke(link.Identifier());
        }

        /// <summary>
        /// Puts a phone on a link or takes it off
        /// </summary>
        /// <param name="guid">the link's id</param>
        /// <param name="present">whether a phone is on the link</param>
        public static void SetPhone(string guid, bool present)
        {
            Link link = Find(guid);
            link.PhonePresent = present;
            if (!present)
            {
                link.ProductType = link.ModelName = link.ProductId = null;
            }

            PresenceChanged?.Invoke(link);
        }

        /// <summary>
        /// Sets who the phone on a link is
        /// </summary>
        /// <param name="guid">the link's id</param>
        /// <param name="productType">the phone's type, null for none</param>
        /// <param name="modelName">the phone's model name, null for none</param>
        /// <param name="productId">the phone's product id, null for none</param>
        public static void Identify(string guid, string productType, string modelName, string productId)
        {
            Link link = Find(guid);
            link.ProductType = productType;
            link.ModelName = modelName;
            link.ProductId = productId;
            Identified?.Invoke(link);
        }

        /// <summary>
        /// Pairs a link with the service adapter, or undoes the pairing
        /// </summary>
        /// <param name="guid">the link's id, null to unpair</param>
        public static void Pair(string guid)
        {
            PairedLink = guid == null ? null : Find(guid).Identifier();
        }

        /// <summary>
        /// Takes every link out, without events, and forgets every loader
        /// </summary>
        public static void Clear()
        {
            Links.Clear();
            PairedLink = null;
            Added = Removed = Modified = null;
            PresenceChanged = Identified = null;
        }

        /// <summary>
        /// Finds a plugged in link
        /// </summary>
        /// <param name="guid">the link's id</param>
        /// <returns>the link, null for an unknown id</returns>
        internal static Link Find(string guid)
        {
            return Links.Find(link => link.Guid == guid);
        }

        /// <summary>
        /// Gets the identifiers of the links plugged in
        /// </summary>
        /// <returns>the identifiers</returns>
        internal static IList<DtlConnectionIdentifier> Identifiers()
        {
            return Links.ConvertAll(link => link.Identifier());
        }

        /// <summary>
        /// A link and the phone on it
        /// </summary>
        internal sealed class Link
        {
            public string Guid;
            public string FriendlyName;
            public string Configuration;
            public string IpInformation;
            public bool PhonePresent;
            public string ProductType;
            public string ModelName;
            public string ProductId;

            /// <summary>
            /// Makes an identifier of the link as it is now
            /// </summary>
            /// <returns>the identifier</returns>
            public DtlConnectionIdentifier Identifier()
            {
                return new DtlConnectionIdentifier(this.Guid, this.FriendlyName, this.IpInformation);
            }

            /// <summary>
            /// Tells whether a phone is on the link
            /// </summary>
            /// <returns>the presence state</returns>
            public EnumDtlProductPresenceState Presence()
            {
                return this.PhonePresent ? EnumDtlProductPresenceState.enumDtlProductPresenceStateConnectedProductPresent : EnumDtlProductPresenceState.enumDtlProductPresenceStateConnectedProductNotPresent;
            }

            /// <summary>
            /// Gives the phone's identity
            /// </summary>
            /// <param name="mask">the fields asked for</param>
            /// <returns>the fields asked for that the phone has</returns>
            public ProductIdentity Identity(uint mask)
            {
                return new ProductIdentity(mask, this.ProductType, this.ModelName, this.ProductId);
            }
        }
    }
}
