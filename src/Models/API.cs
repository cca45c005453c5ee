/*
 * Describes one REST call: its URL, its RestSharp HTTP method, and whether it needs authorization,
 * which defaults to true.
 */
using RestSharp;

namespace DaltaRix.Models
{
    public class API
    {
        public string Url { get; set; }
        public Method Method { get; set; }
        public bool Authorize { get; set; }

        public API(string url, Method method, bool authorize = true)
        {
            Url = url;
            Method = method;
            Authorize = authorize;
        }
    }
}
