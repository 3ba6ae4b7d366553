/*
 * End-to-end tests that run each site importer against the local server SiteStandIn starts,
 * reaching it through the process-wide default proxy. Each listing test loads both lists, checks
 * their sizes across pages, then selects by keyword and imports, checking the parsed title, price
 * or area. The anjuke import is loaded once and shared by its two tests through a class fixture.
 * The unreachable test swaps the shared proxy, so it runs in its own collection with parallel runs
 * turned off, and the last test drives the program's entry point with a bad key.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using HouseClient.WebInfoImport;
using Xunit;

namespace HouseClient.Tests
{
    public class SoufunTests
    {
        [Fact]
        public void ListsBothListsAcrossPagesAndImportsTheSelectedListing()
        {
            // The start address is downloaded through the importer's own session before listing,
            // so any cookies it sets are in the container that LoadViewList uses.
            var import = SiteStandIn.LoadList("soufun", "http://esf.soufun.com/magent/");
            Assert.Equal(3, import.ImportData.RentList.Count);
            Assert.Single(import.ImportData.SellList);
            // ImportOne calls Single on SelectList, so the keyword must match exactly one listing
            // across both lists, or the test fails.
            var house = SiteStandIn.ImportOne(import, "滨江");
            Assert.Equal("滨江公寓 三室", house.Title);
            Assert.Equal("6800元/月", house.Price);
            Assert.Equal("130平米", house.Area);
        }
    }

    public class Tc58vipTests
    {
        [Fact]
        public void ListsBothListsAcrossPagesAndImportsTheSelectedListing()
        {
            var import = SiteStandIn.LoadList("58vip");
            // Contains is used rather than a count, so only the presence of this listing is
            // checked for the rent list.
            Assert.Contains(import.ImportData.RentList, item => item.ViewData.SimpleInfo.Contains("长风小区"));
            Assert.Single(import.ImportData.SellList);
            var house = SiteStandIn.ImportOne(import, "长风");
            Assert.Equal("长风小区 三室", house.Title);
            Assert.Equal("5600元/月", house.Price);
        }
    }

    public class GanjiVipTests
    {
        [Fact]
        public void ListsBothListsAcrossPagesAndImportsTheSelectedListing()
        {
            var import = SiteStandIn.LoadList("ganjivip");
            Assert.Equal(3, import.ImportData.RentList.Count);
            Assert.Single(import.ImportData.SellList);
            var house = SiteStandIn.ImportOne(import, "康健");
            Assert.Equal("康健小区 一室", house.Title);
            Assert.Equal("38平米", house.Area);
        }
    }

    public class LejuTests
    {
        [Fact]
        public void ListsBothListsAcrossPagesAndImportsTheSelectedListing()
        {
            var import = SiteStandIn.LoadList("sinaleju");
            Assert.Contains(import.ImportData.RentList, item => item.ViewData.SimpleInfo.Contains("漕河泾公寓"));
            Assert.Single(import.ImportData.SellList);
            // This import takes at least ten seconds, because LejuImport.GetCurrentHouseData
            // pauses before it parses.
            var house = SiteStandIn.ImportOne(import, "漕河泾");
            Assert.Equal("漕河泾公寓 三室", house.Title);
            Assert.Equal("7200元/月", house.Price);
        }
    }

    /// <summary>
    /// xUnit creates this once for AnjukeTests, so LoadList runs once and both tests read the same
    /// importer and cookie container.
    /// </summary>
    public class AnjukeFixture
    {
        public readonly WebInfoImportBase Import = SiteStandIn.LoadList("anjuke");
    }

    public class AnjukeTests : IClassFixture<AnjukeFixture>
    {
        private readonly WebInfoImportBase _import;

        public AnjukeTests(AnjukeFixture fixture)
        {
            _import = fixture.Import;
        }

        [Fact]
        public void ListsRentAndSaleRowsOfEachFormAndImportsTheSelectedListing()
        {
            Assert.Single(_import.ImportData.RentList);
            // The sale items are compared by Url as a sequence, which checks both the number of
            // rows and their order.
            Assert.Equal(new[] { "http://shanghai.anjuke.com/prop/view/11", "http://shanghai.anjuke.com/prop/view/12" },
                _import.ImportData.SellList.Select(item => item.ViewData.Url));
            var house = SiteStandIn.ImportOne(_import, "联洋");
            Assert.Equal("联洋花园 一室", house.Title);
            Assert.Equal("4200元/月", house.Price);
        }

        [Fact]
        public void KeepsThePreviewLoginCookieForEveryAnjukeHost()
        {
            // The container is read for two different host names, and both must give the same
            // login cookie, so it was stored for a domain that covers both hosts.
            Assert.Equal("login1", _import.PostHelper.FindCookie("http://shanghai.zu.anjuke.com/", "ajk_broker").Value);
            Assert.Equal("login1", _import.PostHelper.FindCookie("http://shanghai.anjuke.com/", "ajk_broker").Value);
        }
    }

    /// <summary>
    /// Parallel runs are turned off for this collection, so its proxy swap cannot affect site tests
    /// running at the same time.
    /// </summary>
    [CollectionDefinition("Unreachable", DisableParallelization = true)]
    public class UnreachableCollection
    {
    }

    // Points the shared proxy at a closed port, so it runs apart from the other site tests.
    [Collection("Unreachable")]
    public class UnreachableSiteTests
    {
        [Theory]
        [InlineData("soufun")]
        [InlineData("58vip")]
        [InlineData("ganjivip")]
        [InlineData("sinaleju")]
        public void ListingEndsWhenThePagesCannotBeLoaded(string key)
        {
            // Forces Start to have run, so the proxy saved below is the one that points at the
            // server, and the finally block puts that proxy back.
            _ = SiteStandIn.Port.Value;
            var proxy = WebRequest.DefaultWebProxy;
            // FreePort returns a port with nothing listening, so every request from this point
            // fails to connect.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + SiteStandIn.FreePort());
            try
            {
                var import = ImportCreateManager.Create(key);
                // Listing must end within 20 seconds, which requires each importer to stop paging
                // on the download error rather than retry or keep waiting.
                Assert.True(Task.Run(import.LoadViewList).Wait(TimeSpan.FromSeconds(20)));
                // The first page never loads, so no rent item can be stored.
                Assert.Empty(import.ImportData.RentList);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void UnknownKeyPrintsTheValidKeys()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main takes a string array, so that array is wrapped in the object array that
                // Invoke expects; the console is restored in finally so no other test's output is
                // captured here.
                typeof(ImportCreateManager).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "nosuchsite" } });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Unknown site key 'nosuchsite'. Valid keys: soufun, anjuke, sinaleju, 58vip, ganjivip.", output.ToString());
        }
    }
}
