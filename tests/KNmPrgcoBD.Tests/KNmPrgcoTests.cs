using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmPrgcoBD;
using Xunit;

namespace KNmPrgcoBD.Tests
{
    public class KNmPrgcoTests
    {
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrServerError()
        {
            int port = FreePort();
            ServiceHost host = AppServer.Program.Host(port);
            try
            {
                KNmPrgco client = new KNmPrgco();
                client.Set_Appserver("localhost", port.ToString());
                object dataOut;
                string error;

                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);

                Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Usuario no informado", error);
                client.Dispose();
            }
            finally
            {
                host.Close();
            }
        }
    }
}
