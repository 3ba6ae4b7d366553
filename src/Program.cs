/*
 * Holds the program's Main entry point. Arguments: a site key, an optional start address that is
 * downloaded first, and an optional keyword. Main creates the site's importer, prints each listing
 * as it is found, selects the rent and sale listings that match the keyword (all when none is
 * given), imports them one at a time and prints each record with its position and the totals.
 */
using System;
using HouseClient.WebInfoExtracter;
using Openlab.Utils.Html;
using HouseClient.WebInfoExtracter.Website;

namespace HouseClient.WebInfoImport
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var key = args.Length > 0 ? args[0] : null;
                var import = ImportCreateManager.Create(key);
                if (import == null)
                {
                    Console.WriteLine("Unknown site key '{0}'. Valid keys: soufun, anjuke, sinaleju, 58vip, ganjivip.", key);
                    return;
                }
                if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
                {
                    import.PostHelper.DownloadString(args[1]);
                }
                var keyword = args.Length > 2 ? args[2] : null;
                var data = import.ImportData;
                import.NewViewData += item => Console.WriteLine("{0}: {1} {2}", item.ViewData.Type, item.ViewData.SimpleInfo, item.ViewData.Url);
                import.LoadViewDataOver += () => Console.WriteLine("Found {0} rent and {1} sale listings.", data.RentList.Count, data.SellList.Count);
                import.LoadViewList();

                data.SelectList.AddRange(data.GetViewDataList(HouseDataType.Rent, keyword));
                data.SelectList.AddRange(data.GetViewDataList(HouseDataType.Sell, keyword));
                while (import.ImportNext())
                {
                    var item = data.CurrImportItem;
                    var house = item.HouseData;
                    Console.WriteLine("{0} of {1}: {2} | {3} | {4} | {5}", data.ImportOverCount, data.ImportAllCount, item.ViewData.Type, house.Title, house.Price, house.Area);
                }
                Console.WriteLine("Imported {0} of {1} selected listings.", data.ImportOverCount, data.ImportAllCount);
            }
            catch (Exception ex)
            {
                RemindLogManager.Error("Import failed", ex);
            }
        }
    }
}
