/*
 * Gets a DPS sign-in token for a username. It reuses a token kept in host storage while the token
 * is young enough and was saved under the same password; otherwise it posts a SOAP sign-in request
 * and saves the new token. LoadOrRequestToken is the entry point, RequestToken does the HTTP round
 * trip, and PasswordHash gives the value stored beside the token. On failure the out token carries
 * a "category|errorCode|description" string, which callers hand to HttpTools.ErrorResultAutoParse.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    internal class DpsAuthentication
    {
        private readonly IHostStorage _hostStorage;
        private readonly IHostLogging _hostLogging;
        private readonly XmlTools _xmlTools;
        private readonly HttpTools _httpTools;

        /// <summary>
        /// Tokens older than three and a half hours are not reused: one issued 3h29m ago is
        /// returned from storage, while one issued 3h31m ago is deleted and replaced.
        /// </summary>
        private readonly TimeSpan _maxTokenAge = new TimeSpan(3,30,0);

        public DpsAuthentication(IHostStorage hostStorage, IHostLogging hostLogging, IApiControl apiControl)
        {
            _hostStorage = hostStorage;
            _hostLogging = hostLogging;
            _httpTools = new HttpTools(hostLogging, apiControl);
            _xmlTools = new XmlTools(hostLogging);
        }
        internal bool LoadOrRequestToken(string ggUsername, string ggPassword, out string token)
        {
            var storedToken = _hostStorage.GetToken(ggUsername);
            if (storedToken != null)
            {
                // If the token hasn't expired, and the GG Password hasn't changed, then resue the token...
                if ((DateTime.Now - storedToken.IssuedAt) < _maxTokenAge && storedToken.GGPassword == PasswordHash(ggUsername, ggPassword))
                {
                    _hostLogging?.LogInfo("Token", "Reusing for " + ggUsername);
                    token = storedToken.Content;
                    return true;
                }
                // The token is deleted before the new request, so a failed request leaves no
                // stored token for this username.
                _hostStorage.DeleteToken(ggUsername);
            }

            if (RequestToken(ggUsername, ggPassword, out token))
            {
                // A hash of the password is stored with the token so a later password change forces
                // a new sign-in.
                var newToken = new PersistableToken { Identity = ggUsername, GGPassword = PasswordHash(ggUsername, ggPassword), IssuedAt = DateTime.Now, Content = token };
                _hostLogging?.LogInfo("Token", "Saving for " + ggUsername);
                _hostStorage.SaveToken(newToken);
                return true;
            }

            return false;
        }

        /// <summary>
        /// PBKDF2 of the password, salted with a SHA-256 of the username, so storage never holds the
        /// password itself.
        /// </summary>
        private static string PasswordHash(string ggUsername, string ggPassword)
        {
            // The same username and password always give the same 44-character Base64 string,
            // since the salt comes from the username alone.
            using (var sha = SHA256.Create())
            using (var pbkdf2 = new Rfc2898DeriveBytes(ggPassword, sha.ComputeHash(Encoding.UTF8.GetBytes(ggUsername)), 10000))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        private bool RequestToken(string ggUsername, string ggPassword, out string token)
        {
            _hostLogging?.LogInfo("Token", "Requesting for " + ggUsername);

            var customSubs = _xmlTools.CommonSubstitutions();
            customSubs.Add("GGUsername", ggUsername);
            customSubs.Add("GGPassword", ggPassword);
            var soapText = _xmlTools.SubstituteAll(Templates.DpsAuthentication, customSubs);
            var xmlResult = _httpTools.PostRequest(soapText, _httpTools.AuthEndpointURI());

            var soapXml = new XmlDocument();
            soapXml.LoadXml(xmlResult);
            var responseNode = soapXml.GetElementsByTagName("ns:DPSrequestTokenResponse")[0];
            if (responseNode != null)
            {
                // The token text arrives wrapped; removing the first nine characters (the length
                // of "<![CDATA[") and every "]]>" leaves the bare token.
                var tokenHolder = responseNode.FirstChild.InnerText;
                tokenHolder = tokenHolder.Remove(0, 9);
                tokenHolder = tokenHolder.Replace("]]>", "");
                token = tokenHolder;
                return true;
            }

            // If the reply has neither a token response nor a DPSerror element, errNode is null
            // and the attribute reads throw; the callers' catch blocks turn that into an
            // InternalProblem result.
            var errNode = soapXml.GetElementsByTagName("dps:DPSerror")[0];
            var category = errNode.Attributes["category"].InnerText;
            var errCode = errNode.Attributes["errorCode"].InnerText;
            var errVal = errNode.Attributes["description"].InnerText;
            token = $"{category}|{errCode}|{errVal}";

            return false;
        }
    }
}
