/*
 * Gathers a Ganji VIP agent's listings by paging through three post lists, two of which are
 * recorded as rentals and one as sales. NextPage reads the item rows of each list table and builds
 * a summary from the title and two gray detail spans. It asks TryGetNextPageUrl for the next link,
 * pausing three seconds between pages. Pages are decoded as UTF-8. GetCurrentHouseData turns a
 * chosen listing's detail HTML into a house record.
 */
using System;
using System.Text;
using Openlab.Utils.Html;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;

namespace HouseClient.WebInfoImport.Website
{
    public class GanjiVipImport : WebInfoImportBase
    {
        /// <summary>
        /// By the calls in LoadViewList, houseType 1 and 3 are loaded as rentals and houseType 5 as
        /// sales.
        /// </summary>
        private string _rentAllUrl = "http://fangvip.ganji.com/post_list.php?houseType=1&";
        private string _rentSeparateUrl = "http://fangvip.ganji.com/post_list.php?houseType=3&";
        private string _sellUrl = "http://fangvip.ganji.com/post_list.php?houseType=5&";

        public GanjiVipImport(string key)
            : base(key)
        {
            Encoding = Encoding.UTF8;
        }

        public override void LoadViewList()
        {
            NextPage(_rentAllUrl, HouseDataType.Rent);
            NextPage(_rentSeparateUrl, HouseDataType.Rent);
            NextPage(_sellUrl, HouseDataType.Sell);
            LoadViewDataOverHandler();
        }

        private void NextPage(string startPage, HouseDataType dataType)
        {
            HtmlDocument htmlDoc = null;
            string url = startPage;

            // The first pass uses startPage; after that, each pass follows the 'next' link of the
            // page just read until none remains.
            while (htmlDoc == null || TryGetNextPageUrl(htmlDoc, out url))
            {
                try
                {
                    var strPage = PostHelper.DownloadString(url);
                    htmlDoc = HtmlDocument.Create(strPage);
                    HtmlElement stbl_infolist = null;
                    if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.id, "table", "stbl-infolist", ref stbl_infolist))
                    {
                        var trList = stbl_infolist.GetElementsByTagName("tr");
                        foreach (var tr in trList)
                        {
                            // Only rows marked data-role='item' are listings; header rows and
                            // other rows are passed over.
                            if (!CrawlHelper.EqualsString(tr.GetAttributeString("data-role", ""), "item"))
                            {
                                continue;
                            }
                            var tdList = tr.GetElementsByTagName("td");
                            // The title link is the top anchor of the third cell, so rows with
                            // fewer than three cells are skipped.
                            if (tdList.Count > 2)
                            {
                                var td_txt = tdList[2];
                                HtmlElement link = null;
                                if (OpenlabHtmlHelper.TryGetTopHtmlElement(td_txt, "a", ref link))
                                {
                                    var href = link.GetAttributeString("href", string.Empty);
                                    var name = link.Text;
                                    HtmlElement detail = null;
                                    if (OpenlabHtmlHelper.TryGetHtmlElement(tr, TryGetHEByTagEnum.id, "p", "fc-gray", ref detail))
                                    {
                                        // The summary joins the title, the second span and then
                                        // the first with '-'. Title 'X' with spans 'a' and 'b'
                                        // gives 'X-b-a'; with only span 'a' it gives 'X-a'.
                                        var simpleInfo = name;
                                        var spanList = detail.GetElementsByTagName("span");
                                        if (spanList.Count > 1)
                                        {
                                            simpleInfo += "-" + spanList[1].Text;
                                        }
                                        if (spanList.Count > 0)
                                        {
                                            simpleInfo += "-" + spanList[0].Text;
                                        }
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
                    }
                }
                catch (Exception ex)
                {
                    // A page that fails is logged and ends this list, as its next link is unknown.
                    RemindLogManager.Error("GanjiVipImport NextPage error", ex);
                    break;
                }
                SimpleThread.SleepBySeconds(3);
            }
        }

        private bool TryGetNextPageUrl(HtmlDocument htmlDoc, out string url)
        {
            url = string.Empty;
            HtmlElement next = null;
            if (OpenlabHtmlHelper.TryGetHtmlElement(htmlDoc, TryGetHEByTagEnum.id, "a", "next", ref next))
            {
                // The href of the anchor with id next is combined with the fangvip.ganji.com host
                // to form the next page address.
                url = CrawlHelper.CombineUrl("http://fangvip.ganji.com", next.GetAttributeString("href", string.Empty));
            }
            return !string.IsNullOrEmpty(url);
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds, then GanjiSpiderForBrowser parses the HTML itself; unlike the
            // Soufun and Anjuke importers, the item's rent or sale type is not passed.
            SimpleThread.SleepBySeconds(10);
            var houseData = new GanjiSpiderForBrowser() { Id = Guid.NewGuid().ToString() };
            houseData.SetData(html);
            return houseData;
        }
    }
}
