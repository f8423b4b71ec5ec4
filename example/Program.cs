namespace Example
{
    using System;
    using System.Threading;
    using Fuse;
    using Nokia.CareSuite.Connectivity;

    /// <summary>
    /// The connectivity component used as its caller would, with the Fuse stand-in playing the phones
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the steps
        /// </summary>
        public static void Main()
        {
            // 1. Links and a phone already there before the start; the CU-4 link is not listed.
            string usb = Phones.PlugIn("USB link", "BUS_NAME:USB SPEED:HIGH", "none");
            string adapter = Phones.PlugIn("CU-4 service adapter", "BUS_NAME:USB SPEED:FULL", "none");
            Phones.SetPhone(usb, true);
            Phones.Identify(usb, "RM-100", "Phone 100", "0600100");

            using (FuseConnectivity connectivity = new FuseConnectivity())
            {
                connectivity.ConnectionAdded += (sender, args) => Print("ConnectionAdded", args);
                connectivity.ConnectionRemoved += (sender, args) => Print("ConnectionRemoved", args);
                connectivity.ConnectionParametersUpdated += (sender, args) => Print("ConnectionParametersUpdated", args);
                connectivity.ConnectionUpdated += (sender, args) => Print("ConnectionUpdated", args);
                List(connectivity, "1. started");
                IConnection first = connectivity.GetAllConnections()[0];

                // 2. A second link, renamed, with a phone identified without a model name.
                string lan = Phones.PlugIn("LAN link", "SPEED:100 bus_name:ETHERNET", "127.0.0.1");
                Phones.Rename(lan, "LAN link renamed");
                Phones.SetPhone(lan, true);
                Phones.Identify(lan, "RM-200", null, "0600200");
                List(connectivity, "2. second link");
                IConnection second = connectivity.GetAllConnections()[1];

                // 3. A refresh answers on a pool thread.
                using (ManualResetEvent refreshed = new ManualResetEvent(false))
                {
                    EventHandler<ConnectionEventArgs> handler = (sender, args) => refreshed.Set();
                    connectivity.ConnectionUpdated += handler;
                    connectivity.RefreshConnection(first);
                    refreshed.WaitOne(5000);
                    connectivity.ConnectionUpdated -= handler;
                }

                List(connectivity, "3. refreshed");

                // 4. DTL connections, the first link paired with the service adapter.
                Phones.Pair(usb);
                bool paired = false;
                connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), first.ConnectionId, ref paired);
                Console.WriteLine("attached to {0}: pairedToServiceAdapter {1}", first.ConnectionName, paired);
                connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), second.ConnectionId, ref paired);
                Console.WriteLine("attached to {0}: pairedToServiceAdapter {1}", second.ConnectionName, paired);
                DtlConnection service = connectivity.CreateDtlConnection();
                connectivity.AttachServiceAdapterConnection(service);
                Console.WriteLine("service adapter configuration: {0}", service.GetConfiguration());

                // 5. The paired link with no CU-4 link known.
                Phones.TakeOut(adapter);
                try
                {
                    connectivity.AttachDtlConnection(connectivity.CreateDtlConnection(), first.ConnectionId, ref paired);
                }
                catch (SystemException exception)
                {
                    Console.WriteLine("attach failed: {0}", exception.Message);
                }

                // 6. The second link taken out, then Dispose at the end of the using block.
                Phones.TakeOut(lan);
                List(connectivity, "6. second link taken out");
            }

            Console.WriteLine("disposed");
        }

        /// <summary>
        /// Prints an event
        /// </summary>
        /// <param name="name">the event's name</param>
        /// <param name="args">its arguments</param>
        private static void Print(string name, ConnectionEventArgs args)
        {
            Console.WriteLine("  event {0}: {1}", name, args.Connection == null ? "(none)" : args.Connection.ConnectionName);
        }

        /// <summary>
        /// Prints every connection
        /// </summary>
        /// <param name="connectivity">the connectivity component</param>
        /// <param name="step">the step that ends</param>
        private static void List(IConnectivity connectivity, string step)
        {
            Console.WriteLine("{0}:", step);
            foreach (IConnection connection in connectivity.GetAllConnections())
            {
                Console.WriteLine(
                    "  {0} | media {1} | type {2} | model {3} | id {4} | connected {5} | identified {6}",
                    connection.ConnectionName,
                    ((IMediaTypeProvider)connection).MediaType,
                    connection.ProductType,
                    connection.ProductName,
                    connection.ProductId,
                    connection.ProductConnected,
                    connection.ProductIdentified);
            }
        }
    }
}
