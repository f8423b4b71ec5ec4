namespace Nokia.CareSuite.Connectivity
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Fuse;
    using Nokia.CareSuite.Diagnostics;
    /// <summary>
    /// Connectivity specific connection implementation
    /// </summary>
    public class FuseConnectionInternal : IConnection, IMediaTypeProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FuseConnectionInternal"/> class.
        /// </summary>
        public FuseConnectionInternal()
        {
            this.ConnectionId = null;
            this.ConnectionName = null;
            this.MediaType = null;
            this.ProductType = null;
            this.ProductName = null;
            this.ProductId = null;
            this.ProductConnected = false;
            this.ProductIdentified = false;
            this.Information = string.Empty;
        }

        /// <summary>
        /// Gets or sets connection id
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets connection name
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets media type of a connection
        /// </summary>
        public string MediaType { get; set; }

        /// <summary>
        /// Gets or sets connected product type
        /// </summary>
        public string ProductType { get; set; }

        /// <summary>
        /// Gets or sets connected product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets connected product id
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether product has been identified.
        /// </summary>
        public bool ProductIdentified { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether product has been connected
        /// </summary>
        public bool ProductConnected { get; set; }

        /// <summary>
        /// Gets or sets connection information
        /// </summary>
        public string Information { get; set; }
    }

    /// <summary>
    /// Class for handling Phonet connections with Fuse
    /// </summary>
    public class FuseConnectivity : IConnectivity, IDisposable
    {
        /// <summary>
        /// List of connections
        /// </summary>
        private readonly Collection<FuseConnectionInternal> internalConnections;

        /// <summary>
        /// Fuse loader
        /// </summary>
        private FuseLoader fuseLoader;

        /// <summary>
        /// fuse detection instance
        /// </summary>
        private Detection fuseDetection;

        /// <summary>
        /// fuse detection's product presence object
        /// </summary>
        private ProductPresence fuseProductPresence;

        /// <summary>
        /// fusedetection's product identification object
        /// </summary>
        private ProductIdentification fuseProductIdentification;

        /// <summary>
        /// service connection reference used for backwards compatibility
        /// </summary>
        private DtlConnectionIdentifier serviceAdapterConnection;

        /// <summary>
        /// fuse connectin services instance
        /// </summary>
        private ConnectionServices connectionServices;

        /// <summary>
        /// Flag: Has Dispose already been called?
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FuseConnectivity"/> class
        /// </summary>
        public FuseConnectivity()
        {
            this.internalConnections = new Collection<FuseConnectionInternal>();
            this.isDisposed = false;
            this.fuseLoader = FuseLoaderFactory.CreateLoader();
            this.fuseDetection = this.fuseLoader.Detection;
            this.fuseProductPresence = this.fuseDetection.ProductPresence;
            this.fuseProductIdentification = this.fuseDetection.ProductIdentification;
            this.connectionServices = this.fuseLoader.ConnectionServices;
            this.connectionServices.ConnectionAdded += this.HandleConnectionServicesOnConnectionAdded;
            this.connectionServices.ConnectionRemoved += this.HandleConnectionServicesOnConnectionRemoved;
            this.connectionServices.ConnectionModified += this.HandleConnectionServicesOnConnectionModified;
            this.fuseProductPresence.ProductPresenceChanged += this.HandleFuseProductPresenceOnProductPresenceChanged;
            this.fuseProductIdentification.ProductIdentified += this.HandleProductIdentificationOnProductIdentified;
            this.UpdateConnectionsAndEvents();
        }

        /// <summary>
        /// Event raised once connection gets added.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionAdded;

        /// <summary>
        /// Event raised once connection gets removed.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionRemoved;

        /// <summary>
        /// Event raised once connection parameter are updated.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionParametersUpdated;

        /// <summary>
        /// Event raised once connection state changes.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionUpdated;

        /// <summary>
        /// Returns list of all connections.
        /// </summary>
        /// <returns>list of connections</returns>
        public Collection<IConnection> GetAllConnections()
        {
            Collection<IConnection> newList = new Collection<IConnection>();
            foreach (FuseConnectionInternal connection in this.internalConnections)
            {
                newList.Add(connection);
            }

            return newList;
        }

        /// <summary>
        /// Returns DTL connection required for service session
        /// </summary>
        /// <returns>new DTL connection instance</returns>
        [CLSCompliant(false)]
        public DtlConnection CreateDtlConnection()
        {
            return this.fuseLoader.CreateDtlConnection();
        }

        /// <summary>
        /// Attaches DTL connection to already existing connection
        /// </summary>
        /// <param name="connnection">DTL connection instance</param>
        /// <param name="connectionId">connection id</param>
        /// <param name="pairedToServiceAdapter">whether connection is to service adapter</param>
        [CLSCompliant(false)]
        public void AttachDtlConnection(DtlConnection connnection, string connectionId, ref bool pairedToServiceAdapter)
        {
            // The identifier is resolved from the id string on each call rather than kept per
            // connection.
            DtlConnectionIdentifier dtlConnection = this.connectionServices.GetConnectionIdentifier(connectionId);

            bool isServiceAdapter = false;

            try
            {
                // The paired adapter link is looked up on every call rather than taken from the
                // cached field, so a pairing made after startup is still seen here.
                DtlConnectionIdentifier serviceAdapterConnectionId = this.connectionServices.ConnectionManagement.GetServiceAdapterPairedConnection();

                // Links are matched by Guid, since the identifier objects handed back by separate
                // COM calls need not be the same reference.
                if (dtlConnection.Guid == serviceAdapterConnectionId.Guid)
                {
                    // A pairing match alone is not enough: the adapter link must also have been
                    // seen through the add, modify or enumeration handlers, or the attach fails
                    // with an exception.
                    if (this.serviceAdapterConnection != null)
                    {
                        isServiceAdapter = true;
                    }
                    else
                    {
                        throw new SystemException(FuseConnectivityErrors.ServiceAdapterWasNotFound);
                    }
                }
            }
            catch (COMException ex)
            {
                // Only this one COM error code is tolerated, and then the link is treated as not
                // paired; any other COM error propagates to the caller and nothing is attached.
                if (ex.ErrorCode != unchecked((int)0x8400F011))
                {
                    throw;
                }
            }

            // The attach happens after the pairing check so a failed check throws before the DTL
            // connection is bound.
            connnection.Attach(dtlConnection);
            // The ref flag is written only at the end, so if anything above throws, the caller's
            // value is left unchanged.
            pairedToServiceAdapter = isServiceAdapter;
        }

        /// <summary>
        /// Attaches DTL connection to service adapter connection
        /// </summary>
        /// <param name="connection">DTL connection instance</param>
        [CLSCompliant(false)]
        public void AttachServiceAdapterConnection(DtlConnection connection)
        {
            // Uses whatever adapter identifier the handlers last stored; it is null while no
            // adapter link is known.
            connection.Attach(this.serviceAdapterConnection);
        }

        /// <summary>
        /// Refreshes existing connection
        /// </summary>
        /// <param name="connection">connection to refresh</param>
        public void RefreshConnection(IConnection connection)
        {
            // The refresh runs on a pool thread, so the caller returns at once and the update
            // event is raised from that thread, not the caller's.
            ThreadPool.QueueUserWorkItem(
                conn =>
                {
                    // Connections from other IConnection implementations are ignored without
                    // error.
                    FuseConnectionInternal internalConnection = conn as FuseConnectionInternal;

                    if (internalConnection != null)
                    {
                        // The connection object itself is the lock. TryEnter means a refresh that
                        // arrives while another refresh of the same connection is running is
                        // dropped rather than queued.
                        if (Monitor.TryEnter(conn))
                        {
                            try
                            {
                                if (this.IsProductPresence(internalConnection.ConnectionId))
                                {
                                    this.UpdateConnectionProductType(internalConnection.ConnectionId);
                                }
                                else
                                {
                                    // With no product present, the product fields are cleared to
                                    // empty strings and marked unidentified, in contrast to the
                                    // presence handler, which sets them to null.
                                    internalConnection.ProductType = string.Empty;
                                    internalConnection.ProductName = string.Empty;
                                    internalConnection.ProductId = string.Empty;
                                    internalConnection.ProductIdentified = false;
                                }

                                // Listeners are told of the refresh whether or not a product was
                                // found.
                                this.OnConnectionUpdated(new ConnectionEventArgs(internalConnection));
                            }
                            catch (Exception exception)
                            {
                                // Errors are only logged, because an exception escaping a pool
                                // thread work item would end the process.
                                Tracer<FuseConnectivity>.WriteError(exception, "Unexpected error during refresh");
                            }
                            finally
                            {
                                // Exit runs only on the path where TryEnter succeeded, so the lock
                                // is never released without being held.
                                Monitor.Exit(conn);
                            }
                        }
                    }
                },
                connection);
        }

        /// <summary>
        /// Disposes the connectivity object
        /// </summary>
        public void Dispose()
        {
            // Only clean this if dispose was not already called
            if (!this.isDisposed)
            {
                // Event registrations are removed for every listed connection, as each was
                // registered when it was added, and this happens before the COM objects below are
                // released, since unregistering needs them still alive.
                foreach (FuseConnectionInternal connection in this.internalConnections)
                {
                    // need to unregister first
                    DtlConnectionIdentifier connectionIdentifier = this.connectionServices.GetConnectionIdentifier(connection.ConnectionId);
                    this.fuseProductPresence.UnregisterProductPresenceEvents(connectionIdentifier);
                    this.fuseProductIdentification.UnregisterProductIdentificationEvents(connectionIdentifier);
                }

                // The COM objects are released in roughly the reverse order of their dependence,
                // the services and identifiers before the detection and loader objects they come
                // from.
                ReleaseComObject(this.connectionServices);
                ReleaseComObject(this.serviceAdapterConnection);
                ReleaseComObject(this.fuseProductIdentification);
                ReleaseComObject(this.fuseProductPresence);
                ReleaseComObject(this.fuseDetection);
                ReleaseComObject(this.fuseLoader);

                this.fuseLoader = null;

                // Suppressing finalization is harmless here and keeps the usual dispose pattern.
                GC.SuppressFinalize(this);

                // Remember that we've already disposed of the object
                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Release the underlying COM object
        /// </summary>
        /// <param name="o">COM object to release</param>
        private static void ReleaseComObject(object o)
        {
            // Null and non-COM objects are skipped, so fields that were never set do not make
            // disposal throw.
            if (o != null && Marshal.IsComObject(o))
            {
                // This drops one runtime callable wrapper reference; the wrapper must not be used
                // after this point.
                Marshal.ReleaseComObject(o);
            }
        }

        /// <summary>
        /// Adds new connection to the list of connections and register to events
        /// </summary>
        /// <param name="dtlConnectionIdentifier">dtl connection identifier object</param>
        private void HandleConnectionServicesOnConnectionAdded(DtlConnectionIdentifier dtlConnectionIdentifier)
        {
            // Every handler that runs from connection-layer callbacks catches and logs all
            // exceptions, so a failure here never reaches the COM caller.
            try
            {
                // if device is CU-4 new connection shouldn't be added
                if (dtlConnectionIdentifier.FriendlyName.Contains("CU-4"))
                {
                    // remeber CU-4 connection
                    this.serviceAdapterConnection = dtlConnectionIdentifier;
                }
                else
                {
                    // if connection is new
                    if (this.GetInternalConnection(dtlConnectionIdentifier.Guid) == null)
                    {
                        this.CreateNewConnection(dtlConnectionIdentifier);
                    }

                    // read the product type when connection is added
                    if (this.IsProductPresence(dtlConnectionIdentifier.Guid))
                    {
                        this.UpdateConnectionProductType(dtlConnectionIdentifier.Guid);
                    }

                    // Registration happens on every add notification, including repeats for a
                    // known Guid.
                    this.RegisterToProductPresence(dtlConnectionIdentifier);
                    this.RegisterToProductIdentification(dtlConnectionIdentifier);

                    // The connection is looked up again by Guid so the event carries the entry now
                    // in the list, whether just created or already present.
                    ConnectionEventArgs args = new ConnectionEventArgs(this.GetInternalConnection(dtlConnectionIdentifier.Guid));

                    this.OnConnectionAdded(args);
                }
            }
            catch (Exception exception)
            {
                Tracer<FuseConnectivity>.WriteError(exception);
            }
        }

        /// <summary>
        /// Fires event for a new connection to parent classes
        /// </summary>
        /// <param name="args">event arguments</param>
        private void OnConnectionAdded(ConnectionEventArgs args)
        {
            // The delegate is copied to a local first so a listener unsubscribing on another
            // thread between the null check and the call cannot cause a null reference.
            EventHandler<ConnectionEventArgs> connectionAdded = this.ConnectionAdded;

            // check if there any subscribers on this event
            if (connectionAdded != null)
            {
                // Invokes the delegates.
                connectionAdded(this, args);
            }
        }

        /// <summary>
        /// Removes connection from the list of connections
        /// </summary>
        /// <param name="dtlConnectionIdentifier">dtl connection identifier object</param>
        private void HandleConnectionServicesOnConnectionRemoved(DtlConnectionIdentifier dtlConnectionIdentifier)
        {
            try
            {
                // if device is CU-4 serviceAdapterConnection shouldn't be null
                if (dtlConnectionIdentifier.FriendlyName.Contains("CU-4"))
                {
                    // forget CU-4 connection
                    this.serviceAdapterConnection = null;
                }
                else
                {
                    // The removed entry may be null when the Guid was not in the list, and the
                    // removed event is still raised with it.
                    FuseConnectionInternal removedConnection = this.RemoveConnection(dtlConnectionIdentifier);

                    ConnectionEventArgs args = new ConnectionEventArgs(removedConnection);

                    this.OnConnectionRemoved(args);
                }
            }
            catch (Exception exception)
            {
                Tracer<FuseConnectivity>.WriteError(exception);
            }
        }

        /// <summary>
        /// Fires event for a removed connection to parent classes
        /// </summary>
        /// <param name="args">event arguments</param>
        private void OnConnectionRemoved(ConnectionEventArgs args)
        {
            EventHandler<ConnectionEventArgs> connectionRemoved = this.ConnectionRemoved;

            // check if there any subscribers on this event
            if (connectionRemoved != null)
            {
                // Invokes the delegates.
                connectionRemoved(this, args);
            }
        }

        /// <summary>
        /// Changes name of the connection after connection modification
        /// </summary>
        /// <param name="dtlConnectionIdentifier">dtl connection identifier</param>
        private void HandleConnectionServicesOnConnectionModified(DtlConnectionIdentifier dtlConnectionIdentifier)
        {
            try
            {
                // A modified adapter link replaces the stored identifier so later attaches use the
                // fresh one.
                if (dtlConnectionIdentifier.FriendlyName.Contains("CU-4"))
                {
                    // get the new value
                    this.serviceAdapterConnection = dtlConnectionIdentifier;
                }
                else
                {
                    FuseConnectionInternal internalConnection = this.GetInternalConnection(dtlConnectionIdentifier.Guid);
                    // Only the name is refreshed on modification; media type and information keep
                    // the values read when the connection was created.
                    internalConnection.ConnectionName = dtlConnectionIdentifier.FriendlyName;
                    ConnectionEventArgs args = new ConnectionEventArgs(internalConnection);

                    this.OnConnectionParametersUpdated(args);
                }
            }
            catch (Exception exception)
            {
                Tracer<FuseConnectivity>.WriteError(exception);
            }
        }

        /// <summary>
        /// Handles fuse's product presence event
        /// </summary>
        /// <param name="dtlConnectionIdentifier">connection identifier reference</param>
        /// <param name="dtlProductPresenceState">presence state</param>
        private void HandleFuseProductPresenceOnProductPresenceChanged(
            DtlConnectionIdentifier dtlConnectionIdentifier, 
            EnumDtlProductPresenceState dtlProductPresenceState)
        {
            try
            {
                // connection isn't created for CU-4
                if (dtlConnectionIdentifier.FriendlyName.Contains("CU-4"))
                {
                    // no need to return any values
                    return;
                }

                // State is changed before the event is raised so listeners see the new presence
                // values.
                this.ChangeConnectionState(dtlConnectionIdentifier, dtlProductPresenceState);

                ConnectionEventArgs args = new ConnectionEventArgs(this.GetInternalConnection(dtlConnectionIdentifier.Guid));

                this.OnConnectionUpdated(args);
            }
            catch (Exception exception)
            {
                Tracer<FuseConnectivity>.WriteError(exception, "Unexpected error during presence event handling");
            }
        }

        /// <summary>
        /// Fires event for a updated connection to parent classes
        /// </summary>
        /// <param name="args">event arguments</param>
        private void OnConnectionUpdated(ConnectionEventArgs args)
        {
            EventHandler<ConnectionEventArgs> connectionUpdated = this.ConnectionUpdated;

            // check if there any subscribers on this event
            if (connectionUpdated != null)
            {
                // Invokes the delegates.
                connectionUpdated(this, args);
            }
        }

        /// <summary>
        /// Fires event for a updated connection parameters to parent classes
        /// </summary>
        /// <param name="args">event arguments</param>
        private void OnConnectionParametersUpdated(ConnectionEventArgs args)
        {
            EventHandler<ConnectionEventArgs> connectionParametersUpdated = this.ConnectionParametersUpdated;

            // check if there any subscribers on this event
            if (connectionParametersUpdated != null)
            {
                // Invokes the delegates.
                connectionParametersUpdated(this, args);
            }
        }

        /// <summary>
        /// Handles product identification events
        /// </summary>
        /// <param name="dtlConnectionIdentifier">connection identifier reference</param>
        /// <param name="productIdentificationFields">identification response object</param>
        private void HandleProductIdentificationOnProductIdentified(DtlConnectionIdentifier dtlConnectionIdentifier, ProductIdentity productIdentificationFields)
        {
            try
            {
                // Identification events are not filtered by name, so for a Guid not in the list
                // nothing is changed but the update event is still raised.
                this.ChangeConnectionIdentification(dtlConnectionIdentifier, productIdentificationFields);

                ConnectionEventArgs args = new ConnectionEventArgs(this.GetInternalConnection(dtlConnectionIdentifier.Guid));

                this.OnConnectionUpdated(args);
            }
            catch (Exception exception)
            {
                Tracer<FuseConnectivity>.WriteError(exception, "Unexpected error during identification event handling");
            }
        }

        /// <summary>
        /// Updates the identification of the product and connection
        /// </summary>
        /// <param name="dtlConnectionIdentifier">connection identifier reference</param>
        /// <param name="productIdentificationFields">identification response object</param>
        private void ChangeConnectionIdentification(DtlConnectionIdentifier dtlConnectionIdentifier, ProductIdentity productIdentificationFields)
        {
            FuseConnectionInternal connection = this.GetInternalConnection(dtlConnectionIdentifier.Guid);

            if (connection != null)
            {
                // Product type gates the other fields: model name and product id are stored only
                // when a product type was returned, otherwise all three become empty strings.
                if ((productIdentificationFields.AvailableIdentificationValues & (uint)EnumProductIdentification.PRODUCT_TYPE) > 0)
                {
                    connection.ProductType = productIdentificationFields.GetIdentityValue(EnumProductIdentification.PRODUCT_TYPE);

                    // Each field is taken only when its bit is set in the available values mask,
                    // for example a mask with the type and id bits but not the model bit gives a
                    // type, an id and an empty name.
                    if ((productIdentificationFields.AvailableIdentificationValues & (uint)EnumProductIdentification.MODEL_NAME) > 0)
                    {
                        connection.ProductName = productIdentificationFields.GetIdentityValue(EnumProductIdentification.MODEL_NAME);
                    }
                    else
                    {
                        connection.ProductName = string.Empty;
                    }

                    if ((productIdentificationFields.AvailableIdentificationValues & (uint)EnumProductIdentification.PRODUCT_ID) > 0)
                    {
                        connection.ProductId = productIdentificationFields.GetIdentityValue(EnumProductIdentification.PRODUCT_ID);
                    }
                    else
                    {
                        connection.ProductId = string.Empty;
                    }
                }
                else if (productIdentificationFields.AvailableIdentificationValues > 0)
                {
                    // has other fields
                    connection.ProductType = string.Empty;
                    connection.ProductName = string.Empty;
                    connection.ProductId = string.Empty;
                }
                else
                {
                    // no identification detected
                    connection.ProductType = string.Empty;
                    connection.ProductName = string.Empty;
                    connection.ProductId = string.Empty;
                }

                // The product counts as identified even when no fields came back, so listeners can
                // tell an empty answer apart from a pending one.
                connection.ProductIdentified = true;
            }
        }

        /// <summary>
        /// Changes connection state from connected to disconnected
        /// </summary>
        /// <param name="dtlConnectionIdentifier">connection identifier reference</param>
        /// <param name="dtlProductPresenceState">presence stte</param>
        private void ChangeConnectionState(DtlConnectionIdentifier dtlConnectionIdentifier, EnumDtlProductPresenceState dtlProductPresenceState)
        {
            FuseConnectionInternal connection = this.GetInternalConnection(dtlConnectionIdentifier.Guid);

            if (connection != null)
            {
                // Any state other than connected with product present counts as disconnected.
                if (dtlProductPresenceState == EnumDtlProductPresenceState.enumDtlProductPresenceStateConnectedProductPresent)
                {
                    connection.ProductConnected = true;
                }
                else
                {
                    connection.ProductConnected = false;
                    // On disconnect the product fields become null rather than empty, which
                    // differs from a refresh that finds no product.
                    connection.ProductType = null;
                    connection.ProductName = null;
                    connection.ProductId = null;
                }

                // Every presence change, including a reconnect, resets identification, so a fresh
                // identification result is needed before the product is treated as identified
                // again.
                connection.ProductIdentified = false;
            }
        }

        /// <summary>
        /// Removes connection from internal list of connections
        /// </summary>
        /// <param name="connectionIdentifier">connection identifier refernce</param>
        /// <returns> removed connection</returns>
        private FuseConnectionInternal RemoveConnection(DtlConnectionIdentifier connectionIdentifier)
        {
            FuseConnectionInternal connectionToRemove = null;

            // The loop stops right after removing the match; continuing to enumerate a collection
            // after changing it would throw.
            foreach (FuseConnectionInternal connection in this.internalConnections)
            {
                // Only the first entry with a matching Guid is removed.
                if (connection.ConnectionId == connectionIdentifier.Guid)
                {
                    connectionToRemove = connection;
                    this.internalConnections.Remove(connection);
                    break;
                }
            }

            return connectionToRemove;
        }

        /// <summary>
        /// Creates new connection from the information collected from Fuse
        /// </summary>
        /// <param name="connectionIdentifier">connection identifier refernce</param>
        private void CreateNewConnection(DtlConnectionIdentifier connectionIdentifier)
        {
            // The media type is read through a temporary DTL connection before the entry is built.
            string mediaType = this.GetMediaType(connectionIdentifier);

            FuseConnectionInternal internalConnection = new FuseConnectionInternal()
            {
                ConnectionId = connectionIdentifier.Guid,
                ConnectionName = connectionIdentifier.FriendlyName,
                MediaType = mediaType,
                ProductConnected = false,
                ProductIdentified = false,
                ProductType = string.Empty,
                ProductName = string.Empty,
                ProductId = string.Empty,
                Information = connectionIdentifier.IpInformation
            };

            this.internalConnections.Add(internalConnection);
        }

        /// <summary>
        /// Gets media type from connection identifier
        /// </summary>
        /// <param name="connectionIdentifier">connection identifier reference</param>
        /// <returns>media type in string</returns>
        private string GetMediaType(DtlConnectionIdentifier connectionIdentifier)
        {
            DtlConnection connection = this.CreateDtlConnection();
            string connectionConfiguration;
            try
            {
                connection.Attach(connectionIdentifier);
                connectionConfiguration = connection.GetConfiguration();
            }
            finally
            {
                // The temporary connection is released on every path, errors included.
                ReleaseComObject(connection);
            }

            // The configuration is read as space separated key:value items; the first item whose
            // key is BUS_NAME, compared without case, gives the media type. For example
            // "BUS_NAME:USB SPEED:HIGH" gives "USB".
            var items = connectionConfiguration.Split(' ');

            foreach (var item in items)
            {
                var keyValue = item.Split(':');

                if (keyValue[0].Equals("BUS_NAME", StringComparison.OrdinalIgnoreCase))
                {
                    return keyValue[1];
                }
            }

            // An empty string is returned when no BUS_NAME item is present.
            return string.Empty;
        }

        /// <summary>
        /// Returns connection from internal list of connection based on id
        /// </summary>
        /// <param name="id">connection id</param>
        /// <returns>internal connection if it's in the list, otherwisa null</returns>
        private FuseConnectionInternal GetInternalConnection(string id)
        {
            // The lookup is a linear scan by Guid string with ordinal equality, and the first
            // match wins.
            foreach (FuseConnectionInternal connection in this.internalConnections)
            {
                if (id == connection.ConnectionId)
                {
                    return connection;
                }
            }

            return null;
        }

        /// <summary>
        /// Updates list of connections and registers events
        /// </summary>
        private void UpdateConnectionsAndEvents()
        {
            // The identifier collection is indexed from 1 up to and including Count, as COM
            // collections are, not from 0.
            ConnectionIdentifiers connectionIdentifiers = this.connectionServices.ConnectionIdentifiers;

            for (int i = 1; i <= connectionIdentifiers.Count; i++)
            {
                DtlConnectionIdentifier connectionIdentifier = connectionIdentifiers[i];

                // if device is CU-4 new connection shouldn't be added
                if (connectionIdentifier.FriendlyName.Contains("CU-4"))
                {
                    // remeber CU-4 connection
                    this.serviceAdapterConnection = connectionIdentifier;
                }
                else
                {
                    // Here registration happens before the entry exists, unlike the add handler,
                    // and there is no duplicate check, so calling this again for known links would
                    // add second entries.
                    this.RegisterToProductPresence(connectionIdentifier);
                    this.RegisterToProductIdentification(connectionIdentifier);
                    this.CreateNewConnection(connectionIdentifier);

                    // read the product type when connection is added
                    if (this.IsProductPresence(connectionIdentifier.Guid))
                    {
                        this.UpdateConnectionProductType(connectionIdentifier.Guid);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the product is present
        /// </summary>
        /// <param name="connectionId">connection identifier</param>
        /// <returns>whether the product is present or not</returns>
        private bool IsProductPresence(string connectionId)
        {
            // Presence is read straight from the detection object rather than taken from event
            // state, so it also works before any event has arrived.
            DtlConnectionIdentifier connectionIdentifier = this.connectionServices.GetConnectionIdentifier(connectionId);
            FuseConnectionInternal connection = this.GetInternalConnection(connectionId);

            bool isPresence = false;

            // An unknown id reads as not present instead of throwing.
            if (connectionIdentifier != null)
            {
                EnumDtlProductPresenceState productPresence = this.fuseDetection.ProductPresence.ReadProductPresence(connectionIdentifier);

                // Check if the media is connected / disconnected
                if (productPresence == EnumDtlProductPresenceState.enumDtlProductPresenceStateConnectedProductPresent)
                {
                    isPresence = true;
                }
            }

            // As a side effect the stored connected flag is updated to match the result.
            if (connection != null)
            {
                connection.ProductConnected = isPresence;
            }

            return isPresence;
        }

        /// <summary>
        /// Updates the product type of a connection
        /// </summary>
        /// <param name="connectionId">connection identifier</param>
        private void UpdateConnectionProductType(string connectionId)
        {
            DtlConnectionIdentifier connectionIdentifier = this.connectionServices.GetConnectionIdentifier(connectionId);
            FuseConnectionInternal connection = this.GetInternalConnection(connectionId);

            if (connection != null)
            {
                try
                {
                    // The same three fields are asked for here as in the event registration, so a
                    // direct read and an event fill the connection alike.
                    var identification = this.fuseDetection.ProductIdentification.ReadProductIdentity(
                        connectionIdentifier,
                        (uint)EnumProductIdentification.MODEL_NAME | (uint)EnumProductIdentification.PRODUCT_TYPE | (uint)EnumProductIdentification.PRODUCT_ID);

                    if ((identification.AvailableIdentificationValues & (uint)EnumProductIdentification.PRODUCT_TYPE) > 0)
                    {
                        connection.ProductType = identification.GetIdentityValue(EnumProductIdentification.PRODUCT_TYPE);

                        if ((identification.AvailableIdentificationValues & (uint)EnumProductIdentification.MODEL_NAME) > 0)
                        {
                            connection.ProductName = identification.GetIdentityValue(EnumProductIdentification.MODEL_NAME);
                        }
                        else
                        {
                            connection.ProductName = string.Empty;
                        }

                        if ((identification.AvailableIdentificationValues & (uint)EnumProductIdentification.PRODUCT_ID) > 0)
                        {
                            connection.ProductId = identification.GetIdentityValue(EnumProductIdentification.PRODUCT_ID);
                        }
                        else
                        {
                            connection.ProductId = string.Empty;
                        }
                    }
                    else if (identification.AvailableIdentificationValues > 0)
                    {
                        // has other fields but not the ones we need
                        connection.ProductType = string.Empty;
                        connection.ProductName = string.Empty;
                        connection.ProductId = string.Empty;
                    }
                    else
                    {
                        // no identification detected
                        connection.ProductType = string.Empty;
                        connection.ProductName = string.Empty;
                        connection.ProductId = string.Empty;
                    }
                }
                catch (COMException)
                {
                    // no identification detected
                    connection.ProductType = string.Empty;
                    connection.ProductName = string.Empty;
                    connection.ProductId = string.Empty;
                }
                finally
                {
                    // Set in finally so the connection is marked identified on success and on a
                    // COM failure alike; any other exception still sets it before propagating.
                    connection.ProductIdentified = true;
                }
            }
        }

        /// <summary>
        /// register connection to product identification to events
        /// </summary>
        /// <param name="connectionIdentifier">fuse's connection identifier</param>
        private void RegisterToProductIdentification(DtlConnectionIdentifier connectionIdentifier)
        {
            // The field mask must match the one used for direct reads, or events would report
            // fewer fields than a refresh does.
            this.fuseProductIdentification.RegisterToProductIdentificationEvents(
                connectionIdentifier,
                (uint)EnumProductIdentification.MODEL_NAME | (uint)EnumProductIdentification.PRODUCT_TYPE | (uint)EnumProductIdentification.PRODUCT_ID);
        }

        /// <summary>
        /// register connection to presence events
        /// </summary>
        /// <param name="connectionIdentifier">fuse connection identifier</param>
        private void RegisterToProductPresence(DtlConnectionIdentifier connectionIdentifier)
        {
            this.fuseProductPresence.RegisterToProductPresenceEvents(connectionIdentifier);
        }
    }
}
