/*
 * Turns a date into the DPS index that the query and retrieve services need, by posting a
 * date-to-index SOAP request with a token already obtained. A blank date skips the call and leaves
 * the caller's index as it was; on failure the parsed error is kept in LastError for the caller to
 * return.
 */
using System.Xml;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    internal class DpsDate2Index
    {
        private readonly IHostLogging _hostLogging;
        private readonly XmlTools _xmlTools;
        private readonly HttpTools _httpTools;

        /// <summary>
        /// Null after a successful conversion; it is only meaningful when ConvertDate2IndexIfNeeded
        /// has just returned false.
        /// </summary>
        public IResult LastError { get; private set; }

        public DpsDate2Index(IHostLogging hostLogging, IApiControl apiControl)
        {
            _hostLogging = hostLogging;
            _httpTools = new HttpTools(hostLogging, apiControl);
            _xmlTools = new XmlTools(hostLogging);
        }
        internal bool ConvertDate2IndexIfNeeded(string token, string entity, string dataType, string fromDate, ref string fromIndex)
        {
            if (string.IsNullOrWhiteSpace(fromDate))
                return true;

            _hostLogging?.LogInfo("DateToIndex", "Converting from " + fromDate);
            var customSubs = _xmlTools.CommonSubstitutions(token, entity, dataType);
            customSubs.Add("FromDate", fromDate);
            var soapText = _xmlTools.SubstituteAll(Templates.DpsDate2Index, customSubs);
            var xmlResult = _httpTools.PostRequest(soapText, _httpTools.DataEndpointURI());
            // A plain substring test on the raw reply picks the success path before any XML is
            // parsed; any other reply is read as a DPSerror.
            if (xmlResult.Contains("DPSdate2indexResult"))
            {
                fromIndex = _xmlTools.GetSingleSoapValue(xmlResult, "n1:DPSdate2indexResult");
                _hostLogging?.LogInfo("DateToIndex", "Converted to " + fromIndex);
                LastError = null;
                return true;
            }
            var soapXml = new XmlDocument();
            soapXml.LoadXml(xmlResult);
            var errNode = soapXml.GetElementsByTagName("dps:DPSerror")[0];
            var category = errNode.Attributes["category"].InnerText;
            var errCode = errNode.Attributes["errorCode"].InnerText;
            var errVal = errNode.Attributes["description"].InnerText;
            var innerError = $"{category}|{errCode}|{errVal}";
            LastError = _httpTools.ErrorResultAutoParse("DateToIndex", innerError);
            return false;
        }
    }
}
