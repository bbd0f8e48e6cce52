/*
 * Handles the HTTP side of every DPS call. It builds the authentication and data endpoint
 * addresses from the Live and EndpointRoot overrides, posts a SOAP body and returns the reply
 * text, and wraps outcomes into Result objects. PostRequest hands back HTTP error bodies as
 * ordinary text so callers can parse SOAP faults, and only rethrows when no reply arrived at all.
 * ErrorResultAutoParse maps DPS error codes to HTTP status codes and response types.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    internal class HttpTools
    {
        // TPVS endpoints look like: https://www.tpvs.hmrc.gov.uk/dpsauthentication/dpsauthentication.jws
        private const string DpsEndpointTpvs = "https://www.tpvs.hmrc.gov.uk/";
        private const string DpsEndpointLive = "https://dps.ws.hmrc.gov.uk/";
        private const string AuthService = "dpsauthentication";
        private const string DataService = "dps";

        private readonly IHostLogging _hostLogging;
        private readonly IApiControl _apiControl;

        public HttpTools(IHostLogging hostLogging, IApiControl apiControl)
        {
            _hostLogging = hostLogging;
            _apiControl = apiControl;
        }

        internal string DataEndpointURI()
        {
            return EndpointBuilder(DataService);
        }

        internal string AuthEndpointURI()
        {
            return EndpointBuilder(AuthService);
        }

        private string EndpointBuilder(string service)
        {
            // Live endpoints end in "/service"; otherwise the test form ".../dps/dps.jws" is used.
            // Any "Live" value that IsTrue accepts selects live.
            // An "EndpointRoot" override replaces the host part, e.g. "http://127.0.0.1:8089/".
            var root = _apiControl.GetOverride("EndpointRoot");
            return IsLive() ? (root ?? DpsEndpointLive) + service + "/service" : (root ?? DpsEndpointTpvs) + service + "/" + service + ".jws";
        }

        /// <summary>
        /// A missing or unrecognised Live value means the test service, because IsTrue rejects null
        /// and anything outside its list.
        /// </summary>
        internal bool IsLive()
        {
            return _apiControl.GetOverride("Live").IsTrue();
        }

        internal string PostRequest(string requestBody, string endpointUriString)
        {
            try
            {
                var dpsRequest = (HttpWebRequest)WebRequest.Create(endpointUriString);
                dpsRequest.Method = "POST";
                dpsRequest.ContentType = "application/soap+xml; charset=utf-8";
                // The byte count is taken in UTF-8 to match the StreamWriter below, whose default
                // encoding is UTF-8 without a byte-order mark; a count taken in characters would
                // be wrong for non-ASCII text.
                dpsRequest.ContentLength = Encoding.UTF8.GetByteCount(requestBody);

                using (var requestWriter = new StreamWriter(dpsRequest.GetRequestStream()))
                {
                    requestWriter.Write(requestBody);
                    requestWriter.Close();
                }

                // Invoke the webservice and read back its response...
                string xmlResult;
                using (var responseReader = new StreamReader(dpsRequest.GetResponse().GetResponseStream()))
                    xmlResult = responseReader.ReadToEnd();

                return xmlResult;
            }
            catch (WebException ex)
            {
                var szError = ex.Message;
                // A WebException that carries a response, such as an HTTP 500 with a SOAP fault,
                // has its body read and returned as if the call had succeeded, so the caller's
                // DPSerror parsing sees it.
                if (ex.Response != null)
                {
                    using (var responseReader = new StreamReader(ex.Response.GetResponseStream()))
                        szError = responseReader.ReadToEnd();
                }

                _hostLogging?.LogError("HTTP Post", "Error in HTTP Post call", szError);

                if (ex.Response != null)
                    return szError;

                // With no response, as with a DNS failure or timeout, there is nothing to parse,
                // so the exception is rethrown after logging.
                throw;
            }
            catch (Exception ex)
            {
                _hostLogging?.LogError("HTTP Post", "Error in HTTP Post call", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Always HTTP 400 with the supplied response type; used for checks made before any call to
        /// HMRC and for caught exceptions.
        /// </summary>
        internal IResult ErrorResult(string action, ResponseType reason, string message)
        {
            _hostLogging?.LogError(action, message, reason.ToString());
            return new Result
            {
                ResponseCode = (int)HttpStatusCode.BadRequest,
                ResponseType = reason,
                Success = false,
                Message = message,
            };
        }

        /// <summary>
        /// The string is split on '|', and the second field (the errorCode in the strings built by
        /// the Dps classes) picks the mapping, while the third field becomes the message. For
        /// example, "x|DPS_ERR_INVALID_TOKEN|Token expired" gives 401, AuthenticationProblem and
        /// "Token expired". A string with fewer than three fields throws IndexOutOfRangeException.
        /// </summary>
        internal IResult ErrorResultAutoParse(string action, string soapError)
        {
            _hostLogging?.LogError(action, "SOAP error from HMRC", soapError);
            var parts = soapError.Split('|');
            var category = parts[1];
            HttpStatusCode statusCode;
            ResponseType responseType;
            switch (category)
            {
                case "DPS_ERR_INVALID_CREDENTIALS":
                case "DPS_ERR_CREDENTIAL_AUTHENTICATION":
                case "DPS_ERR_INVALID_TOKEN":
                case "DPS_ERR_TOKEN_AUTHENTICATION":
                    statusCode = HttpStatusCode.Unauthorized;
                    responseType = ResponseType.AuthenticationProblem;
                    break;

                case "DPS_ERR_UNAUTHORISED_SERVICE":
                case "DPS_ERR_UNAUTHORISED_REFERENCE":
                    statusCode = HttpStatusCode.Unauthorized;
                    responseType = ResponseType.AuthorizationProblem;
                    break;

                case "DPS_ERR_SERVICE_UNAVAILABLE":
                    statusCode = HttpStatusCode.ServiceUnavailable;
                    responseType = ResponseType.ServiceUnavailable;
                    break;

                // Any code not listed gives 500 with ClientProblem.
                default:
                    statusCode = HttpStatusCode.InternalServerError;
                    responseType = ResponseType.ClientProblem;
                    break;
            }
            return new Result
            {
                ResponseCode = (int)statusCode,
                ResponseType = responseType,
                Success = false,
                Message = parts[2]
            };
        }

        internal IResult GoodResult(string action, string message)
        {
            // Live results that begin with "Header" (retrieve CSV) are logged by length only;
            // everything else, including every test-service result, is logged in full.
            if (message.StartsWith("Header") && IsLive())
                _hostLogging?.LogInfo(action, $"Result is {message.Length} characters long");
            else
                _hostLogging?.LogInfo(action, $"Result content is: {message}");
            return new Result
            {
                ResponseCode = (int)HttpStatusCode.OK,
                ResponseType = ResponseType.OK,
                Success = true,
                Message = message
            };
        }
    }
}
