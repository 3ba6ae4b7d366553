/*
 * Each site's house record, filled by the shared detail-page parse HouseData.SetData.
 * SouFunHouseBrowser and AnjukeBrowserHouse set the listing's rent or sale type with it.
 */
using HouseClient.WebInfoImport;

namespace HouseClient.WebInfoExtracter.Website
{
    public class SouFunSpiderForBrowser : HouseData
    {
    }

    public class AnjukeSpiderForBrowser : HouseData
    {
    }

    public class GanjiSpiderForBrowser : HouseData
    {
    }

    public class TC58SpiderForBrowser : HouseData
    {
    }

    public class SouFunHouseBrowser
    {
        public static void SetData(HouseDataType type, HouseData data, string html)
        {
            data.Type = type;
            data.SetData(html);
        }
    }

    public class AnjukeBrowserHouse : SouFunHouseBrowser
    {
    }
}
