using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace DaltaRix.Tests
{
    /// <summary>
    /// Starts the app as "./run.sh serve" does (the stand-in of stubs/, fastcgi-mono-server4 and
    /// nginx) once for all tests, and stops it after them.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Two folders up from the test binaries' base directory, where run.sh and stubs/ are
        /// found.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        private readonly Process _server;

        public AppFixture()
        {
            // exec makes bash replace itself with run.sh, so the process id kept here belongs to
            // run.sh and the TERM sent in Dispose reaches it; all output goes to
            // tests/bin/serve.log.
            _server = Process.Start(new ProcessStartInfo("bash", "-c \"exec ./run.sh serve > tests/bin/serve.log 2>&1\"") { WorkingDirectory = Root, UseShellExecute = false });
            // Polls the login page once a second for up to 180 tries, about three minutes.
            // Connection errors during start-up are swallowed and count as a failed try.
            for (var tries = 0; tries < 180; tries++)
            {
                try
                {
                    // The app counts as ready only when the page shows "Sign in", not merely when
                    // the port answers.
                    if (new Client().Get("/Login").Body.Contains("Sign in"))
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(1000);
            }
            throw new Exception("The app did not start: see tests/bin/serve.log");
        }

        public void Dispose()
        {
            // Sends SIGTERM, which lets the process shut down, unlike the forced stop of
            // Process.Kill; it then waits up to 10 seconds for the exit.
            Process.Start("kill", "-TERM " + _server.Id).WaitForExit();
            _server.WaitForExit(10000);
        }
    }

    /// <summary>
    /// Ties the name "app" to the fixture, so xUnit creates one AppFixture for every class marked
    /// [Collection("app")] and runs those classes one after another.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// One browser session: keeps cookies and follows redirects.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Stub ends in a slash, and Mfp's paths are given without a leading one.
        /// </summary>
        public const string App = "http://127.0.0.1:8080";
        public const string Stub = "http://127.0.0.1:5080/";
        public const string ApiKey = "mfp-api-key-0001";
        /// <summary>
        /// Each Client has its own cookie jar and so keeps one session; HttpClientHandler follows
        /// redirects by default.
        /// </summary>
        private readonly HttpClient _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public (string Path, string Body) Get(string url)
        {
            return Read(_http.GetAsync(App + url).Result);
        }

        public (string Path, string Body) Post(string url, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Fields come in name, value pairs, so an odd count makes fields[i + 1] read past the
            // end and throw.
            for (var i = 0; i < fields.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            }
            return Read(_http.PostAsync(App + url, new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>
        /// Calls the MFP stand-in as the app's pages do, with the key that the app hands out.
        /// </summary>
        public static string Mfp(string url, params string[] fields)
        {
            // Values go in without escaping, so they must not hold quotes or backslashes. For
            // example, Mfp("mfpprint/ExecuteJob", "FileUrl", u) sends
            // {"ApiKey":"…","FileUrl":"u"}.
            var json = "{\"ApiKey\":\"" + ApiKey + "\"";
            for (var i = 0; i < fields.Length; i += 2)
            {
                json += ",\"" + fields[i] + "\":\"" + fields[i + 1] + "\"";
            }
            var answer = new HttpClient().PostAsync(Stub + url, new StringContent(json + "}")).Result;
            // Returns the status code and body as one string, such as "200 {…}", which tests check
            // with StartsWith.
            return (int)answer.StatusCode + " " + answer.Content.ReadAsStringAsync().Result;
        }

        public static Client SignIn(string username = "alice", string password = null)
        {
            var client = new Client();
            // The password defaults to the username plus "-pass", as in alice-pass. The sign-in
            // result is not checked, so a failure shows only in later pages.
            client.Post("/Login", "Username", username, "Password", password ?? username + "-pass", "AuthType", "Default");
            return client;
        }

        private static (string Path, string Body) Read(HttpResponseMessage response)
        {
            // The response's RequestMessage is the last request after redirects, so Path is where
            // the browser ended up. The body is HTML-decoded so that tests can match quotes and
            // ampersands as plain text.
            return (response.RequestMessage.RequestUri.PathAndQuery, WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result));
        }
    }
}
