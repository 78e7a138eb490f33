using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DAEIOBoard
{
    /// <summary>
    /// The EIO Board server's web service, an ASMX service at
    /// {WebServiceAddress}/WebService/Service.asmx. Each method is called as a JSON post to
    /// .../Service.asmx/{Method}; the answer comes wrapped in {"d": ...}, and a failure on the
    /// server side comes as an error status with {"Message": ...}.
    /// </summary>
    public class DAServer
    {
        private const string ServicePath = "/WebService/Service.asmx/";

        private static readonly HttpClient client = new HttpClient();

        /// <summary>How far the server's clock is from UTC. Written at startup from DASettings and by each sync.</summary>
        public TimeSpan ServerTimeZoneOffset { get; set; }

        /// <summary>
        /// True when the service at the address answers. Throws when it cannot be reached, which
        /// the caller takes as disconnected (see IsConnectionLostException).
        /// </summary>
        public static bool TestConnection(string webServiceAddress)
        {
            return Call(webServiceAddress, "Ping", new JObject()).Value<bool>();
        }

        /// <summary>
        /// True when the server accepts the user name and password, false when it refuses them.
        /// Every caller passes updateSettings false; it is not used.
        /// </summary>
        public static bool TestAuthentication(string server, string userName, string password, bool updateSettings)
        {
            return Authenticate(server, userName, password).Type != JTokenType.Null;
        }

        /// <summary>
        /// True when the error means the server could not be reached at all (no network, refused
        /// connection, name not found, timeout), as opposed to an error the server answered with.
        /// </summary>
        public static bool IsConnectionLostException(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is AggregateException aggregate && aggregate.InnerExceptions.Count > 1)
                {
                    foreach (Exception inner in aggregate.InnerExceptions)
                    {
                        if (IsConnectionLostException(inner))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                if (e is SocketException || e is TimeoutException || e is TaskCanceledException)
                {
                    return true;
                }
                // A status code means the server did answer.
                if (e is HttpRequestException request && request.StatusCode == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The account and its organisation's settings, or a null token when the login is wrong.</summary>
        internal static JToken Authenticate(string server, string userName, string password)
        {
            return Call(server, "Authenticate", new JObject { ["userName"] = userName, ["password"] = password });
        }

        /// <summary>Calls one method of the service and returns the "d" part of its answer.</summary>
        internal static JToken Call(string server, string method, JObject arguments)
        {
            string address = (server ?? "").TrimEnd('/') + ServicePath + method;
            using (StringContent content = new StringContent(arguments.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = client.PostAsync(address, content).GetAwaiter().GetResult())
            {
                string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                JObject answer = null;
                try
                {
                    answer = Parse(text);
                }
                catch (JsonException)
                {
                }

                if (!response.IsSuccessStatusCode)
                {
                    string message = (string)answer?["Message"];
                    throw new HttpRequestException(
                        string.IsNullOrEmpty(message) ? "The server answered " + (int)response.StatusCode + " " + response.ReasonPhrase + " to " + method + "." : message,
                        null, response.StatusCode);
                }
                if (answer == null || !answer.ContainsKey("d"))
                {
                    throw new HttpRequestException("The server's answer to " + method + " is not a web service answer.", null, response.StatusCode);
                }
                return answer["d"];
            }
        }

        private static JObject Parse(string text)
        {
            // Dates stay as text until they are read into typed rows.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
