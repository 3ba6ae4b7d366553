/*
 * Collects an Anjuke broker's sale and rent listings from one fixed management page for each kind,
 * without paging. For every listing block it opens a preview page with redirects switched off and
 * copies that response's cookies into the session through GetLoginCookie. It then follows the
 * redirect by hand and reads the public listing link and summary from the preview. Sale listings
 * are read before rent listings, and LoadViewDataOverHandler fires after both. GetCurrentHouseData
 * later fills a house record from a chosen listing's detail HTML.
 */
using System;
using System.Linq;
using Openlab.Utils.Html;
using HouseClient.WebInfoExtracter;
using HouseClient.WebInfoExtracter.Website;
using HousePost;
using System.Net;

namespace HouseClient.WebInfoImport.Website
{
    public class AnjukeImport : WebInfoImportBase
    {
        private string _rootUrl = string.Empty;
        private string _rentUrl = string.Empty;
        private string _sellUrl = string.Empty;      

        public AnjukeImport(string key)
            : base(key)
        {
        }

        public override void LoadViewList()
        {
            // Fixed addresses; only the first page of each list is read.
            _rootUrl = "http://my.anjuke.com";
            _sellUrl = "http://my.anjuke.com/user/broker/sale/homepage";
            _rentUrl = "http://my.anjuke.com/zufang/broker/propmanage/";
            NextPageOfSell(_sellUrl);
            NextPageOfRent(_rentUrl);
            LoadViewDataOverHandler();
        }

        private void NextPageOfRent(string startPage)
        {
            var strPage = PostHelper.DownloadString(startPage);
            HtmlDocument htmlDoc = HtmlDocument.Create(strPage);

            var divs = htmlDoc.GetElementsByTagName("div");
            foreach (var div in divs)
            {
                // Each div with class house-infos is one listing block; other divs are ignored.
                if(CrawlHelper.EqualsString(div.CssClass,"house-infos"))
                {
                    // The three-second pause comes before each listing's preview request, not once
                    // per page.
                    SimpleThread.SleepBySeconds(3);
                    try
                    {
                        var url = string.Empty;
                        string html_detail = null;

                        // The preview address sits in an inline open('...') call; a block without
                        // one leaves url empty and is skipped.
                        CrawlHelper.TrySubString(div.HTML, "open('", "'", ref url);
                        if(!string.IsNullOrEmpty(url))
                        {
                            // Redirects are off for this request so that the Response read by
                            // GetLoginCookie is the reply to url itself. They are switched back on
                            // before any further download.
                            PostHelper.BrowseModel.Redirect = false;
                            html_detail = PostHelper.DownloadString(url);
                            GetLoginCookie(".anjuke.com", PostHelper);
                            PostHelper.BrowseModel.Redirect = true;
                            // When PostHelper.Url no longer equals the requested url, the page at
                            // PostHelper.Url is fetched again with redirects on, and that body
                            // replaces the first one.
                            if (PostHelper.Url != url)
                            { 
                                html_detail = PostHelper.DownloadString(PostHelper.Url);
                            }
                  
                            HtmlDocument detHtmlDoc = HtmlDocument.Create(html_detail);
                            HtmlElement det_inf_link = null;
                            // The listing link is the top anchor inside the div with id
                            // det-inf-link.
                            if (OpenlabHtmlHelper.TryGetHtmlElement(detHtmlDoc, TryGetHEByTagEnum.id, "div", "det-inf-link", ref det_inf_link))
                            {
                                HtmlElement house = null;
                                if(OpenlabHtmlHelper.TryGetTopHtmlElement(det_inf_link, "a", ref house))
                                {
                                    var href = house.GetAttributeString("href", string.Empty);
                                    var simpleInfo = string.Empty;
                                    // The summary is the anchor HTML from the first '>' up to the
                                    // 剩余时间 label. Paragraph ends become commas before tags are
                                    // stripped, so separate lines stay apart.
                                    if (CrawlHelper.TrySubString(house.HTML, ">", "剩余时间", ref simpleInfo))
                                    {
                                        simpleInfo = simpleInfo.Replace("</p>", ",");
                                        simpleInfo = CrawlHelper.ClearHTML(simpleInfo);
                                    }
                                    // No empty check guards this Add, unlike the table-based
                                    // importers, so an item can carry an empty href or summary.
                                    var importData = new ImportDataItem();
                                    importData.ViewData = new ViewData
                                    {
                                        Url = href,
                                        SimpleInfo = simpleInfo,
                                        Type = HouseDataType.Rent,
                                    };
                                    ImportData.Add(importData);
                                    GetNewViewDataHandler(importData);                      
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A listing that fails is logged and the scan moves on to the next block.
                        RemindLogManager.Error("AnjukeImport NextPageOfRent error", ex);
                        PostHelper.BrowseModel.Redirect = true;
                    }
                }
            }
        }

        private void NextPageOfSell(string startPage)
        {
            // The homepage address is also passed as the second argument of DownloadString.
            var strPage = PostHelper.DownloadString(startPage, "http://my.anjuke.com/user/broker/sale/homepage");
            HtmlDocument htmlDoc = HtmlDocument.Create(strPage);
            var divs = htmlDoc.GetElementsByTagName("div");
            foreach (var div in divs)
            {
                if (CrawlHelper.EqualsString(div.CssClass, "house-infos"))
                {
                    SimpleThread.SleepBySeconds(3);
                    try
                    {
                        var url = string.Empty;
                        string html_detail = null;

                        // Tries an openUrl('...') call first; otherwise the id from a turnprop(id)
                        // call builds the preview address. For example, turnprop(12345) gives
                        // ...newproview?proid=12345&status=1.
                        if (!CrawlHelper.TrySubString(div.HTML, "openUrl('", "'", ref url))
                        {
                            var id = string.Empty;
                            if (CrawlHelper.TrySubString(div.HTML, "turnprop(", ")", ref id))
                            {
                                url = string.Format("http://my.anjuke.com/user/broker/sale/newproview?proid={0}&status=1", id);
                            }
                        }

                        if (!string.IsNullOrEmpty(url))
                        {
                            PostHelper.BrowseModel.Redirect = false;
                            html_detail = PostHelper.DownloadString(url);
                            GetLoginCookie(".anjuke.com", PostHelper);
                            PostHelper.BrowseModel.Redirect = true;
                            if (PostHelper.Url != url)
                            {
                                html_detail = PostHelper.DownloadString(PostHelper.Url);
                            }

                            HtmlDocument detHtmlDoc = HtmlDocument.Create(html_detail);
                            HtmlElement prop = null;
                            // Here the link is the anchor with id prop, and the summary comes from
                            // the div with id info, cut before 剩余时间 with each <br/> turned into a
                            // comma. Without the info div the summary stays empty, but the item is
                            // still added.
                            if (OpenlabHtmlHelper.TryGetHtmlElement(detHtmlDoc, TryGetHEByTagEnum.id, "a", "prop", ref prop))
                            {                            
                                var href = prop.GetAttributeString("href", string.Empty);
                                var simpleInfo = string.Empty;
                                HtmlElement info = null;
                                if (OpenlabHtmlHelper.TryGetHtmlElement(detHtmlDoc, TryGetHEByTagEnum.id, "div", "info", ref info))
                                {
                                    if (CrawlHelper.TrySubString(info.HTML, ">", "剩余时间", ref simpleInfo))
                                    {
                                        simpleInfo = simpleInfo.Replace("<br/>", ",");
                                        simpleInfo = CrawlHelper.ClearHTML(simpleInfo);
                                    }
                                }

                                var importData = new ImportDataItem();
                                importData.ViewData = new ViewData
                                {
                                    Url = href,
                                    SimpleInfo = simpleInfo,
                                    Type = HouseDataType.Sell,
                                };
                                ImportData.Add(importData);
                                GetNewViewDataHandler(importData);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RemindLogManager.Error("AnjukeImport NextPageOfSell error", ex);
                        PostHelper.BrowseModel.Redirect = true;
                    }
                }
            }
        }

        protected static void GetLoginCookie(string domain, HousePostData PostHelper)
        {
            foreach (Cookie _cookie in PostHelper.GetCookiesFromReponseHead(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host))
            {
                if (string.IsNullOrEmpty(_cookie.Domain) || _cookie.Domain.Contains(domain))
                {
                    // Rewriting the domain to the given one, such as '.anjuke.com', makes a cookie
                    // that had no domain, or a narrower one such as 'my.anjuke.com', apply to
                    // every host under it.
                    _cookie.Domain = domain;
                    Cookie existCookie = PostHelper.FindCookie("http://www" + domain, _cookie.Name);
                    if (existCookie == null)
                    {
                        PostHelper.SetCookie(new Cookie(_cookie.Name, _cookie.Value, "/", domain));
                    }
                    else
                    {
                        existCookie.Value = _cookie.Value;
                    }
                }
            }
        }

        protected override HouseData GetCurrentHouseData(string url, string html)
        {
            // Waits ten seconds. AnjukeBrowserHouse then fills a new record that has a fresh Guid
            // id, using the rent or sale type of ImportData.CurrImportItem.
            SimpleThread.SleepBySeconds(10);
            var houseData = new AnjukeSpiderForBrowser() { Id = Guid.NewGuid().ToString() };
            AnjukeBrowserHouse.SetData(ImportData.CurrImportItem.ViewData.Type, houseData, html);
            return houseData;
        }
    }
}
