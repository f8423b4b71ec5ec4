// Stand-in for the Fuse COM connectivity layer, which talks to real phones and can't be had here.
namespace Fuse
{
    using System.Collections.Generic;

    /// <summary>
    /// The fields of a phone's identity
    /// </summary>
    public class ProductIdentity
    {
        /// <summary>
        /// The fields held
        /// </summary>
        private readonly Dictionary<EnumProductIdentification, string> values = new Dictionary<EnumProductIdentification, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductIdentity"/> class.
        /// </summary>
        /// <param name="mask">the fields asked for</param>
        /// <param name="productType">the phone's type, null for none</param>
        /// <param name="modelName">the phone's model name, null for none</param>
        /// <param name="productId">the phone's product id, null for none</param>
        internal ProductIdentity(uint mask, string productType, string modelName, string productId)
        {
            this.Take(mask, EnumProductIdentification.PRODUCT_TYPE, productType);
            this.Take(mask, EnumProductIdentification.MODEL_NAME, modelName);
            this.Take(mask, EnumProductIdentification.PRODUCT_ID, productId);
        }

        /// <summary>
        /// Gets the mask of the fields held
        /// </summary>
        public uint AvailableIdentificationValues { get; private set; }

        /// <summary>
        /// Gets a field held
        /// </summary>
        /// <param name="field">the field</param>
        /// <returns>its value</returns>
        public string GetIdentityValue(EnumProductIdentification field)
        {
            return this.values[field];
        }

        /// <summary>
        /// Holds a field when it is asked for and the phone has it
        /// </summary>
        /// <param name="mask">the fields asked for</param>
        /// <param name="field">the field</param>
        /// <param name="value">its value, null for none</param>
        private void Take(uint mask, EnumProductIdentification field, string value)
        {
            if ((mask & (uint)field) != 0 && value != null)
            {
                this.values[field] = value;
                this.AvailableIdentificationValues |= (uint)field;
            }
        }
    }
}
