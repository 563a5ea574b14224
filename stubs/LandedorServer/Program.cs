// Stand-in for the program's server: hosts the REST API and web site over HTTPS on localhost
// with a self-signed certificate it makes at start and writes as a PEM file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LandedorServer
{
    public static class LandedorServerHost
    {
        /// <summary>
        /// Starts the server on url (any host is served as localhost; the port is taken from the
        /// url) and writes its certificate to pemPath (default: env SSL_CERT_FILE, else
        /// landedor-server.pem). Stop or dispose the returned app to stop it.
        /// </summary>
        public static WebApplication Start(string url = "https://localhost/", string pemPath = null)
        {
            var uri = new Uri(url);
            var baseUrl = Environment.GetEnvironmentVariable("LANDEDOR_BASE_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = uri.GetLeftPart(UriPartial.Authority);
            }
            baseUrl = baseUrl.TrimEnd('/') + "/";
            pemPath ??= Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? "landedor-server.pem";

            var cert = MakeCertificate();
            File.WriteAllText(pemPath, cert.ExportCertificatePem());

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(uri.Port, o => o.UseHttps(cert)));
            var app = builder.Build();
            var seedPath = Path.Combine(Path.GetDirectoryName(typeof(LandedorServerHost).Assembly.Location), "seed.json");
            var state = new State(File.ReadAllText(seedPath).Replace("{base}", baseUrl), baseUrl);
            state.LoadSessions(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(pemPath)), "landedor-sessions.json"));
            Api.Map(app, state);
            Web.Map(app, state);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Url from --urls (or --urls=URL), else env LANDEDOR_SERVER_URL, else https://localhost/;
        /// runs until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var i = Array.IndexOf(args, "--urls");
            var url = i >= 0 && i + 1 < args.Length ? args[i + 1]
                : args.FirstOrDefault(a => a.StartsWith("--urls="))?.Substring(7)
                ?? Environment.GetEnvironmentVariable("LANDEDOR_SERVER_URL") ?? "https://localhost/";
            var pem = Environment.GetEnvironmentVariable("SSL_CERT_FILE") ?? "landedor-server.pem";
            var app = LandedorServerHost.Start(url, pem);
            Console.WriteLine($"Landedor server on {url}, certificate in {pem}");
            app.WaitForShutdown();
        }
    }
}
