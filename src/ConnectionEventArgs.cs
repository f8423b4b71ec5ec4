namespace Nokia.CareSuite.Connectivity
{
    using System;

    /// <summary>
    /// Event arguments telling of a connection
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionEventArgs"/> class.
        /// </summary>
        /// <param name="connection">connection the event tells of, may be null</param>
        public ConnectionEventArgs(IConnection connection)
        {
            this.Connection = connection;
        }

        /// <summary>
        /// Gets the connection the event tells of
        /// </summary>
        public IConnection Connection { get; private set; }
    }
}
