/*
 * A single shared instance that posts JSON to an HTTP endpoint and decodes the JSON reply. It
 * blocks on each call and throws on a status that isn't a success.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Telmeria.WS {
    public class SessionLessRequestFactory
    {
        public static readonly SessionLessRequestFactory Instance = new SessionLessRequestFactory();

        private readonly HttpClient _client = new HttpClient();

        private SessionLessRequestFactory()
        {
        }

        public T Request<T>(string dispatcher, string method, object parameters)
        {
            var content = new StringContent(JsonSerializer.Serialize(parameters), Encoding.UTF8, "application/json");
            var response = _client.PostAsync(dispatcher + method, content).Result;
            response.EnsureSuccessStatusCode();
            return JsonSerializer.Deserialize<T>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
