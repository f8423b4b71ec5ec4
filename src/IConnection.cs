namespace Nokia.CareSuite.Connectivity
{
    /// <summary>
    /// A phone link as the connectivity component reports it
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Gets connection id
        /// </summary>
        string ConnectionId { get; }

        /// <summary>
        /// Gets connection name
        /// </summary>
        string ConnectionName { get; }

        /// <summary>
        /// Gets connected product type
        /// </summary>
        string ProductType { get; }

        /// <summary>
        /// Gets connected product name
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Gets connected product id
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Gets a value indicating whether product has been identified.
        /// </summary>
        bool ProductIdentified { get; }

        /// <summary>
        /// Gets a value indicating whether product has been connected
        /// </summary>
        bool ProductConnected { get; }

        /// <summary>
        /// Gets connection information
        /// </summary>
        string Information { get; }
    }
}
