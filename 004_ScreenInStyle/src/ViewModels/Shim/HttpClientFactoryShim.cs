using System.Net.Http;

namespace ScreenInStyle.ViewModels.Shim
{
    /// <summary>
    /// One shared HttpClient for every name, so connections are reused.
    /// </summary>
    public class HttpClientFactoryShim : IHttpClientFactory
    {
        private static readonly HttpClient client = new HttpClient();

        public HttpClient CreateClient(string name) => client;
    }
}
