// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    /// <summary>
    /// Fields of a phone's identity, as bits of a mask
    /// </summary>
    public enum EnumProductIdentification : uint
    {
        /// <summary>
        /// Model name
        /// </summary>
        MODEL_NAME = 1,

        /// <summary>
        /// Product type
        /// </summary>
        PRODUCT_TYPE = 2,

        /// <summary>
        /// Product id
        /// </summary>
        PRODUCT_ID = 4
    }
}
