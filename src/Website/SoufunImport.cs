/*
 * Gathers a Soufun agent's rent and sale listings by paging through the account's house-list
 * tables and adding one import item per listing row. LoadViewList derives the site root from
 * PostHelper's current address and builds the list URLs. NextPage then walks each list, calling
 * TryGetNextPageUrl after every page to find the next one. Pages are read as GB2312 text.
 * GetCurrentHouseData later turns a chosen listing's detail HTML into a house record for the item
 * ImportData currently points at.
 */
using System;
using System.Linq;
using System.Text;
using Openlab.Utils.Html;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using System.IO;
using HousePost;

namespace HouseClient.WebInfoImport.Website
{
    public class SoufunImport : WebInfoImportBase
    {
        /// <summary>
        /// Site root ending in '.com'; it is the prefix for the list URLs and for the root-relative
        /// next-page links.
        /// </summary>
        private string _rootUrl = string.Empty;
        private string _rentUrl1 = string.Empty;
        private string _rentUrl2 = string.Empty;
        private string _sellUrl1 = string.Empty;
        private string _sellUrl2 = string.Empty;

        public SoufunImport(string key)
            : base(key)
        {
            // Soufun pages are decoded as GB2312.
            Encoding = Encoding.GetEncoding("gb2312");
        }

        public override void LoadViewList()
        {
            // Cuts PostHelper.Url at '.com' and appends '.com' again, so the root ends with it;
            // when the cut fails, the list URLs stay empty.
            if (CrawlHelper.TrySubString(PostHelper.Url, string.Empty, ".com", ref _rootUrl))
            {
                _rootUrl += ".com";
                // businesstype cz marks the rent list and cs the sale list, matching the types
                // passed to NextPage below.
                _rentUrl1 = _rootUrl + "/magent/house/houselist.aspx?flag=1&businesstype=cz";
                _rentUrl2 = _rootUrl + "/magent/house/houselist.aspx?flag=2&businesstype=cz";

                _sellUrl1 = _rootUrl + "/magent/house/houselist.aspx?flag=1&businesstype=cs";
                _sellUrl2 = _rootUrl + "/magent/house/houselist.aspx?flag=2&businesstype=cs";
            }

            // Rent pages are crawled in full before sale pages, and LoadViewDataOverHandler fires
            // only after both.
            NextPage(_rentUrl1, HouseDataType.Rent);
            NextPage(_sellUrl1, HouseDataType.Sell);
            LoadViewDataOverHandler();
        }

        private void NextPage(string startPage, HouseDataType dataType)
        {
            HtmlDocument htmlDoc = null;
            string url = startPage;

            // The null check lets the first pass load startPage as it is; each later pass replaces
            // url with the next-page link of the page just read, and the loop ends when none is
            // found.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, out url))
            {
                try
                {
                    var strPage = PostHelper.DownloadString(url);
                    htmlDoc = HtmlDocument.Create(strPage);
                    HtmlElement maintb = null;
                    // Listings sit in the rows of the table with id maintb; a page without that
                    // table adds nothing but is still used for paging.
                    if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.id, "table", "maintb", ref maintb))
                    {
                        var trList = maintb.GetElementsByTagName("tr");
                        foreach (var tr in trList)
                        {
                            HtmlElement td = null;
                            if (OpenlabHtmlHelper.TryGetHtmlElement(tr, TryGetHEByTagEnum.id, "td", "lineheight1", ref td))
                            {
                                HtmlElement link = null;
                                if (OpenlabHtmlHelper.TryGetHtmlElement(td, TryGetHEByTagEnum.id, "a", "blue", ref link))
                                {
                                    string simpleInfo = string.Empty;
                                    string href = link.GetAttributeString("href", string.Empty);
                                    // Joins the cell's non-blank lines, each trimmed, with single
                                    // spaces: lines 'A', '  ', 'B' give 'A B '. The text is then
                                    // cut at '(' to form the summary.
                                    var strArr = td.Text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (var item in strArr)
                                    {
                                        if (!string.IsNullOrEmpty(item.Trim()))
                                        {
                                            simpleInfo += item.Trim() + " ";
                                        }
                                    }
                                    CrawlHelper.TrySubString(simpleInfo,string.Empty, "(", ref simpleInfo);
                                    // Rows that lack a link or a summary are skipped.
                                    if (!string.IsNullOrEmpty(simpleInfo) && !string.IsNullOrEmpty(href))
                                    {
                                        var importData = new ImportDataItem();
                                        importData.ViewData = new ViewData
                                        {
                                            Url = href,
                                            SimpleInfo = simpleInfo,
                                            Type = dataType,
                                        };
                                        ImportData.Add(importData);
                                        // Each item is stored in ImportData first and then
                                        // announced to listeners as soon as it is found.
                                        GetNewViewDataHandler(importData);
                                    }
                                }                               
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A page that fails is logged and ends this list, as its next link is unknown.
                    RemindLogManager.Error("SoufunImport NextPage error", ex);
                    break;
                }
                // Waits three seconds between page requests.
                SimpleThread.SleepBySeconds(3);
            }
        }

        private bool TryGetNextPageUrl(HtmlDocument htmlDoc, out string url)
        {
            url = string.Empty;
            // A quick text check avoids scanning every anchor on pages that have no next-page
            // label.
            if (htmlDoc.HTML.Contains("下一页"))
            {
                var links = htmlDoc.GetElementsByTagName("a");
                foreach (var link in links)
                {
                    if (CrawlHelper.EqualsString(link.Text, "下一页"))
                    {
                        // The href is appended to the root as it is, so it is taken as a
                        // root-relative path.
                        url = _rootUrl + link.GetAttributeString("href", string.Empty);
                        break;
                    }
                }
            }

            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Pauses ten seconds before parsing. SouFunHouseBrowser fills the record using the
            // rent or sale type of ImportData.CurrImportItem, which must not be null here.
            SimpleThread.SleepBySeconds(10);
            var houseData = new SouFunSpiderForBrowser() { Id = Guid.NewGuid().ToString() };
            SouFunHouseBrowser.SetData(ImportData.CurrImportItem.ViewData.Type, houseData, html);
            return houseData;
        }
    }
}
