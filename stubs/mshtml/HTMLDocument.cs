// STAND-IN for mshtml, the COM interop assembly of Internet Explorer's HTML document, which Mono
// does not have. Only the members that Transport_SMTP calls: write the HTML into a document, list
// its images, read an attribute. The parsing is handed on to HtmlAgilityPack.
using System.Collections;
using System.Linq;

namespace mshtml
{
    public interface IHTMLElement
    {
        string getAttribute(string strAttributeName, int lFlags = 0);
    }

    public interface IHTMLDocument2
    {
        void write(params object[] psarray);
        IEnumerable images { get; }
    }

    public class HTMLDocument : IHTMLDocument2
    {
        readonly HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
        string html = string.Empty;

        public void write(params object[] psarray)
        {
            html += string.Concat(psarray);
            document.LoadHtml(html);
        }

        public IEnumerable images => document.DocumentNode.Descendants("img").Select(node => new HTMLElement(node)).ToList();

        class HTMLElement : IHTMLElement
        {
            readonly HtmlAgilityPack.HtmlNode node;

            public HTMLElement(HtmlAgilityPack.HtmlNode node)
            {
                this.node = node;
            }

            public string getAttribute(string strAttributeName, int lFlags = 0)
            {
                return node.GetAttributeValue(strAttributeName, null);
            }
        }
    }
}
