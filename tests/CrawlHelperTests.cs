/*
 * Unit tests for the string, HTML-to-text, URL and element-lookup helpers, all run on literal
 * inputs with no network.
 */
using HouseClient.WebInfoExtracter;
using Openlab.Utils.Html;
using Xunit;

namespace HouseClient.Tests
{
    public class CrawlHelperTests
    {
        [Fact]
        public void TrySubStringCutsBetweenMarksAndLeavesResultWhenAMarkIsMissing()
        {
            // result starts as "old" so the failing calls further down can show that they leave it
            // untouched.
            var result = "old";
            Assert.True(CrawlHelper.TrySubString("openUrl('/p/1')", "openUrl('", "'", ref result));
            Assert.Equal("/p/1", result);
            // An empty start mark means the cut begins at index 0, so "12);" up to the first ")"
            // gives "12".
            Assert.True(CrawlHelper.TrySubString("12);", "", ")", ref result));
            Assert.Equal("12", result);
            result = "old";
            // The start mark is found but no closing quote follows it, so the call fails; the next
            // call fails because the start mark is missing.
            Assert.False(CrawlHelper.TrySubString("openUrl('/p/1", "openUrl('", "'", ref result));
            Assert.False(CrawlHelper.TrySubString("turnprop(1)", "openUrl('", "'", ref result));
            Assert.Equal("old", result);
        }

        [Fact]
        public void ClearHTMLDropsTagsDecodesEntitiesAndFoldsSpace()
        {
            // The newline and the spaces fold into one space, and the b tag becomes a space, so
            // exactly one space sits on each side of the decoded &.
            Assert.Equal("2室 & 1厅", CrawlHelper.ClearHTML("<p>2室\n  &amp;<b>1厅</b></p>"));
        }

        [Fact]
        public void CombineUrlResolvesAgainstThePageAndGivesEmptyForNoLink()
        {
            // A relative path is appended under the base directory, while a path starting with "/"
            // replaces the whole base path.
            Assert.Equal("http://a.com/list/p2/", CrawlHelper.CombineUrl("http://a.com/list/", "p2/"));
            Assert.Equal("http://a.com/x", CrawlHelper.CombineUrl("http://a.com/list/", "/x"));
            Assert.Equal("", CrawlHelper.CombineUrl("http://a.com/list/", ""));
        }

        [Fact]
        public void OpenlabHtmlHelperFindsByIdByNameAndTop()
        {
            var doc = HtmlDocument.Create("<div><a name='first' href='1'>x</a><a id='next' href='2'>y</a></div>");
            HtmlElement element = null;
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.id, "a", "next", ref element));
            Assert.Equal("2", element.GetAttributeString("href", null));
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.name, "a", "first", ref element));
            Assert.Equal("1", element.GetAttributeString("href", null));
            Assert.False(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.id, "a", "none", ref element));
            // The first anchor in document order is returned, which is the named one whose text is
            // x.
            Assert.True(OpenlabHtmlHelper.TryGetTopHtmlElement(doc.GetElementsByTagName("div")[0], "a", ref element));
            Assert.Equal("x", element.Text);
        }
    }
}
