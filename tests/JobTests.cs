// The stand-in's links are process-wide, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Fuse;
    using Nokia.CareSuite.Connectivity;
    using Xunit;

    /// <summary>
    /// One test for each job of the library, on the Fuse stand-in
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JobTests"/> class, with the stand-in cleared.
        /// </summary>
        public JobTests()
        {
            Phones.Clear();
        }

        /// <summary>
        /// Gives a connection's product type, model name and product id
        /// </summary>
        /// <param name="connection">the connection</param>
        /// <returns>the three fields</returns>
        internal static string[] Product(IConnection connection)
        {
            return new[] { connection.ProductType, connection.ProductName, connection.ProductId };
        }

        /// <summary>
        /// Refreshes a connection and waits for its update, which must come from a pool thread
        /// </summary>
        /// <param name="connectivity">the connectivity component</param>
        /// <param name="connection">the connection</param>
        /// <returns>the updated connection</returns>
        internal static IConnection Refresh(FuseConnectivity connectivity, IConnection connection)
        {
            IConnection updated = null;
            bool onPoolThread = false;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                connectivity.ConnectionUpdated += (sender, args) =>
                {
                    updated = args.Connection;
                    onPoolThread = Thread.CurrentThread.IsThreadPoolThread;
                    done.Set();
                };
                connectivity.RefreshConnection(connection);
                Assert.True(done.Wait(5000));
            }

            Assert.True(onPoolThread);
            return updated;
        }

        /// <summary>
        /// The links already plugged in are listed with their phone, the CU-4 link is not
        /// </summary>
        [Fact]
        public void StartListsTheLinksAlreadyPluggedIn()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB SPEED:HIGH", "no ip");
            Phones.PlugIn("CU-4 adapter", "BUS_NAME:USB", string.Empty);
            Phones.SetPhone(usb, true);
            Phones.Identify(usb, "RM-1", "Model 1", "0601");
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                IConnection connection = Assert.Single(connectivity.GetAllConnections());
                Assert.Equal(usb, connection.ConnectionId);
                Assert.Equal("USB 1", connection.ConnectionName);
                Assert.Equal("USB", ((IMediaTypeProvider)connection).MediaType);
                Assert.Equal("no ip", connection.Information);
                Assert.Equal(new[] { "RM-1", "Model 1", "0601" }, Product(connection));
                Assert.True(connection.ProductConnected);
                Assert.True(connection.ProductIdentified);
            }
        }

        /// <summary>
        /// A link plugged in is listed and reported, a CU-4 link is neither
        /// </summary>
        [Fact]
        public void PluggedInLinkIsAddedAndReported()
        {
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                List<IConnection> added = new List<IConnection>();
                connectivity.ConnectionAdded += (sender, args) => added.Add(args.Connection);
                Phones.PlugIn("CU-4 adapter", "BUS_NAME:USB", string.Empty);
                string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
                Assert.Equal(usb, Assert.Single(added).ConnectionId);
                Assert.Same(added[0], Assert.Single(connectivity.GetAllConnections()));
            }
        }

        /// <summary>
        /// A link taken out is removed and reported; a CU-4 link taken out is forgotten
        /// </summary>
        [Fact]
        public void TakenOutLinkIsRemovedAndReported()
        {
            string paired = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            string usb = Phones.PlugIn("USB 2", "BUS_NAME:USB", string.Empty);
            string adapter = Phones.PlugIn("CU-4 adapter", "BUS_NAME:USB", string.Empty);
            Phones.Pair(paired);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                IConnection connection = connectivity.GetAllConnections()[1];
                List<IConnection> removed = new List<IConnection>();
                connectivity.ConnectionRemoved += (sender, args) => removed.Add(args.Connection);
                Phones.TakeOut(usb);
                Phones.TakeOut(adapter);
                Assert.Same(connection, Assert.Single(removed));
                Assert.Equal(paired, Assert.Single(connectivity.GetAllConnections()).ConnectionId);
                bool isPaired = false;
                Assert.Throws<SystemException>(() => connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), paired, ref isPaired));
            }
        }

        /// <summary>
        /// A modified link gets its new name and is reported
        /// </summary>
        [Fact]
        public void ModifiedLinkIsRenamedAndReported()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                List<IConnection> updated = new List<IConnection>();
                connectivity.ConnectionParametersUpdated += (sender, args) => updated.Add(args.Connection);
                Phones.Rename(usb, "USB renamed");
                Assert.Same(connectivity.GetAllConnections()[0], Assert.Single(updated));
                Assert.Equal("USB renamed", updated[0].ConnectionName);
            }
        }

        /// <summary>
        /// A phone put on and taken off sets the presence, and each change is reported
        /// </summary>
        [Fact]
        public void PhonePutOnAndTakenOffIsReported()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                IConnection connection = connectivity.GetAllConnections()[0];
                List<IConnection> updated = new List<IConnection>();
                connectivity.ConnectionUpdated += (sender, args) => updated.Add(args.Connection);
                Phones.SetPhone(usb, true);
                Assert.True(connection.ProductConnected);
                Phones.Identify(usb, "RM-1", "Model 1", "0601");
                Phones.SetPhone(usb, false);
                Assert.False(connection.ProductConnected);
                Assert.False(connection.ProductIdentified);
                Assert.Equal(new string[3], Product(connection));
                Assert.Equal(new[] { connection, connection, connection }, updated);
            }
        }

        /// <summary>
        /// An identified phone's fields are taken and reported
        /// </summary>
        [Fact]
        public void IdentifiedPhoneIsReported()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                Phones.SetPhone(usb, true);
                IConnection connection = connectivity.GetAllConnections()[0];
                Assert.False(connection.ProductIdentified);
                List<IConnection> updated = new List<IConnection>();
                connectivity.ConnectionUpdated += (sender, args) => updated.Add(args.Connection);
                Phones.Identify(usb, "RM-1", "Model 1", "0601");
                Assert.Same(connection, Assert.Single(updated));
                Assert.Equal(new[] { "RM-1", "Model 1", "0601" }, Product(connection));
                Assert.True(connection.ProductIdentified);
            }
        }

        /// <summary>
        /// A refresh reads the phone again on a pool thread and reports it
        /// </summary>
        [Fact]
        public void RefreshReadsThePhoneAgain()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            Phones.SetPhone(usb, true);
            Phones.Identify(usb, "RM-1", "Model 1", "0601");
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                FuseConnectionInternal connection = (FuseConnectionInternal)connectivity.GetAllConnections()[0];
                connection.ProductType = connection.ProductName = connection.ProductId = "stale";
                connection.ProductIdentified = false;
                Assert.Same(connection, Refresh(connectivity, connection));
                Assert.Equal(new[] { "RM-1", "Model 1", "0601" }, Product(connection));
                Assert.True(connection.ProductIdentified);
            }
        }

        /// <summary>
        /// DTL connections are attached to links, telling which one is paired with the service adapter
        /// </summary>
        [Fact]
        public void DtlConnectionIsAttachedWithThePairing()
        {
            string paired = Phones.PlugIn("USB 1", "BUS_NAME:USB SPEED:HIGH", string.Empty);
            string other = Phones.PlugIn("USB 2", "BUS_NAME:USB SPEED:FULL", string.Empty);
            Phones.Pair(paired);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                bool isPaired = true;
                SystemException error = Assert.Throws<SystemException>(() => connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), paired, ref isPaired));
                Assert.Equal("Service adapter was not paired when attaching service connection", error.Message);

                Phones.PlugIn("CU-4 adapter", "BUS_NAME:USB", string.Empty);
                isPaired = false;
                DtlConnection connection = connectivity.CreateDtlConnection();
                connectivity.AttachDtlConnection(connection, paired, ref isPaired);
                Assert.True(isPaired);
                Assert.Equal("BUS_NAME:USB SPEED:HIGH", connection.GetConfiguration());

                connection = connectivity.CreateDtlConnection();
                connectivity.AttachDtlConnection(connection, other, ref isPaired);
                Assert.False(isPaired);
                Assert.Equal("BUS_NAME:USB SPEED:FULL", connection.GetConfiguration());

                Phones.Pair(null);
                isPaired = true;
                connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), paired, ref isPaired);
                Assert.False(isPaired);
            }
        }

        /// <summary>
        /// The service adapter connection is attached to the CU-4 link
        /// </summary>
        [Fact]
        public void ServiceAdapterConnectionIsAttachedToTheCu4Link()
        {
            Phones.PlugIn("USB 1", "BUS_NAME:USB SPEED:HIGH", string.Empty);
            Phones.PlugIn("CU-4 adapter", "BUS_NAME:USB SPEED:FULL", string.Empty);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                DtlConnection connection = connectivity.CreateDtlConnection();
                connectivity.AttachServiceAdapterConnection(connection);
                Assert.Equal("BUS_NAME:USB SPEED:FULL", connection.GetConfiguration());
            }
        }

        /// <summary>
        /// After Dispose, a link with a phone delivers no more events
        /// </summary>
        [Fact]
        public void DisposeUnregistersTheLinksWithAPhone()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            Phones.SetPhone(usb, true);
            FuseConnectivity connectivity = new FuseConnectivity();
            List<IConnection> updated = new List<IConnection>();
            connectivity.ConnectionUpdated += (sender, args) => updated.Add(args.Connection);
            connectivity.Dispose();
            connectivity.Dispose();
            Phones.Identify(usb, "RM-1", "Model 1", "0601");
            Phones.SetPhone(usb, false);
            Assert.Empty(updated);
        }
    }
}
