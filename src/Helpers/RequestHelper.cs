/*
 * Sends REST calls to the configured remote API and converts the replies. Execute_GARTEVIO adds a
 * bearer token from session when the endpoint needs one, sends data either as a JSON body or as
 * flattened parameters from Helper.ToKeyValues, and unwraps a Status/Message/Data envelope for
 * authorized endpoints. Execute_GARTEVIO_UploadFile posts file bytes as a multipart field and
 * reads the same envelope. Most failures are logged and turned into a default or empty result;
 * only a 401 from the general method reaches the caller.
 */
using log4net;
using Newtonsoft.Json;
using RestSharp;
using DaltaRix.Constants;
using DaltaRix.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Web;

namespace DaltaRix.Helpers
{
    public static class RequestHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RequestHelper));
        private static readonly string _gartevioApi = ConfigurationManager.AppSettings["GARTEVIO:apiUrl"];

        /// <summary>
        /// With deserialize false, the raw RestSharp response is cast to T, so T has to be a type
        /// that response can be cast to. Otherwise the cast fails and default(T) is returned.
        /// </summary>
        public static T Execute_GARTEVIO<T>(API api, object data, bool deserialize = true, Dictionary<string, string> headers = null, bool jsonBody = false)
        {
            T result = default(T);

            try
            {
                _log.Info("[Request]: URL - " + _gartevioApi + api.Url);

                var client = new RestClient(_gartevioApi);

                IRestRequest request = new RestRequest(api.Url);

                if (api.Authorize)
                {
                    request.AddHeader("Authorization", "Bearer " + HttpContext.Current.Session[Const.Token]?.ToString());
                }

                if (headers != null)
                {
                    _log.Info("Headers -> " + JsonConvert.SerializeObject(headers));

                    foreach (var header in headers)
                    {
                        request.AddHeader(header.Key, header.Value);
                    }
                }

                // Any URL containing token, in any case, has its parameters and reply kept out of
                // the log.
                var isTokenRequest = api.Url.ToLowerInvariant().Contains("token");

                if (data != null)
                {
                    var info = JsonConvert.SerializeObject(data);

                    if (!isTokenRequest)
                    {
                        _log.Info("Params -> " + info);
                    }

                    if (jsonBody)
                    {
                        request.AddJsonBody(info);
                    }
                    else
                    {
                        // Without jsonBody, each top-level property becomes a separate request
                        // parameter, and nested objects are passed as JSON tokens.
                        var keyValues = Helper.ToKeyValues(data);

                        foreach (var parameter in keyValues)
                        {
                            request.AddParameter(parameter.Key, parameter.Value);
                        }
                    }
                }

                var response = client.Execute(request, api.Method);

                if (!isTokenRequest)
                {
                    _log.Info("[Response]: " + JsonConvert.SerializeObject(response.Content));
                }

                // An expired or refused token is dropped, and reaches the caller, which sends the user
                // to sign in again.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    HttpContext.Current.Session[Const.Token] = null;
                    throw new UnauthorizedAccessException(response.StatusDescription);
                }

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(response.Content);
                }

                if (deserialize)
                {
                    // Endpoints that need no token return T directly; authorized ones wrap it in
                    // an envelope whose Status of Error is turned into an exception carrying
                    // Message.
                    if (!api.Authorize)
                    {
                        result = JsonConvert.DeserializeObject<T>(response.Content);
                    }
                    else
                    {
                        var content = JsonConvert.DeserializeObject<Response<T>>(response.Content);

                        if (content.Status.Equals("Error", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(content.Message);
                        }

                        result = content.Data;
                    }
                }
                else
                {
                    result = (T)(object)response;
                }
            }
            catch (Exception e) when (!(e is UnauthorizedAccessException))
            {
                _log.Error(e);
            }

            return result;
        }

        public static FileUpload.Response Execute_GARTEVIO_UploadFile(FileUpload.Request file)
        {
            // Stays as an empty instance when the call fails, so callers get an object instead of
            // null.
            FileUpload.Response result = new FileUpload.Response();

            API api = GARTEVIO.URL.FileUpload;
            var format = ConfigurationManager.AppSettings["File:format"];

            try
            {
                _log.Info("[Request]: URL - " + _gartevioApi + api.Url);

                var client = new RestClient(_gartevioApi);

                // The token is always sent here, and the file name extension comes from the
                // File:format setting.
                IRestRequest request = new RestRequest(api.Url)
                    .AddHeader("Authorization", "Bearer " + HttpContext.Current.Session[Const.Token]?.ToString())
                    .AddFileBytes("myFile", file.FileBytes, "myFile." + format, "application/x-gzip");

                var response = client.Execute(request, api.Method);

                _log.Info("[Response]: " + JsonConvert.SerializeObject(response.Content));

                // A 401 gets no special handling here; it is logged like any other failure, and
                // the session token is kept.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(response.Content);
                }

                var content = JsonConvert.DeserializeObject<Response<List<FileUpload.Response>>>(response.Content);

                if (content.Status.Equals("Error", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(content.Message);
                }

                // An empty Data list gives null rather than the empty default.
                result = content.Data.FirstOrDefault();
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return result;
        }
    }
}
