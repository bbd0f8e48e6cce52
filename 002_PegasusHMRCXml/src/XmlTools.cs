/*
 * Reads single values out of XML or SOAP text and fills "###Key###" placeholders in template text.
 * Values read from nodes are wrapped in double quotes when they contain a comma.
 * CommonSubstitutions builds the standard key set that SubstituteAll then applies, and
 * SubstituteAll fails if any marker is left over.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    internal class XmlTools
    {
        private const string ApiVersion = "1";
        private const string VendorID = "YOUR_VENDOR_ID";
        private const string Service = "PAYE";
        private const string EntityType = "EmpRef";

        private readonly IHostLogging _hostLogging;

        public XmlTools(IHostLogging hostLogging)
        {
            _hostLogging = hostLogging;
        }

        #region get

        /// <summary>
        /// Returns the inner text of the first element with this tag name. Any failure, such as
        /// malformed XML or no matching element, yields null rather than an exception.
        /// </summary>
        internal string GetSingleSoapValue(string sourceXml, string tagname)
        {
            try
            {
                var soapEnvelope = new XmlDocument();
                // A null resolver stops the parser from fetching external resources that the
                // document references.
                soapEnvelope.XmlResolver = null;
                soapEnvelope.LoadXml(sourceXml);
                return soapEnvelope.GetElementsByTagName(tagname)[0].InnerText;
            }
            catch
            {
                return null;
            }
        }

        internal string GetChildText(XmlNode xmlNode, XmlNamespaceManager nsmgr, string childName, bool addQuotesIfContainsComma = true)
        {
            // The descendant axis searches the whole subtree, not only direct children. A missing
            // node gives an empty string, and a value such as Smith, J comes back as "Smith, J".
            var childText = xmlNode.SelectSingleNode("descendant::" + childName, nsmgr)?.InnerText ?? string.Empty;
            if (addQuotesIfContainsComma && childText.Contains(","))
            {
                return "\"" + childText + "\"";
            }
            return childText;
        }

        internal string GetAttributeText(XmlNode xmlNode, string attributeName, bool addQuotesIfContainsComma = true)
        {
            var attribText = xmlNode.Attributes[attributeName]?.InnerText ?? string.Empty;
            if (addQuotesIfContainsComma && attribText.Contains(","))
            {
                return "\"" + attribText + "\"";
            }
            return attribText;
        }

        internal string GetChildAttributeText(XmlNode xmlNode, XmlNamespaceManager nsmgr, string childName, string attributeName, bool addQuotesIfContainsComma = true)
        {
            var childAttribText = xmlNode.SelectSingleNode("descendant::" + childName, nsmgr)?.Attributes[attributeName]?.InnerText ?? string.Empty;
            if (addQuotesIfContainsComma && childAttribText.Contains(","))
            {
                return "\"" + childAttribText + "\"";
            }
            return childAttribText;
        }

        #endregion 
        #region substitution
        
        /// <summary>
        /// Null arguments become empty strings, so all seven keys are always present. The keys
        /// match the template markers without their ### delimiters.
        /// </summary>
        internal Dictionary<string, string> CommonSubstitutions(string token = null, string entity = null, string dataType = null)
        {
            return new Dictionary<string, string>
            {
                { "Version", ApiVersion },
                { "VendorId", VendorID },
                { "Token", token ?? string.Empty },
                { "Service", Service },
                { "EntityType", EntityType },
                { "Entity", entity ?? String.Empty },
                { "DataType", dataType ?? String.Empty },
            };

        }

        internal string SubstituteAll(string original, Dictionary<string, string> substitutions)
        {
            var working = original;
            foreach (var substitution in substitutions)
            {
                working = working.Replace("###" + substitution.Key + "###", substitution.Value);
            }
            // Any "###" still present after the loop throws, including one that came from a
            // substituted value. For example, "<V>###Version###</V>" becomes "<V>1</V>".
            if (working.Contains("###")) 
                throw new InvalidOperationException("Failure to replace all placeholders.");
            return working;
        }
        #endregion
    }
}
