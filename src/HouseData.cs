/*
 * The house record an importer fills from a listing's detail page, and the listing types.
 * SetData is the one detail-page parse that every site's record shares: the title from the h1,
 * and the values after the 价格： and 面积： labels in the page text.
 */
using System.Text.RegularExpressions;
using HouseClient.WebInfoExtracter;

namespace HouseClient.WebInfoImport
{
    public enum HouseDataType
    {
        Other,
        Rent,
        Sell,
    }

    /// <summary>
    /// 房源数据
    /// </summary>
    public class HouseData
    {
        public string Id;
        public HouseDataType Type;
        public string Title;
        public string Price;
        public string Area;

        public void SetData(string html)
        {
            var h1 = Regex.Match(html, "<h1[^>]*>(.*?)</h1>", RegexOptions.Singleline);
            Title = h1.Success ? CrawlHelper.ClearHTML(h1.Groups[1].Value) : string.Empty;
            var text = CrawlHelper.ClearHTML(html);
            Price = GetLabelValue(text, "价格：");
            Area = GetLabelValue(text, "面积：");
        }

        private static string GetLabelValue(string text, string label)
        {
            var match = Regex.Match(text, Regex.Escape(label) + @"\s*(\S+)");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }
    }
}
