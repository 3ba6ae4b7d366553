/*
 * Collects a 58 VIP agent's rent and sale listings by paging through two listing roots, rent
 * first. NextPage reads every ul with class infor_tab and takes the link and text of its second
 * item. It asks TryGetNextPageUrl for the next page link, resolved against the root of the list
 * being read. Pages are decoded as UTF-8, and GetCurrentHouseData parses a chosen detail page into
 * a house record.
 */
using System;
using System.Text;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoImport.Website
{
    public class Tc58vipImport : WebInfoImportBase
    {
        private string _rentRootUrl = "http://fang.vip.58.com/fangyuan/8/";
        private string _sellRootUrl = "http://fang.vip.58.com/fangyuan/12/";

        public Tc58vipImport(string key)
            : base(key)
        {
            Encoding =  Encoding.UTF8;
        }

        public override void LoadViewList()
        {
            NextPage(_rentRootUrl, HouseDataType.Rent);
            NextPage(_sellRootUrl, HouseDataType.Sell);
            LoadViewDataOverHandler();
        }

        private void NextPage(string startPage, HouseDataType dataType)
        {
            HtmlDocument htmlDoc = null;
            string url = startPage;

            // The first pass loads startPage; later passes follow the next-page link found in the
            // page just read.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, dataType, out url))
            {
                try
                {
                    var strPage = PostHelper.DownloadString(url);
                    htmlDoc = HtmlDocument.Create(strPage);
                    var uls = htmlDoc.GetElementsByTagName("ul");
                    foreach (var ul in uls)
                    {
                        // Each listing is a ul with class infor_tab; all other lists are skipped.
                        if (!CrawlHelper.EqualsString(ul.CssClass, "infor_tab"))
                        {
                            continue;
                        }
                        var lis = ul.GetElementsByTagName("li");
                        // The second li holds the title link and the description, so lists with
                        // fewer than two items are ignored.
                        if (lis.Count > 1)
                        {
                            var liDet = lis[1];
                            HtmlElement link = null;
                            if (OpenlabHtmlHelper.TryGetTopHtmlElement(liDet, "a", ref link))
                            {
                                var href = link.GetAttributeString("href", string.Empty);
                                // The summary is the whole text of the li with HTML cleared, so it
                                // includes the title.
                                var simpleInfo = CrawlHelper.ClearHTML(liDet.Text);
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
                                    GetNewViewDataHandler(importData);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RemindLogManager.Error("Tc58vipImport NextPage error", ex);
                    break;
                }
                // Three-second pause between pages.
                SimpleThread.SleepBySeconds(3);
            }
        }

        private bool TryGetNextPageUrl(HtmlDocument htmlDoc, HouseDataType dataType, out string url)
        {
            url = string.Empty;
            HtmlElement next = null;
            // The next-page anchor is looked up by the name 下一页; an anchor with an empty href ends
            // the paging.
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.name, "a", "下一页", ref next))
            {
                if (!string.IsNullOrEmpty(next.GetAttributeString("href", "")))
                {
                    // The href is resolved against the rent or sale root, whichever list is being
                    // paged.
                    url = dataType == HouseDataType.Rent ? CrawlHelper.CombineUrl(_rentRootUrl, next.GetAttributeString("href", string.Empty)) : CrawlHelper.CombineUrl(_sellRootUrl, next.GetAttributeString("href", string.Empty));
                }
            }
            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds, then TC58SpiderForBrowser parses the HTML; the rent or sale type
            // is not passed.
            SimpleThread.SleepBySeconds(10);
            var houseData = new TC58SpiderForBrowser() { Id = Guid.NewGuid().ToString() };
            houseData.SetData(html);
            return houseData;
        }
    }
}
