/*
 * Tests ImportData's sorting of items by listing type, its case-sensitive keyword filter and its
 * import cursor over SelectList, using items that carry only a type and a summary text.
 */
using HouseClient.WebInfoImport;
using Xunit;

namespace HouseClient.Tests
{
    public class ImportDataTests
    {
        /// <summary>
        /// Builds an item with just the type and SimpleInfo set; Url and HouseData stay null, and
        /// these tests never read them.
        /// </summary>
        private static ImportDataItem Item(HouseDataType type, string info)
        {
            return new ImportDataItem { ViewData = new ViewData { Type = type, SimpleInfo = info } };
        }

        [Fact]
        public void AddStoresByTypeAndDropsOtherTypes()
        {
            var data = new ImportData();
            data.Add(Item(HouseDataType.Rent, "a"));
            data.Add(Item(HouseDataType.Sell, "b"));
            // The Other-type item ends up in neither list, since both Single checks would fail if
            // it were stored.
            data.Add(Item(HouseDataType.Other, "c"));
            Assert.Equal("a", Assert.Single(data.RentList).ViewData.SimpleInfo);
            Assert.Equal("b", Assert.Single(data.SellList).ViewData.SimpleInfo);
        }

        [Fact]
        public void GetViewDataListMatchesKeywordCaseSensitively()
        {
            var data = new ImportData();
            data.Add(Item(HouseDataType.Rent, "Green Garden"));
            // The lowercase "green park" is left out of the result, which shows that the match is
            // case-sensitive.
            data.Add(Item(HouseDataType.Rent, "green park"));
            data.Add(Item(HouseDataType.Sell, "Green Tower"));
            Assert.Equal("Green Garden", Assert.Single(data.GetViewDataList(HouseDataType.Rent, "Green")).ViewData.SimpleInfo);
            // A null keyword returns the SellList object itself, and Assert.Same checks that it is
            // not a filtered copy.
            Assert.Same(data.SellList, data.GetViewDataList(HouseDataType.Sell, null));
            Assert.Empty(data.GetViewDataList(HouseDataType.Sell, "nothing"));
        }

        [Fact]
        public void TryImportNextStepsThroughSelectListAndStopsAtTheEnd()
        {
            var data = new ImportData();
            // Items are put straight into SelectList, because the import cursor walks only that
            // list and not RentList or SellList.
            data.SelectList.Add(Item(HouseDataType.Rent, "a"));
            data.SelectList.Add(Item(HouseDataType.Sell, "b"));
            Assert.False(data.IsOver);
            Assert.True(data.TryImportNext());
            Assert.Equal("a", data.CurrImportItem.ViewData.SimpleInfo);
            Assert.True(data.TryImportNext());
            Assert.Equal("b", data.CurrImportItem.ViewData.SimpleInfo);
            // IsOver turns true as soon as the last item is taken, before any call fails.
            Assert.True(data.IsOver);
            Assert.False(data.TryImportNext());
            // The failed third call is not counted, so the counter stays at 2.
            Assert.Equal(2, data.ImportOverCount);
            Assert.Equal(2, data.ImportAllCount);
        }

        [Fact]
        public void EmptySelectionIsOverFromTheStart()
        {
            // With nothing selected, the data is already over and the counter stays at 0.
            var data = new ImportData();
            Assert.True(data.IsOver);
            Assert.False(data.TryImportNext());
            Assert.Equal(0, data.ImportOverCount);
        }
    }
}
