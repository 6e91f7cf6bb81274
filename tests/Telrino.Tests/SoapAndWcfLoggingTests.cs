/*
 * Checks SOAP and WCF client logging against a local HttpListener endpoint that records each
 * request body and answers every request with one fixed SOAP response. The SOAP case drives a
 * SoapHttpClientProtocol proxy whose method carries a TraceExtension attribute and a security
 * header. It writes a partner key file under the install, then verifies the signature found in the
 * sent header and the rows the tenant's logger wrote. The WCF case adds WCFClientLogger as an
 * endpoint behavior and reads back the single logged request and reply.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Telrino.Classes.Logger;
using Telrino.Configuration;
using Xunit;

namespace Telrino.Tests
{
    [Collection(SampleInstall.Collection)]
    public class SoapAndWcfLoggingTests
    {
        private const string Ns = "http://PitneyBowes.com/";
        /// <summary>An endpoint on 127.0.0.1 that keeps each request's body and answers with one SOAP body.</summary>
        private sealed class Endpoint : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
            public readonly string Url;

            public Endpoint(string body)
            {
                // FreePort returns a loopback port that was free a moment ago, and the listener
                // prefix is built on it.
                Url = "http://127.0.0.1:" + TenantLoggingTests.FreePort() + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serve runs on a pool thread until the listener stops; the body is wrapped in a
                // SOAP envelope once, and the same bytes answer every request.
                Task.Run(() => Serve("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + body + "</soap:Body></soap:Envelope>"));
            }

            private async Task Serve(string response)
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener in Dispose makes the pending GetContextAsync fail,
                    // which ends the loop.
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // The body is read in full before the response is written, so Requests holds
                    // the requests in arrival order.
                    using (var reader = new StreamReader(context.Request.InputStream))
                        Requests.Add(reader.ReadToEnd());
                    byte[] bytes = Encoding.UTF8.GetBytes(response);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Waits up to ten seconds for the next recorded request and returns null if none
            /// arrives, so a missing call fails an assertion instead of blocking the test.
            /// </summary>
            public string Next() => Requests.TryTake(out string request, 10000) ? request : null;

            public void Dispose() => listener.Close();
        }

        [XmlRoot(Namespace = Ns)]
        public class SecuritySoapHeader : SoapHeader
        {
            /// <summary>
            /// Signature starts empty; XmlRoot puts these header fields in the service namespace.
            /// </summary>
            public string Signature = "", PartnerID, PartnerUserID;
        }

        [AttributeUsage(AttributeTargets.Method)]
        public class TraceAttribute : SoapExtensionAttribute
        {
            /// <summary>
            /// Attaching TraceExtension this way runs it around each method that carries the
            /// attribute; Priority is only stored.
            /// </summary>
            public override Type ExtensionType => typeof(TraceExtension);
            public override int Priority { get; set; }
        }

        [WebServiceBinding(Namespace = Ns)]
        public class RatingProxy : SoapHttpClientProtocol, ISoapLogger
        {
            public SecuritySoapHeader Security;
            public TelrinoLog Logger { get; set; }
            public string Description { get; set; }
            public LogLevel LogLevel { get; set; }

            /// <summary>
            /// SoapHeader("Security") sends the Security field as a header, and no header is sent
            /// while the field is null.
            /// </summary>
            [Trace, SoapHeader("Security"), SoapDocumentMethod(Ns + "GetRate", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string GetRate(string zip) => (string)Invoke("GetRate", new object[] { zip })[0];
        }

        [Fact]
        public void ASoapProxysRequestIsSignedWithThePartnersKeyAndLoggedWithItsResponse()
        {
            // A fresh 1024-bit key pair is written as partner P1's key file; only its public half
            // is used later to check the signature.
            var rsa = new RSACryptoServiceProvider(1024);
            RSAParameters key = rsa.ExportParameters(true);
            string keys = Path.Combine(Install.Instance.ProductInfo.InstallPath, "Shipment Server", "Web Site", "Services", "Key Files");
            Directory.CreateDirectory(keys);
            // The file holds two ints of 1, then each RSA parameter as a length followed by its
            // bytes, in the order Modulus, Exponent, D, DP, DQ, InverseQ, P, Q.
            using (var writer = new BinaryWriter(File.Create(Path.Combine(keys, "P1.key"))))
            {
                writer.Write(1);
                writer.Write(1);
                foreach (byte[] part in new[] { key.Modulus, key.Exponent, key.D, key.DP, key.DQ, key.InverseQ, key.P, key.Q })
                {
                    writer.Write(part.Length);
                    writer.Write(part);
                }
            }
            // Mono keeps the key pair MessageSigner generates with CspParameters in its machine key store.
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ".mono", "keypairs");
            // The files already in the store are noted so that the finally block deletes only
            // those this test adds.
            string[] stored = Directory.Exists(store) ? Directory.GetFiles(store) : new string[0];

            TenantContext tenant = TenantLoggingTests.NewTenant(LogLevel.Debug);
            try
            {
                using (var endpoint = new Endpoint("<GetRateResponse xmlns=\"" + Ns + "\"><GetRateResult>9.99</GetRateResult></GetRateResponse>"))
                {
                    var proxy = new RatingProxy { Url = endpoint.Url, Timeout = 10000, Logger = tenant.Logger, Description = "Rate", LogLevel = LogLevel.Info,
                        Security = new SecuritySoapHeader { PartnerID = "P1", PartnerUserID = "U1" } };
                    // There are three calls: signed as P1, sent with no header, and as P2, which
                    // has no key file and must fail with "Failed to access key file".
                    Assert.Equal("9.99", proxy.GetRate("12345"));
                    proxy.Security = null;
                    Assert.Equal("9.99", proxy.GetRate("54321"));
                    proxy.Security = new SecuritySoapHeader { PartnerID = "P2", PartnerUserID = "U1" };
                    Exception error = Assert.ThrowsAny<Exception>(() => proxy.GetRate("11111"));
                    Assert.Contains("Failed to access key file", error.ToString());

                    var signed = new XmlDocument();
                    signed.LoadXml(endpoint.Next());
                    var ns = new XmlNamespaceManager(signed.NameTable);
                    ns.AddNamespace("p", Ns);
                    ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                    // The signed data is PartnerID, then PartnerUserID, then the inner XML of the
                    // SOAP body; verification below encodes it as UTF-16 and hashes it with SHA1.
                    string data = signed.SelectSingleNode("//p:PartnerID", ns).InnerText + signed.SelectSingleNode("//p:PartnerUserID", ns).InnerText
                        + signed.SelectSingleNode("//soap:Body", ns).InnerXml;
                    byte[] signature = Convert.FromBase64String(signed.SelectSingleNode("//p:Signature", ns).InnerText);
                    var partner = new RSACryptoServiceProvider();
                    partner.ImportParameters(new RSAParameters { Modulus = key.Modulus, Exponent = key.Exponent });
                    // Verifying with only the modulus and exponent shows the request was signed
                    // with the private key written to P1.key.
                    Assert.True(partner.VerifyData(Encoding.Unicode.GetBytes(data), new SHA1CryptoServiceProvider(), signature));
                    Assert.Contains("<zip>54321</zip>", endpoint.Next());

                    string cs = tenant.Database.ConnectionString;
                    var requests = StandIn.Sql(cs, "SELECT Description, Level, Request, Response FROM [Log Requests] ORDER BY ID");
                    // The two successful calls give exactly two Log Requests rows, described
                    // "Rate" at level Info; the failed P2 call adds none.
                    Assert.Equal(new[] { "Rate Info", "Rate Info" }, requests.Select(r => r[0] + " " + r[1]));
                    // The first row's request must equal the signed envelope exactly as the
                    // endpoint received it.
                    Assert.Equal(signed.OuterXml, requests[0][2]);
                    Assert.Contains("<zip>54321</zip>", (string)requests[1][2]);
                    Assert.All(requests, r => Assert.Contains("<GetRateResult>9.99</GetRateResult>", (string)r[3]));
                    // Because the tenant logs at Debug, each call also writes a Debug event whose
                    // content is the endpoint URL.
                    Assert.Equal(new[] { "SOAP Request (GetRate) " + endpoint.Url, "SOAP Request (GetRate) " + endpoint.Url },
                        StandIn.Sql(cs, "SELECT Description, Content FROM [Log Events] WHERE Level = 'Debug'").Select(r => r[0] + " " + r[1]));
                }
            }
            finally
            {
                // The key pairs this test added to Mono's store are removed even when an assertion
                // fails.
                foreach (string file in Directory.Exists(store) ? Directory.GetFiles(store).Except(stored) : new string[0])
                    File.Delete(file);
            }
        }

        [ServiceContract(Namespace = "http://tempuri.org/")]
        public interface IRating
        {
            [OperationContract]
            string GetRate(string zip);
        }

        [Fact]
        public void AWcfClientsRequestAndReplyAreLoggedThroughItsLogger()
        {
            // At tenant level Info, the logger's Info request passes.
            TenantContext tenant = TenantLoggingTests.NewTenant(LogLevel.Info);
            using (var endpoint = new Endpoint("<GetRateResponse xmlns=\"http://tempuri.org/\"><GetRateResult>7.50</GetRateResult></GetRateResponse>"))
            {
                var binding = new BasicHttpBinding { SendTimeout = TimeSpan.FromSeconds(10), OpenTimeout = TimeSpan.FromSeconds(10) };
                var factory = new ChannelFactory<IRating>(binding, new EndpointAddress(endpoint.Url));
                // The behavior is added before CreateChannel, so the channel it creates carries
                // the logger.
                factory.Endpoint.Behaviors.Add(new WCFClientLogger(tenant.Logger, "WCF rate", LogLevel.Info));
                try
                {
                    Assert.Equal("7.50", factory.CreateChannel().GetRate("12345"));
                }
                finally
                {
                    // Abort shuts the factory down without a graceful close, whether the call
                    // succeeded or threw.
                    factory.Abort();
                }
                Assert.Contains("12345", endpoint.Next());
            }

            // Single requires exactly one row: described "WCF rate" at Info, with the zip in its
            // request and the result in its response.
            var logged = StandIn.Sql(tenant.Database.ConnectionString, "SELECT Description, Level, Request, Response FROM [Log Requests]").Single();
            Assert.Equal(new object[] { "WCF rate", "Info" }, logged.Take(2));
            Assert.Contains("<zip>12345</zip>", (string)logged[2]);
            Assert.Contains("<GetRateResult>7.50</GetRateResult>", (string)logged[3]);
        }
    }
}
