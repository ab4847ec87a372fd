// Stand-in for the passport (CAS-style sign-in) and platform services, used only for running
// and testing the library here. It is not the real service.
using System;
using System.IO;
using System.Threading;

namespace Stubs.Passport
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Passport.exe PORT [dataFile]");
                return 2;
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "passport-data.json");
            using (var server = new PassportServer(port, dataFile))
            {
                server.Start();
                Console.WriteLine("passport stand-in listening on " + server.BaseUrl);
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.WaitOne();
            }
            return 0;
        }
    }
}
