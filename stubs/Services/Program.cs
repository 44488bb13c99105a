// Stand-in host for the outside services the code calls: the product's web services (WebServices.cs) and the
// licence services (Licence*.cs), on this machine, until the process is stopped (Ctrl+C).
// Usage: Services.exe DATAFOLDER [WEBSERVICE-ADDRESS], e.g. http://localhost:8733/ZenneliaWebservice.svc
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace Services
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Services.exe DATAFOLDER [WEBSERVICE-ADDRESS]");
                return 1;
            }

            var dataFolder = Path.GetFullPath(args[0]);
            var hosts = new List<ServiceHost>();
            if (args.Length > 1)
                hosts.AddRange(WebServices.Start(dataFolder, args[1]));
            hosts.AddRange(LicenceServices.Start(dataFolder));

            foreach (var host in hosts)
                foreach (var endpoint in host.Description.Endpoints)
                    Console.WriteLine(endpoint.Address);
            Console.WriteLine("ready");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            hosts.ForEach(h => h.Close());
            return 0;
        }
    }
}
