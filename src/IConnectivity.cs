namespace Nokia.CareSuite.Connectivity
{
    using System;
    using System.Collections.ObjectModel;
    using Fuse;

    /// <summary>
    /// Keeps the list of phone links and tells its caller about them
    /// </summary>
    public interface IConnectivity
    {
        /// <summary>
        /// Event raised once connection gets added.
        /// </summary>
        event EventHandler<ConnectionEventArgs> ConnectionAdded;

        /// <summary>
        /// Event raised once connection gets removed.
        /// </summary>
        event EventHandler<ConnectionEventArgs> ConnectionRemoved;

        /// <summary>
        /// Event raised once connection parameter are updated.
        /// </summary>
        event EventHandler<ConnectionEventArgs> ConnectionParametersUpdated;

        /// <summary>
        /// Event raised once connection state changes.
        /// </summary>
        event EventHandler<ConnectionEventArgs> ConnectionUpdated;

        /// <summary>
        /// Returns list of all connections.
        /// </summary>
        /// <returns>list of connections</returns>
        Collection<IConnection> GetAllConnections();

        /// <summary>
        /// Returns DTL connection required for service session
        /// </summary>
        /// <returns>new DTL connection instance</returns>
        [CLSCompliant(false)]
        DtlConnection CreateDtlConnection();

        /// <summary>
        /// Attaches DTL connection to already existing connection
        /// </summary>
        /// <param name="connnection">DTL connection instance</param>
        /// <param name="connectionId">connection id</param>
        /// <param name="pairedToServiceAdapter">whether connection is to service adapter</param>
        [CLSCompliant(false)]
        void AttachDtlConnection(DtlConnection connnection, string connectionId, ref bool pairedToServiceAdapter);

        /// <summary>
        /// Attaches DTL connection to service adapter connection
        /// </summary>
        /// <param name="connection">DTL connection instance</param>
        [CLSCompliant(false)]
        void AttachServiceAdapterConnection(DtlConnection connection);

        /// <summary>
        /// Refreshes existing connection
        /// </summary>
        /// <param name="connection">connection to refresh</param>
        void RefreshConnection(IConnection connection);
    }
}
