/*
 * Stand-in for the outside library Openlab.Utils.Html (not to be had here): the HTML document and
 * element members that the importers call, handed on to the HtmlAgilityPack package.
 */
using System.Collections.Generic;
using System.Linq;
using Hap = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlDocument
    {
        private readonly Hap.HtmlDocument _doc = new Hap.HtmlDocument();

        public string HTML { get; private set; }

        public static HtmlDocument Create(string html)
        {
            var doc = new HtmlDocument { HTML = html ?? string.Empty };
            doc._doc.LoadHtml(doc.HTML);
            return doc;
        }

        public List<HtmlElement> GetElementsByTagName(string tag)
        {
            return HtmlElement.Find(_doc.DocumentNode, tag);
        }
    }

    public class HtmlElement
    {
        private readonly Hap.HtmlNode _node;

        private HtmlElement(Hap.HtmlNode node)
        {
            _node = node;
        }

        public string CssClass => _node.GetAttributeValue("class", string.Empty);

        /// <summary>
        /// The element's own HTML, tags included.
        /// </summary>
        public string HTML => _node.OuterHtml;

        /// <summary>
        /// The text inside the element, entities decoded and line breaks kept.
        /// </summary>
        public string Text => Hap.HtmlEntity.DeEntitize(_node.InnerText);

        public string GetAttributeString(string name, string defaultValue)
        {
            return _node.GetAttributeValue(name, defaultValue);
        }

        public List<HtmlElement> GetElementsByTagName(string tag)
        {
            return Find(_node, tag);
        }

        internal static List<HtmlElement> Find(Hap.HtmlNode node, string tag)
        {
            return node.Descendants(tag.ToLowerInvariant()).Select(n => new HtmlElement(n)).ToList();
        }
    }
}
