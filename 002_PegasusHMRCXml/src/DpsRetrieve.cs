/*
 * Fetches coding notices from DPS and flattens the SOAP reply into CSV text: one "Header" line
 * from the DPS header, then one line per P6/P6B or P9 notice, in the order they appear.
 * DoRetrieveAndFormat follows the same path as a query: index-or-date check, token from
 * DpsAuthentication, date-to-index conversion, then the retrieve template posted to the data
 * endpoint. A "ResponseFile" override for the data type short-circuits all of that and answers
 * from a local file, which is converted the same way when it is XML.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    internal class DpsRetrieve
    {
        private readonly IHostLogging _hostLogging;
        /// <summary>
        /// Read both for the MaxItems limit and for the ResponseFile bypass.
        /// </summary>
        private readonly IApiControl _apiControl;
        private readonly XmlTools _xmlTools;
        private readonly HttpTools _httpTools;
        private readonly DpsDate2Index _date2Index;
        /// <summary>
        /// Each DpsRetrieve builds its own authentication and date converter; stored tokens are
        /// shared only through host storage.
        /// </summary>
        private readonly DpsAuthentication _authentication;

        public DpsRetrieve(IHostStorage hostStorage, IHostLogging hostLogging, IApiControl apiControl)
        {
            _hostLogging = hostLogging;
            _apiControl = apiControl;
            _httpTools = new HttpTools(hostLogging, apiControl);
            _xmlTools = new XmlTools(hostLogging);
            _date2Index = new DpsDate2Index(hostLogging, apiControl);
            _authentication = new DpsAuthentication(hostStorage, hostLogging, apiControl);
        }

        /// <summary>
        /// fromIndex is passed by reference, so an index converted from a date is visible to the
        /// caller afterwards.
        /// </summary>
        internal IResult DoRetrieveAndFormat(string ggUsername, string ggPassword, string entity, string dataType, ref string fromIndex, string fromDate)
        {
            // The bypass is checked before the try block, so an exception while reading or
            // converting the file is not turned into an error result here.
            if (HasResponseBypass(dataType))
                return FormatResponseBypass(dataType);

            try
            {
                _hostLogging?.LogInfo("DpsRetrieve", "Username=" + ggUsername + ", Entity=" + entity + ", DataType=" + dataType + ", FromIndex=" + fromIndex + ", FromDate=" + fromDate);

                if (!Utils.EnsureOnlyOneProvided(fromIndex, fromDate))
                    return _httpTools.ErrorResult("DpsRetrieve", ResponseType.ClientProblem, "Only one of the FromDate or FromIndex parameters can be used.");

                // First we need to get the authentication token...
                if (!_authentication.LoadOrRequestToken(ggUsername, ggPassword, out var token))
                    return _httpTools.ErrorResultAutoParse("DpsRetrieve", token);               // Token will be an "error" message

                // The FromDate option is deprecated, so we need to convert Date to Index...
                if (!_date2Index.ConvertDate2IndexIfNeeded(token, entity, dataType, fromDate, ref fromIndex))
                    return _date2Index.LastError;

                // Construct the XML body of the message...
                var customSubs = _xmlTools.CommonSubstitutions(token, entity, dataType);
                // At this point fromIndex is either the caller's index or the one just converted
                // from the date.
                customSubs.Add("Got", fromIndex);
                // With no MaxItems override, the item count sent is "0".
                customSubs.Add("NItems", _apiControl.GetOverride("MaxItems")??"0");
                var soapText = _xmlTools.SubstituteAll(Templates.DpsRetrieve, customSubs);

                var xmlResult = _httpTools.PostRequest(soapText, _httpTools.DataEndpointURI());
                if (xmlResult.Contains("DPSretrieveResponse"))
                {
                    // The retrieve result is reshaped to CSV before it is wrapped; the raw XML is
                    // not returned.
                    var retrieveResult = ConvertRetrieveResponse(xmlResult);
                    return _httpTools.GoodResult("DpsRetrieve", retrieveResult);
                }

                // Error replies are rebuilt as "category|errorCode|description", the form that
                // ErrorResultAutoParse splits on '|'.
                var soapXml = new XmlDocument();
                soapXml.LoadXml(xmlResult);
                var errNode = soapXml.GetElementsByTagName("dps:DPSerror")[0];
                var category = errNode.Attributes["category"].InnerText;
                var errCode = errNode.Attributes["errorCode"].InnerText;
                var errVal = errNode.Attributes["description"].InnerText;
                var innerError = $"{category}|{errCode}|{errVal}";
                return _httpTools.ErrorResultAutoParse("DpsRetrieve",  innerError);          // This is an error message from HMRC, just pass it back
            }
            catch (Exception ex)
            {
                _hostLogging?.LogError("DpsRetrieve", "Exception", ex.Message);
                return _httpTools.ErrorResult("DpsRetrieve", ResponseType.InternalProblem, ex.Message);
            }
        }

        /// <summary>
        /// Lines are built from the children of the first DPSdata element, matched by name alone,
        /// so a reply without one throws a NullReferenceException here. A header becomes a line
        /// starting with "Header", and each notice becomes one line from ResponseCodingNoticeToCsv.
        /// Any other child is logged and skipped, and the loop carries on, because break only
        /// leaves the switch.
        /// </summary>
        private string ConvertRetrieveResponse(string sourceXml)
        {
            var formattedData = new StringBuilder(string.Empty);

            var xml = new XmlDocument();
            xml.LoadXml(sourceXml);
            var nsmgr = StandardNamespaces(xml);

            var retrieveNode = xml.GetElementsByTagName("DPSdata")[0];
            foreach (XmlNode node in retrieveNode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "DPSheader":
                        var headerRow = ResponseHeaderToCsv(node, nsmgr);
                        formattedData.AppendLine(headerRow);
                        continue;

                    case "CodingNoticesP6P6B":
                    case "CodingNoticeP9":
                        var cnRow = ResponseCodingNoticeToCsv(node, nsmgr);
                        formattedData.AppendLine(cnRow);
                        // Next Notice found
                        continue;

                    default:
                        _hostLogging?.LogError("ConvertingResponse", "UnknownItem", node.InnerXml);
                        break;
                }
            }
            return formattedData.ToString();
        }

        /// <summary>
        /// Five columns: the literal "Header", then MoreData, HighWaterMark, NItemsReturned and
        /// Timestamp from the d namespace. HttpTools.GoodResult looks for this leading "Header" to
        /// decide how much to log.
        /// </summary>
        private string ResponseHeaderToCsv(XmlNode item, XmlNamespaceManager nsmgr)
        {
            var ns = "d";
            var cols = new[]
            {
                            "Header",
                            _xmlTools.GetChildText(item, nsmgr, $"{ns}:MoreData"),
                            _xmlTools.GetChildText(item, nsmgr, $"{ns}:HighWaterMark"),
                            _xmlTools.GetChildText(item, nsmgr, $"{ns}:NItemsReturned"),
                            _xmlTools.GetChildText(item, nsmgr, $"{ns}:Timestamp")
                        };
            // A value containing a comma comes back quoted, so it stays one column.
            return String.Join(",", cols);
        }

        private string ResponseCodingNoticeToCsv(XmlNode item, XmlNamespaceManager nsmgr)
        {
            // FormType "P9" selects the p9 prefix; any other FormType value reads the children
            // through the p6 namespace, which belongs to the CodingNoticesP6P6B element type.
            var ns = _xmlTools.GetAttributeText(item, "FormType") == "P9" ? "p9" : "p6";
            var cols = new[]
            {
                            _xmlTools.GetAttributeText (item, "FormType"),
                            _xmlTools.GetAttributeText (item, "TaxYearEnd"),
                            _xmlTools.GetAttributeText (item, "SequenceNumber"),
                            _xmlTools.GetAttributeText (item, "IssueDate"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:EffectiveDate"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:EmployerRef"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:Name/{ns}:Title"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:Name/{ns}:Forename"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:Name/{ns}:Surname"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:NINO"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:WorksNumber"),
                            _xmlTools.GetChildAttributeText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TaxCode", "Week1Month1Indicator"),
                            _xmlTools.GetChildAttributeText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TaxCode", "TaxRegime"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TaxCode"),
                            _xmlTools.GetChildAttributeText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TotalPreviousPay", "Currency"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TotalPreviousPay"),
                            _xmlTools.GetChildAttributeText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TotalPreviousTax", "Currency"),
                            _xmlTools.GetChildText (item, nsmgr, $"{ns}:CodingUpdate/{ns}:TotalPreviousTax"),
                        };
            // Eighteen columns in a fixed order, so consumers depend on this order.
            return String.Join(",", cols);
        }

        /// <summary>
        /// The prefixes here must match those used in the XPath strings above; a reply element in a
        /// namespace URI not listed will not be found through these prefixes.
        /// </summary>
        private static XmlNamespaceManager StandardNamespaces(XmlDocument doc)
        {
            // All the important Namespaces used in HMRC responses, so we don't have to worry about version numbers
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("d", "http://www.govtalk.gov.uk/taxation/DPSwrapper/1");
            nsmgr.AddNamespace("p6", "http://www.govtalk.gov.uk/taxation/CodingNoticesP6P6B/2");
            nsmgr.AddNamespace("p9", "http://www.govtalk.gov.uk/taxation/CodingNoticeP9/2");
            return nsmgr;
        }

        /// <summary>
        /// The key is "ResponseFile" followed by the data type, so data type "P6" uses
        /// "ResponseFileP6"; the bypass applies only when the named file exists.
        /// </summary>
        private bool HasResponseBypass(string dataType)
        {
            var fileName = _apiControl.GetOverride("ResponseFile" + dataType);
            return !string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName);
        }

        private IResult FormatResponseBypass(string dataType)
        {
            var fileName = _apiControl.GetOverride("ResponseFile" + dataType);
            // The extension test ignores case, so "reply.XML" is converted too. Any other file is
            // returned exactly as read, with no credentials, token or HTTP call involved.
            var convert = Path.GetExtension(fileName).ToLowerInvariant() == ".xml";
            _hostLogging?.LogInfo("ResponseFile", "Using contents of " + fileName);
            var contents = File.ReadAllText(fileName);
            if (convert)
            {
                var retrieveResult = ConvertRetrieveResponse(contents);
                // The lengths logged are the string lengths of the file text and of the converted
                // CSV.
                _hostLogging?.LogInfo("ResponseFile", string.Format(CultureInfo.InvariantCulture, "{0} bytes of XML converted to {1} bytes of response", contents.Length, retrieveResult.Length));
                return _httpTools.GoodResult("DpsRetrieve", retrieveResult);
            }
            _hostLogging?.LogInfo("ResponseFile", string.Format(CultureInfo.InvariantCulture, "{0} bytes of response (no conversion)", contents.Length));
            return _httpTools.GoodResult("DpsRetrieve", contents);
        }
    }
}
