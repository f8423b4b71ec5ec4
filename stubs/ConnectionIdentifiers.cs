// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System.Collections.Generic;

    /// <summary>
    /// The links plugged in when it was asked for, counted from 1
    /// </summary>
    public class ConnectionIdentifiers
    {
        /// <summary>
        /// The identifiers
        /// </summary>
        private readonly IList<DtlConnectionIdentifier> identifiers;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionIdentifiers"/> class.
        /// </summary>
        /// <param name="identifiers">the identifiers</param>
        internal ConnectionIdentifiers(IList<DtlConnectionIdentifier> identifiers)
        {
            this.identifiers = identifiers;
        }

        /// <summary>
        /// Gets the number of links
        /// </summary>
        public int Count
        {
            get { return this.identifiers.Count; }
        }

        /// <summary>
        /// Gets a link's identifier
        /// </summary>
        /// <param name="index">from 1 to Count</param>
        /// <returns>the identifier</returns>
        public DtlConnectionIdentifier this[int index]
        {
            get { return this.identifiers[index - 1]; }
        }
    }
}
