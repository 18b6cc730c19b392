// Stand-in for the servers the app talks to: one loopback web program that does their work for real,
// storing what it is sent and answering with what it stores. It serves HTTPS on 127.0.0.1 with the
// certificate that make-cert.sh makes and trusts.
//   dotnet run --project stubs/Services -- [--port N] [--images DIR]
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PSExpress.Services
{
    public static class StandInServices
    {
        public static void Main(string[] args)
        {
            int port = args.Contains("--port") ? int.Parse(args[Array.IndexOf(args, "--port") + 1]) : 5443;
            string images = args.Contains("--images") ? args[Array.IndexOf(args, "--images") + 1] : null;
            WebApplication app = Start(port, images);
            Console.WriteLine("Stand-in services on " + app.Urls.First());
            app.WaitForShutdownAsync().Wait();
        }

        /// <summary>Starts the services on a loopback port (0: a free one); app.Urls names it. The Oz service
        /// is filled from the images folder when one is given (one subfolder per album).</summary>
        public static WebApplication Start(int port, string images = null)
        {
            string certificates = Environment.GetEnvironmentVariable("PSEXPRESS_CERT_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".psexpress-cert");
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certificates, "loopback.crt"), Path.Combine(certificates, "loopback.key"));

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(System.Net.IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
            WebApplication app = builder.Build();
            Tracking.Map(app);
            Mbox.Map(app);
            Graph.Map(app);
            Ims.Map(app);
            Oz.Map(app, images);
            app.StartAsync().Wait();
            return app;
        }
    }
}
