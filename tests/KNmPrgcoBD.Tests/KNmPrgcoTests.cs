/*
 * Runs KNmPrgco against ProgramService hosted in the same process over net.tcp, checking what the
 * forwarded calls return, how DBNull inputs and server faults come back, and how the client reacts
 * to a dropped link or a timeout. The constructor picks a free port, hosts the service there,
 * points the client at it and signs in. DropLink replaces the host on that port, which breaks the
 * client's session. The service field picks the type that each new host runs, so a test can swap
 * in SlowProgramService, whose updates and SQL answer after the one-second limit that
 * ConnectWithShortTimeout sets. Records and the sign-in count are static in ProgramService, so
 * they outlive hosts and span tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmPrgcoBD.ServiceReference;
using Xunit;

namespace KNmPrgcoBD.Tests
{
    /// <summary>
    /// Each test hosts the application server's stand-in on its own loopback port and signs a
    /// KNmPrgco in to it as "ana", as the desktop client would.
    /// </summary>
    public class KNmPrgcoTests : IDisposable
    {
        private readonly int port;
        private readonly string provider;
        private ServiceHost host;
        /// <summary>
        /// Every Host call in DropLink uses this type, so a test that assigns it before DropLink
        /// gets a server running that type.
        /// </summary>
        private Type service = typeof(ProgramService);
        private readonly KNmPrgco client = new KNmPrgco();

        public KNmPrgcoTests()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped at once so the
            // service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The port in the name keeps providers apart, because the records dictionary is static
            // and shared by every host in the process.
            provider = "Empleados" + port;
            host = Program.Host(port, service);
            client.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            // The result is ignored; this only gives the session a signed-in user, which later
            // calls echo back as "ana".
            client.ProgramLogin(new object[] { "ana" }, out dataOut, out error);
        }

        public void Dispose()
        {
            // Abort ends the host at once without waiting for open sessions; the client itself is
            // not disposed here.
            host.Abort();
        }

        private void ApplyRows(params object[] rows)
        {
            int errorCount;
            object ownerData = null;
            // The server returns null here, and the client is expected to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(provider, rows, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        private void DropLink()
        {
            // The client's session channel belongs to the aborted host, so its next call meets a
            // broken link; the new host starts with new sessions that have no user or company.
            host.Abort();
            host = Program.Host(port, service);
        }

        /// <summary>Opens a new channel, as the client does, whose calls time out after a second.</summary>
        private void ConnectWithShortTimeout()
        {
            client.Set_Appserver("localhost", port.ToString());
            // Reads KNmPrgco's private field com, the channel from ServiceWrapper; a channel built
            // by a ChannelFactory is an IContextChannel, which exposes OperationTimeout.
            IContextChannel channel = (IContextChannel)typeof(KNmPrgco).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrServerError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario no informado", error);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_ReturnsUpToCount()
        {
            ApplyRows("a", "b", "c");
            int recsOut;
            object parameters = new object[] { 1 };
            object ownerData = null;

            // A Count of -1 is negative, so the server skips Take and returns all three rows.
            Assert.Equal(new object[] { "a", "b", "c" }, client.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(3, recsOut);
            Assert.Equal(new object[] { "a", "b" }, client.AS_GetRecords(provider, 2, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderNamesAndParams_DescribeProvidersWithRecords()
        {
            ApplyRows("a", "b");
            object ownerData = null;

            // Contains rather than Equal, because other tests' providers may also be listed from
            // the shared dictionary.
            Assert.Contains(provider, ((string)client.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { provider, 2 }, client.AS_GetParams(provider, ref ownerData));
        }

        [Fact]
        public void DataAndRowRequests_AndExecute_ReachTheProvider()
        {
            ApplyRows("a", "b");
            object ownerData = null;
            object parameters = null;

            // The server puts the provider's record count first, 2, then appends the sent data: {
            // 2, "x" }.
            Assert.Equal(new object[] { 2, "x" }, client.AS_DataRequest(provider, new object[] { "x" }));
            // Only rows stored under the provider come back: "b" is stored, "z" is not.
            Assert.Equal(new object[] { "b" }, client.AS_RowRequest(provider, new object[] { "b", "z" }, 0, ref ownerData));
            client.AS_Execute(provider, "RECALCULAR", ref parameters, ref ownerData);
            Assert.Equal("RECALCULAR " + provider + ": 2", ownerData);
        }

        [Fact]
        public void CompanyAndProgramExits_AreSeenByGenericAndProgramPaths()
        {
            client.AsignaEmpresa(new object[] { "01" });
            client.ActualizarSalidas("NM001");
            object dataOut;

            Assert.Equal(1, client.Generic(new object[] { "q" }, out dataOut));
            // Generic returns the input length, 1, and appends user, company and exit program to
            // the input: { "q", "ana", "01", "NM001" }.
            Assert.Equal(new object[] { "q", "ana", "01", "NM001" }, dataOut);
            client.BuscarPathProgramaArreglo(new object[] { "NM002" }, "-p", "A", "ana", out dataOut);
            // Built as company "01" + "/" + "NM002" + ".exe " + "-p" + " " + "A" + "ana".
            Assert.Equal(new object[] { "01/NM002.exe -p Aana" }, dataOut);
            Assert.Equal(2, client.GenerarRMT(new object[] { "NM002", "2026" }));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            // Server and test share one machine, so a one-minute window either side is enough.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_RunsStatementOrReturnsError()
        {
            client.AsignaEmpresa(new object[] { "01" });
            object dataOut;
            string error;

            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", "ana", "01" }, dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            client.Dispose();

            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void AfterDroppedLink_GetRecordsAndSQL_ReconnectAndSignInAgain()
        {
            ApplyRows("a");
            // Logins is static and counts every earlier sign-in, so the test compares against this
            // baseline.
            int logins = ProgramService.Logins;
            DropLink();
            int recsOut;
            object parameters = null;
            object ownerData = null;

            Assert.Equal(new object[] { "a" }, client.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // Exactly one more sign-in: the client reconnected and signed in again before reading
            // the records.
            Assert.Equal(logins + 1, ProgramService.Logins);

            // Mono reports a dropped link as a timeout, after which a statement is not sent again.
            DropLink();
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(logins + 2, ProgramService.Logins);
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // "ana" is back because of the second sign-in; the company is null because the new
            // session never received AsignaEmpresa.
            Assert.Equal(new object[] { "SELECT 1", "ana", null }, dataOut);
        }

        [Fact]
        public void AfterTimeout_ApplyUpdatesAndSQL_ReportInactivityWithoutRepeating()
        {
            service = typeof(SlowProgramService);
            DropLink();
            ConnectWithShortTimeout();
            int errorCount;
            int recsOut;
            object parameters = null;
            object ownerData = null;
            object dataOut;
            string error;

            // The server stores the row and then sleeps 2 s, past the 1 s timeout, so the client
            // throws with the inactivity message.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.AS_ApplyUpdates(provider, new object[] { "a" }, 0, out errorCount, ref ownerData)).Message);
            // A single "a" shows the update reached the server once and was not sent again after
            // the timeout.
            Assert.Equal(new object[] { "a" }, client.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // The channel may have been reopened after the timeout, so the one-second limit is set
            // again before the slow SQL call.
            ConnectWithShortTimeout();
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
        }

        [Fact]
        public void AfterDroppedLink_Generic_ReportsInactivity()
        {
            DropLink();
            object dataOut;

            // Unlike AS_GetRecords after a dropped link, Generic reports inactivity instead of
            // reconnecting.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.Generic(new object[] { "q" }, out dataOut)).Message);
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            int recsOut;
            object parameters = null;
            object ownerData = null;

            // The provider is new for this port and holds no rows, so the server's FaultException
            // text arrives unchanged as the COMException message.
            COMException ex = Assert.Throws<COMException>(() => client.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("El proveedor " + provider + " no tiene registros", ex.Message);
        }

        [Fact]
        public void DBNullInputs_AreSentAsOneEmptyString()
        {
            ApplyRows("a");
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            object dataOut;

            client.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData);
            // The DBNull parameters reach the server as { "" }, which AS_GetRecords echoes into
            // OwnerData.
            Assert.Equal(new object[] { "" }, ownerData);
            // One stored record, then the "" that the DBNull became.
            Assert.Equal(new object[] { 1, "" }, client.AS_DataRequest(provider, DBNull.Value));
            client.Generic(DBNull.Value, out dataOut);
            // Input { "" }, then user "ana", no company and no exit program.
            Assert.Equal(new object[] { "", "ana", null, null }, dataOut);
        }
    }

    /// <summary>Does what the stand-in does with updates and SQL, then answers after the client's timeout.</summary>
    public class SlowProgramService : ProgramService, IProgramService
    {
        /// <summary>
        /// Because SlowProgramService lists IProgramService again, these explicit members take over
        /// these two operations, while the other operations still map to the inherited public
        /// methods.
        /// </summary>
        object IProgramService.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // By simple name this resolves to the inherited public method, not the explicit one,
            // so there is no recursion and the work is done before the delay.
            object result = AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            // Two seconds is longer than the one-second OperationTimeout, so the client gives up
            // while the update has already been stored.
            Thread.Sleep(2000);
            return result;
        }

        int IProgramService.EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            int result = EjecutarSQL(pDataIN, out pDataOUT, out pStError);
            Thread.Sleep(2000);
            return result;
        }
    }
}
