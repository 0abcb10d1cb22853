/*
 * Drives the local HTTPS server end to end. A static constructor starts one shared server bound to
 * a TestApp that records what reaches it, and each test sends requests through send and checks the
 * status, body or recorded value. All tests share s_app and s_server, so tests set the fields they
 * depend on before sending. xUnit runs the facts of one class one after another, which keeps these
 * writes from overlapping.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static AldeRex.SimpleLocalServer;

namespace AldeRex.Tests
{
    /// <summary>
    /// The local server over HTTPS on port 5200, with an app of the test's own in MainPage's place.
    /// </summary>
    public class LocalServerTests
    {
        /// <summary>
        /// The fields are public so tests can set the query the server hands out and read back what
        /// the server passed in.
        /// </summary>
        private class TestApp : IValdeFenApp
        {
            public string query;
            public string rfa;
            public List<ProductData> imported;
            public string getQueryData() { return query; }
            public void importRfa(string parameter) { rfa = parameter; }
            public void importJsonProperties(List<ProductData> productData) { imported = productData; }
            public string getPluginData() { return "{\"source\":{\"Software\":\"Revit\"}}"; }
        }

        private static readonly TestApp s_app = new TestApp();
        private static readonly SimpleLocalServer s_server = new SimpleLocalServer(s_app);
        private static readonly HttpClient s_client;

        static LocalServerTests()
        {
            // The server's certificate is self-signed.
            s_client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true });
            // The origin MainPage takes from the catalogue address in Resources/ValdeFen.cfg.
            s_server.origin = "http://localhost:8080";
            s_server.start();
        }

        /// <summary>
        /// The Origin header is added only when one is given; the facts that pass none are answered
        /// as plain clients without a browser origin.
        /// </summary>
        private static Task<HttpResponseMessage> send(HttpMethod method, string path, string body = null, string origin = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, "https://localhost:5200/" + path);
            if (body != null)
                request.Content = new StringContent(body);
            if (origin != null)
                request.Headers.Add("Origin", origin);
            return s_client.SendAsync(request);
        }

        [Fact]
        public async Task GetProductAnswersWithTheQuery()
        {
            // The answer follows getQueryData: text gives 200 with the text as the body, an empty
            // string gives 204, and null gives 400.
            s_app.query = "{\"basic_filters\":[]}";
            HttpResponseMessage response = await send(HttpMethod.Get, "product");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(s_app.query, await response.Content.ReadAsStringAsync());

            s_app.query = "";
            Assert.Equal(HttpStatusCode.NoContent, (await send(HttpMethod.Get, "product")).StatusCode);
            s_app.query = null;
            Assert.Equal(HttpStatusCode.BadRequest, (await send(HttpMethod.Get, "product")).StatusCode);
        }

        [Fact]
        public async Task PostProductImportsTheProduct()
        {
            await send(HttpMethod.Post, "product", "{\"Name\":\"Window 1\",\"Uuid\":\"42\"}");
            Assert.Equal("Window 1", Assert.Single(s_app.imported).Name);

            // A body that isn't a product still reaches importJsonProperties, as an empty list
            // that replaces the previous import.
            await send(HttpMethod.Post, "product", "no product");
            Assert.Empty(s_app.imported);
        }

        [Fact]
        public async Task OtherPathsAnswerWithThePluginData()
        {
            HttpResponseMessage response = await send(HttpMethod.Get, "context");
            Assert.Equal(s_app.getPluginData(), await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task OnlyTheCataloguePageIsAnsweredFromABrowser()
        {
            s_app.query = "{\"basic_filters\":[]}";
            // This is cleared first, so Assert.Null below shows that the foreign POST never
            // reached importJsonProperties, rather than seeing an earlier test's list.
            s_app.imported = null;
            HttpResponseMessage response = await send(HttpMethod.Get, "product", null, "https://foreign.example");
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Empty(await response.Content.ReadAsStringAsync());
            await send(HttpMethod.Post, "product", "{\"Name\":\"Window 1\"}", "https://foreign.example");
            Assert.Null(s_app.imported);

            // With the configured origin, the query comes back and that origin is echoed as the
            // only Access-Control-Allow-Origin value.
            response = await send(HttpMethod.Get, "product", null, s_server.origin);
            Assert.Equal(s_app.query, await response.Content.ReadAsStringAsync());
            Assert.Equal(new[] { s_server.origin }, response.Headers.GetValues("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void ImportSingleProductHandsTheAddressOn()
        {
            // No request is sent here; the call hands the address to importRfa unchanged.
            s_server.importSingleProduct("https://localhost/window.rfa");
            Assert.Equal("https://localhost/window.rfa", s_app.rfa);
        }
    }
}
