/*
 * Test helper that sends synchronous HTTP requests to a running service, serializing bodies to
 * JSON and adding a Token header. Ok and Fails check the ResponseCode and ResponseDesc of each
 * reply, Rows parses a JSON table carried inside ResponseDesc, and Jwt decodes a token's payload.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BradaBex.Tests
{
    // Calls the running service as its front end does: JSON bodies, the Token header of a log-in.
    public static class Api
    {
        /// <summary>
        /// Paths are appended directly, so a BRADABEX_URL value needs its trailing slash.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("BRADABEX_URL") ?? "http://127.0.0.1:8080/Service.svc/";
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };

        public static JsonNode Get(string path, string token = null) => Send(HttpMethod.Get, path, null, token);

        public static JsonNode Post(string path, object body, string token = null) => Send(HttpMethod.Post, path, body, token);

        static JsonNode Send(HttpMethod method, string path, object body, string token)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Add("Token", token);
            // Http.Send and .Result block, so each call waits up to the 120-second timeout.
            var response = Http.Send(request);
            string text = response.Content.ReadAsStringAsync().Result;
            // A non-2xx status throws with the body, so Ok and Fails only see replies that came
            // back as success.
            if (!response.IsSuccessStatusCode)
                throw new Exception($"{path}: HTTP {(int)response.StatusCode} {text}");
            // An empty body returns null, which Ok would then fail to index.
            return text.Length == 0 ? null : JsonNode.Parse(text);
        }

        public static JsonNode Ok(JsonNode reply)
        {
            Xunit.Assert.True((string)reply["ResponseCode"] == "1", (string)reply["ResponseDesc"]);
            return reply;
        }

        public static void Fails(JsonNode reply, string message)
        {
            // A refusal still arrives as HTTP success, with code "200" inside the body.
            Xunit.Assert.Equal("200", (string)reply["ResponseCode"]);
            Xunit.Assert.Contains(message, (string)reply["ResponseDesc"]);
        }

        // The rows of a reply whose ResponseDesc is a JSON table.
        public static JsonArray Rows(JsonNode reply) => JsonNode.Parse((string)Ok(reply)["ResponseDesc"]).AsArray();

        // The GeneralParameters body: its Paragm1 is a JSON object.
        public static object P(object values) => new { Paragm1 = JsonSerializer.Serialize(values) };

        /// <summary>
        /// Unique only within one day, as hours to milliseconds.
        /// </summary>
        public static string Suffix() => DateTime.Now.ToString("HHmmssfff");

        // The payload of a JWT the service signs its answers with.
        public static JsonNode Jwt(string jwt)
        {
            // Converts base64url to base64. A segment of length 10 pads to 12 with two '='
            // characters, and one of length 8 gets none.
            string part = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            return JsonNode.Parse(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=')));
        }
    }
}
