// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    /// <summary>
    /// Detects the phones on the links
    /// </summary>
    public class Detection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Detection"/> class.
        /// </summary>
        internal Detection()
        {
            this.ProductPresence = new ProductPresence();
            this.ProductIdentification = new ProductIdentification();
        }

        /// <summary>
        /// Gets whether phones are present
        /// </summary>
        public ProductPresence ProductPresence { get; private set; }

        /// <summary>
        /// Gets who the phones are
        /// </summary>
        public ProductIdentification ProductIdentification { get; private set; }
    }
}
