/*
 * Sends a test message through Graph. It first gets an app-only access token with the
 * client-credentials grant, then posts a sendMail request as the sender's user. Both HTTP calls go
 * through Call, which turns an error response into an exception carrying the service's own reason.
 * Test flattens any exception chain into a '*' answer.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Pegasus.Scheduler.Messaging
{
    /// <summary>
    /// Sends e-mail through Microsoft Graph as the sender's mailbox, signed in with the client
    /// credentials of the tenant's app registration. The sign-in and Graph roots come from the
    /// MSGraph settings LoginEndpoint and GraphEndpoint, by default the public ones.
    /// </summary>
    public class Transport_Graph
    {
        /// <summary>
        /// One serializer per instance builds the request bodies and reads both success and error
        /// JSON.
        /// </summary>
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        internal string Test(string senderAddress, string senderDisplay, string subject, string recipient, string body, string tenantId, string appId, string clientSecret)
        {
            // "1" means the message was accepted; an error answer starts with '*'.
            string result = "1";
            try
            {
                // Serialized into the JSON body that sendMail expects; saveToSentItems false keeps
                // the test out of the sender's Sent Items.
                var message = new
                {
                    message = new
                    {
                        subject = subject,
                        body = new { contentType = "Text", content = body },
                        from = new { emailAddress = new { address = senderAddress, name = senderDisplay } },
                        toRecipients = new[] { new { emailAddress = new { address = recipient } } }
                    },
                    saveToSentItems = false
                };
                // The token is fetched before the send, so a sign-in failure is reported without
                // any mail attempt.
                string token = GetToken(tenantId, appId, clientSecret);
                Call(client =>
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return client.UploadString(Endpoint("GraphEndpoint", "https://graph.microsoft.com/") + "v1.0/users/" + Uri.EscapeDataString(senderAddress) + "/sendMail", serializer.Serialize(message));
                });
            }
            catch (Exception exThrown)
            {
                result = "*";
                for (; exThrown != null; exThrown = exThrown.InnerException)
                {
                    // Each message in the chain is appended and ended with a full stop. For
                    // example, an outer "Access denied" with an inner "(403) Forbidden." gives
                    // "*Access denied. (403) Forbidden. ".
                    result += exThrown.Message + (exThrown.Message.EndsWith(".") ? " " : ". ");
                }
            }
            return result;
        }

        private string GetToken(string tenantId, string appId, string clientSecret)
        {
            string response = Call(client =>
            {
                // Posted URL-encoded; the .default scope asks for the application permissions the
                // registration was granted.
                var form = new System.Collections.Specialized.NameValueCollection
                {
                    { "client_id", appId },
                    { "client_secret", clientSecret },
                    { "scope", "https://graph.microsoft.com/.default" },
                    { "grant_type", "client_credentials" }
                };
                return Encoding.UTF8.GetString(client.UploadValues(Endpoint("LoginEndpoint", "https://login.microsoftonline.com/") + Uri.EscapeDataString(tenantId) + "/oauth2/v2.0/token", form));
            });
            // The token endpoint answers with JSON whose access_token field is the bearer token.
            return (string)serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(response)["access_token"];
        }

        private static string Endpoint(string name, string publicRoot)
        {
            string root = SettingsManager.GetSetting("MSGraph", name);
            // An empty setting falls back to the public root. Any root that is set must end with
            // '/', because paths are appended to it directly.
            return root == string.Empty ? publicRoot : root;
        }

        /// <summary>
        /// A refusal is rethrown with the reason the service gave, the HTTP error as its inner one.
        /// </summary>
        private string Call(Func<WebClient, string> request)
        {
            try
            {
                // A fresh WebClient is created for each request and disposed afterwards, so
                // headers set for one call never carry over to the next.
                using (WebClient client = new WebClient())
                {
                    return request(client);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                string text;
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    text = reader.ReadToEnd();
                dynamic error = serializer.DeserializeObject(text);
                // The token endpoint gives error as a string with its text in error_description,
                // while Graph gives error as an object with a message.
                throw new Exception(error["error"] is string ? (string)error["error_description"] : (string)error["error"]["message"], ex);
            }
        }
    }
}
