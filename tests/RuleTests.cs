namespace Tests
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using Fuse;
    using Nokia.CareSuite.Connectivity;
    using Xunit;

    /// <summary>
    /// The rules and error paths that the jobs rest on, on the Fuse stand-in
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleTests"/> class, with the stand-in cleared.
        /// </summary>
        public RuleTests()
        {
            Phones.Clear();
        }

        /// <summary>
        /// The media type is the first BUS_NAME item, matched without case, or empty with none
        /// </summary>
        /// <param name="configuration">the link's configuration</param>
        /// <param name="mediaType">the media type expected</param>
        [Theory]
        [InlineData("SPEED:HIGH bus_name:SERIAL", "SERIAL")]
        [InlineData("BUS_NAME:USB BUS_NAME:BT", "USB")]
        [InlineData("SPEED:HIGH", "")]
        public void MediaTypeIsTheFirstBusNameItem(string configuration, string mediaType)
        {
            Phones.PlugIn("USB 1", configuration, string.Empty);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                Assert.Equal(mediaType, ((IMediaTypeProvider)connectivity.GetAllConnections()[0]).MediaType);
            }
        }

        /// <summary>
        /// Model name and product id are taken only with a product type, each when its bit is set,
        /// alike when read again and when an identification event tells them over earlier values
        /// </summary>
        /// <param name="type">the phone's type</param>
        /// <param name="model">the phone's model name</param>
        /// <param name="id">the phone's product id</param>
        /// <param name="expected">the three fields expected, joined by '|'</param>
        [Theory]
        [InlineData("RM-1", null, "0601", "RM-1||0601")]
        [InlineData("RM-1", "Model 1", null, "RM-1|Model 1|")]
        [InlineData(null, "Model 1", "0601", "||")]
        public void IdentityFieldsFollowTheMask(string type, string model, string id, string expected)
        {
            string read = Phones.PlugIn("USB 1", string.Empty, string.Empty);
            Phones.SetPhone(read, true);
            Phones.Identify(read, type, model, id);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                string told = Phones.PlugIn("USB 2", string.Empty, string.Empty);
                Phones.SetPhone(told, true);
                Phones.Identify(told, "RM-0", "Model 0", "0600");
                Phones.Identify(told, type, model, id);
                FuseConnectionInternal refreshed = (FuseConnectionInternal)connectivity.GetAllConnections()[0];
                refreshed.ProductType = refreshed.ProductName = refreshed.ProductId = "stale";
                JobTests.Refresh(connectivity, refreshed);
                Assert.Equal(2, connectivity.GetAllConnections().Count);
                foreach (IConnection connection in connectivity.GetAllConnections())
                {
                    Assert.Equal(expected.Split('|'), JobTests.Product(connection));
                    Assert.True(connection.ProductConnected);
                    Assert.True(connection.ProductIdentified);
                }
            }
        }

        /// <summary>
        /// A phone leaving sets the product fields to null, a refresh with no phone to empty strings
        /// </summary>
        [Fact]
        public void RefreshWithNoPhoneGivesEmptyFields()
        {
            string usb = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            Phones.SetPhone(usb, true);
            Phones.Identify(usb, "RM-1", "Model 1", "0601");
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                FuseConnectionInternal connection = (FuseConnectionInternal)connectivity.GetAllConnections()[0];
                Phones.SetPhone(usb, false);
                Assert.Equal(new string[3], JobTests.Product(connection));
                connection.ProductIdentified = true;
                JobTests.Refresh(connectivity, connection);
                Assert.Equal(new[] { string.Empty, string.Empty, string.Empty }, JobTests.Product(connection));
                Assert.False(connection.ProductIdentified);
                Assert.False(connection.ProductConnected);
            }
        }

        /// <summary>
        /// A link renamed to a CU-4 name becomes the service adapter, without a parameters event
        /// </summary>
        [Fact]
        public void LinkModifiedToCu4BecomesTheServiceAdapter()
        {
            string paired = Phones.PlugIn("USB 1", "BUS_NAME:USB", string.Empty);
            string adapter = Phones.PlugIn("adapter", "BUS_NAME:USB SPEED:FULL", string.Empty);
            Phones.Pair(paired);
            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                List<IConnection> updated = new List<IConnection>();
                connectivity.ConnectionParametersUpdated += (sender, args) => updated.Add(args.Connection);
                Phones.Rename(adapter, "CU-4 adapter");
                Assert.Empty(updated);
                bool isPaired = false;
                connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), paired, ref isPaired);
                Assert.True(isPaired);
                DtlConnection connection = connectivity.CreateDtlConnection();
                connectivity.AttachServiceAdapterConnection(connection);
                Assert.Equal("BUS_NAME:USB SPEED:FULL", connection.GetConfiguration());
            }
        }

        /// <summary>
        /// A handler that meets an error, a modified event for a link not listed, logs it and throws nothing
        /// </summary>
        [Fact]
        public void HandlerErrorIsLoggedAndNotThrown()
        {
            string adapter = Phones.PlugIn("CU-4 adapter", "BUS_NAME:USB", string.Empty);
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                using (FuseConnectivity connectivity = new FuseConnectivity())
                {
                    Phones.Rename(adapter, "adapter");
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("FuseConnectivity", log.ToString());
            Assert.Contains("NullReferenceException", log.ToString());
        }
    }
}
