// Stand-in for the application server that KNmPrgco forwards its calls to. It hosts ProgramService
// on net.tcp at localhost, the port from its first argument, until Enter is pressed.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmPrgcoBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Host(int.Parse(args[0]), typeof(ProgramService));
            Console.WriteLine("Application server listening on " + host.Description.Endpoints[0].Address.Uri + "; Enter stops it.");
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Host(int port, Type service)
        {
            ServiceHost host = new ServiceHost(service, new Uri("net.tcp://localhost:" + port + "/"));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IProgramService), new NetTcpBinding(SecurityMode.None), "IProgramService");
            KnownTypesBehavior.Apply(endpoint);
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }
    }
}
