/*
 * Small helpers the site importers crawl with: string cuts and comparisons, HTML-to-text, URL
 * joining, element lookup by id or name, pauses between requests and the error log.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter
{
    public static class CrawlHelper
    {
        /// <summary>
        /// Compares two strings with surrounding white space ignored; null counts as empty.
        /// </summary>
        public static bool EqualsString(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Puts the text between start (an empty start means the beginning) and the first end after
        /// it into result. When either is not found, result is left as it was and false returned.
        /// </summary>
        public static bool TrySubString(string source, string start, string end, ref string result)
        {
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }
            var from = string.IsNullOrEmpty(start) ? 0 : source.IndexOf(start, StringComparison.Ordinal);
            if (from < 0)
            {
                return false;
            }
            from += (start ?? string.Empty).Length;
            var to = source.IndexOf(end, from, StringComparison.Ordinal);
            if (to < 0)
            {
                return false;
            }
            result = source.Substring(from, to - from);
            return true;
        }

        /// <summary>
        /// Drops the tags, decodes the entities and folds each run of white space into one space.
        /// </summary>
        public static string ClearHTML(string html)
        {
            var text = WebUtility.HtmlDecode(Regex.Replace(html ?? string.Empty, "<[^>]*>", " "));
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Resolves a link against the page address it was found on; an empty link gives an empty
        /// address.
        /// </summary>
        public static string CombineUrl(string baseUrl, string relativeUrl)
        {
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return string.Empty;
            }
            return new Uri(new Uri(baseUrl), relativeUrl).AbsoluteUri;
        }
    }

    public enum TryGetHEByTagEnum
    {
        id,
        name,
    }

    public static class OpenlabHtmlHelper
    {
        public static bool TryGetHtmlElement(HtmlDocument doc, TryGetHEByTagEnum by, string tag, string value, ref HtmlElement element)
        {
            return TryFind(doc.GetElementsByTagName(tag), by, value, ref element);
        }

        public static bool TryGetHtmlElement(HtmlElement parent, TryGetHEByTagEnum by, string tag, string value, ref HtmlElement element)
        {
            return TryFind(parent.GetElementsByTagName(tag), by, value, ref element);
        }

        /// <summary>
        /// The first element with the tag inside parent.
        /// </summary>
        public static bool TryGetTopHtmlElement(HtmlElement parent, string tag, ref HtmlElement element)
        {
            var list = parent.GetElementsByTagName(tag);
            if (list.Count == 0)
            {
                return false;
            }
            element = list[0];
            return true;
        }

        private static bool TryFind(System.Collections.Generic.List<HtmlElement> list, TryGetHEByTagEnum by, string value, ref HtmlElement element)
        {
            foreach (var item in list)
            {
                if (item.GetAttributeString(by.ToString(), null) == value)
                {
                    element = item;
                    return true;
                }
            }
            return false;
        }
    }

    public static class SimpleThread
    {
        public static void SleepBySeconds(int seconds)
        {
            Thread.Sleep(seconds * 1000);
        }
    }

    public static class RemindLogManager
    {
        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine("{0}: {1}", message, ex.Message);
        }
    }
}
