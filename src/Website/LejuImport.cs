/*
 * Collects a Sina Leju agent's rent and sale listings by paging through two listing roots, rent
 * first. NextPage reads every div with class house-item and takes its top link and text. It asks
 * TryGetNextPageUrl for the anchor with id next, resolved against the root of the list being read.
 * Pages are decoded as UTF-8, and GetCurrentHouseData parses a chosen detail page into a house
 * record of the current item's type.
 */
using System;
using System.Text;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoImport.Website
{
    /// <summary>
    /// Each list is read page by page on the calling thread, and the items are stored and announced
    /// as each page is parsed, not at the end.
    /// </summary>
    public class LejuImport : WebInfoImportBase
    {
        /// <summary>
        /// TryGetNextPageUrl resolves next links against this root, not against the page they were
        /// found on: a link "p3/" read on page two becomes the root plus p3/, not page two's path
        /// plus p3/.
        /// </summary>
        private string _rentRootUrl = "http://jjr.leju.com/house/rent/";
        private string _sellRootUrl = "http://jjr.leju.com/house/sale/";

        public LejuImport(string key)
            : base(key)
        {
            // The setter writes through to PostHelper, so both the listing pages and the detail
            // pages that ImportNext downloads are decoded this way.
            Encoding = Encoding.UTF8;
        }

        public override void LoadViewList()
        {
            // The sale list starts only after the rent list has finished. LoadViewDataOver fires
            // after both lists, even if either one stopped on an error.
            NextPage(_rentRootUrl, HouseDataType.Rent);
            NextPage(_sellRootUrl, HouseDataType.Sell);
            LoadViewDataOverHandler();
        }

        private void NextPage(string startPage, HouseDataType dataType)
        {
            HtmlDocument htmlDoc = null;
            string url = startPage;

            // htmlDoc is null only before the first pass, so the start page is always fetched;
            // after that, the loop goes on only while the page just parsed has a next link, which
            // also sets url.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, dataType, out url))
            {
                try
                {
                    var strPage = PostHelper.DownloadString(url);
                    // htmlDoc is assigned before the items are scanned, so the loop condition
                    // looks for the next link on this page.
                    htmlDoc = HtmlDocument.Create(strPage);
                    var divs = htmlDoc.GetElementsByTagName("div");
                    foreach (var div in divs)
                    {
                        // The whole trimmed class attribute is compared, so a div with class
                        // "house-item hot" does not match.
                        if (!CrawlHelper.EqualsString(div.CssClass, "house-item"))
                        {
                            continue;
                        }
                        HtmlElement link = null;
                        if (OpenlabHtmlHelper.TryGetTopHtmlElement(div, "a", ref link))
                        {
                            // The href is stored as found, without being combined with the page
                            // address, and ImportNext later downloads ViewData.Url as it is.
                            var href = link.GetAttributeString("href", string.Empty);
                            var simpleInfo = CrawlHelper.ClearHTML(div.Text);
                            // A div with no text or no href is skipped, so no event is raised for
                            // it.
                            if (!string.IsNullOrEmpty(simpleInfo) && !string.IsNullOrEmpty(href))
                            {
                                var importData = new ImportDataItem();
                                importData.ViewData = new ViewData
                                {
                                    Url = href,
                                    SimpleInfo = simpleInfo,
                                    Type = dataType,
                                };
                                // The item is stored before the event is raised, so handlers
                                // already find it in ImportData.
                                ImportData.Add(importData);
                                GetNewViewDataHandler(importData);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any download or parse failure ends only this list; the items found so far
                    // are kept, and no pause follows the break.
                    RemindLogManager.Error("LejuImport NextPage error", ex);
                    break;
                }
                // This pause follows every page that parsed without an error, before the next link
                // is looked up.
                SimpleThread.SleepBySeconds(3);
            }
        }

        private bool TryGetNextPageUrl(HtmlDocument htmlDoc, HouseDataType dataType, out string url)
        {
            url = string.Empty;
            HtmlElement next = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.id, "a", "next", ref next))
            {
                // An anchor with an empty href gives an empty address, so the method returns false
                // and paging stops.
                url = CrawlHelper.CombineUrl(dataType == HouseDataType.Rent ? _rentRootUrl : _sellRootUrl, next.GetAttributeString("href", string.Empty));
            }
            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Each detail parse waits ten seconds, so ImportNext takes at least that long per
            // listing.
            SimpleThread.SleepBySeconds(10);
            var houseData = new HouseData() { Id = Guid.NewGuid().ToString() };
            // The type comes from CurrImportItem, which ImportNext has just set through
            // TryImportNext; the Guid gives a new Id on each import, even for the same listing.
            SouFunHouseBrowser.SetData(ImportData.CurrImportItem.ViewData.Type, houseData, html);
            return houseData;
        }
    }
}
