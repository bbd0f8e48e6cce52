/*
 * Runs one DPS query for a username and returns the single result value. It checks that exactly
 * one of index or date was given, obtains a token through DpsAuthentication, converts a date to an
 * index through DpsDate2Index, then posts the query template. Every failure comes back as an
 * IResult rather than as an exception.
 */
using System;
using System.Xml;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    internal class DpsQuery
    {
        private readonly IHostLogging _hostLogging;
        private readonly XmlTools _xmlTools;
        private readonly HttpTools _httpTools;

        private readonly DpsDate2Index _date2Index;
        private readonly DpsAuthentication _authentication;

        public DpsQuery(IHostStorage hostStorage, IHostLogging hostLogging, IApiControl apiControl)
        {
            _hostLogging = hostLogging;
            _httpTools = new HttpTools(hostLogging, apiControl);
            _xmlTools = new XmlTools(hostLogging);
            _date2Index = new DpsDate2Index(hostLogging, apiControl);
            _authentication = new DpsAuthentication(hostStorage, hostLogging, apiControl);
        }

        /// <summary>
        /// The steps run in a fixed order because each needs the one before: the date conversion
        /// needs the token, and the index it yields fills the query template.
        /// </summary>
        internal IResult DoQueryAndFormat(string ggUsername, string ggPassword, string entity, string dataType, string fromIndex, string fromDate)
        {
            try
            {
                _hostLogging?.LogInfo("DpsQuery", "Username=" + ggUsername + ", Entity=" + entity + ", DataType=" + dataType + ", FromIndex=" + fromIndex + ", FromDate=" + fromDate);

                // Both values blank also fails this check, so the caller must give exactly one.
                if (! Utils.EnsureOnlyOneProvided(fromIndex, fromDate))
                    return _httpTools.ErrorResult("DpsQuery", ResponseType.ClientProblem, "Only one of the FromDate or FromIndex parameters can be used.");

                // First we need to get the authentication token...
                if (!_authentication.LoadOrRequestToken(ggUsername, ggPassword, out var token))
                    return _httpTools.ErrorResultAutoParse("DpsQuery",  token);                    // Token will be an "error" message

                // The Query service only accepts Index, so for a date based retrieval we need to convert DateTime to Index...
                if (!_date2Index.ConvertDate2IndexIfNeeded(token, entity, dataType, fromDate, ref fromIndex))
                    return _date2Index.LastError;

                // Construct the XML body of the message...
                var customSubs = _xmlTools.CommonSubstitutions(token, entity, dataType);
                // After the conversion, fromIndex holds either the caller's index or the one
                // converted from fromDate.
                customSubs.Add("Got", fromIndex);
                var soapText = _xmlTools.SubstituteAll(Templates.DpsQuery, customSubs);
                var xmlResult = _httpTools.PostRequest(soapText, _httpTools.DataEndpointURI());

                // Now extract the good values, or the error...
                if (xmlResult.Contains("DPSqueryResponse"))
                {
                    var queryResult = _xmlTools.GetSingleSoapValue(xmlResult, "n1:DPSqueryResult");
                    return _httpTools.GoodResult("DpsQuery", queryResult);
                }

                // Error replies, including HTTP error bodies that PostRequest returns as text, are
                // parsed for the DPSerror attributes and rebuilt as
                // "category|errorCode|description".
                var soapXml = new XmlDocument();
                soapXml.LoadXml(xmlResult);
                var errNode = soapXml.GetElementsByTagName("dps:DPSerror")[0];
                var category = errNode.Attributes["category"].InnerText;
                var errCode = errNode.Attributes["errorCode"].InnerText;
                var errVal = errNode.Attributes["description"].InnerText;
                var innerError = $"{category}|{errCode}|{errVal}";
                return _httpTools.ErrorResultAutoParse("DpsQuery",  innerError); // This is an error message from HMRC, just pass it back
            }
            catch (Exception ex)
            {
                // Malformed XML, a reply with no DPSerror, a failed connection, or an error string
                // that ErrorResultAutoParse cannot split all end up here as an InternalProblem.
                _hostLogging?.LogError("DpsQuery", "Exception", ex.Message);
                return _httpTools.ErrorResult("DpsQuery", ResponseType.InternalProblem, ex.Message);
            }
        }
    }
}
