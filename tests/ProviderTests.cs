/*
 * Tests the providers end to end against a live HTTP service. An xUnit class fixture builds the
 * TransportServiceApp service once, starts it on a loopback port the OS picks, and stops it after
 * the class. Each theory runs once per provider name in Providers, and Service builds the matching
 * provider for a dealer code and optional default filters, so both providers must give the same
 * answers, all of which follow from stock.json. Further tests check that TwinCacheProvider keeps
 * the same list instance until ClearVehiclesCache, that a service error becomes an exception and
 * leaves the cache empty, and that TransportProvider's ClearVehiclesCache sends the bare dealer
 * code.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using Prometheus.Transports.Data.Interface;
using Prometheus.Transports.Data.Model;
using Prometheus.Transports.Provider.Provider;
using TransportService;
using ZalraDor.Utility.model;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Prometheus.Transports.Provider.Tests
{
    /// <summary>
    /// The stand-in transport service, started once on a free loopback port.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, so runs don't collide on a fixed one; the Logging
        /// argument keeps the output to warnings and above.
        /// </summary>
        public readonly WebApplication App = TransportServiceApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });

        public ServiceFixture()
        {
            // Start blocks until the server is listening, so tests can send requests as soon as
            // the fixture exists.
            App.Start();
        }

        public void Dispose()
        {
            // xUnit disposes a class fixture after the last test of the class, so the server runs
            // across all of them.
            App.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Each job through TwinProvider and TwinCacheProvider, with values that follow from stock.json.
    /// </summary>
    public class ProviderTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Names rather than instances, so each theory case builds its own provider and its own
        /// cache, and no state leaks between cases.
        /// </summary>
        public static TheoryData<string> Providers => new TheoryData<string>() { nameof(TwinProvider), nameof(TwinCacheProvider) };

        private readonly string _url;

        public ProviderTests(ServiceFixture service)
        {
            // After Start, App.Urls holds the address that was actually bound, with the port the
            // OS chose.
            _url = service.App.Urls.First();
        }

        /// <summary>
        /// Dealer 42 is the one most tests read; the caching provider gets a fresh MemoryCache
        /// unless a test passes one in to inspect it.
        /// </summary>
        private ITransportService Service(string provider, FiltersDTO filtersDefault = null, int codConc = 42, IMemoryCache cache = null)
        {
            if (provider == nameof(TwinProvider))
                return new TwinProvider(codConc, _url, filtersDefault);
            var options = new TwinCacheProviderOptions() { codConc = codConc, urlServerTransportProvicer = _url };
            return new TwinCacheProvider(options, cache ?? new MemoryCache(new MemoryCacheOptions()), filtersDefault);
        }

        [Theory, MemberData(nameof(Providers))]
        public void FiltersParametersToString_RendersFiltersThenDefaults(string provider)
        {
            var service = Service(provider, new FiltersDTO() { brand = "Fiat" });
            Assert.Equal("ford up to 20000.0, Fiat", service.FiltersParametersToString(new FiltersDTO() { brand = "ford", maxPrice = 20000 }));
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetAllVehicles_ForwardsDealerAndDefaultFilters(string provider)
        {
            // Dealer 7 with a default maxPrice of 18000: getting only 701 and 703 shows that both
            // the dealer code and the default filter reach the service.
            var service = Service(provider, new FiltersDTO() { maxPrice = 18000 }, codConc: 7);
            Assert.Equal(new long[] { 701, 703 }, service.GetAllVehicles().Select(transport => transport.uid));
            // Different arguments must not share a result, so a list cached for one set of
            // arguments is not handed out for another.
            Assert.NotSame(service.GetAllVehicles(), service.GetAllVehicles(onlyMotorCycles: true));
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetPathSegmentsMap_CountsEachBrand(string provider)
        {
            var dict = Service(provider).GetPathSegmentsMap();
            // Keys are lower-case brands while brand keeps the stock's own spelling: the lookup
            // key is "ford" and the value reads "Ford".
            Assert.Equal(new[] { "fiat", "ford", "volkswagen" }, dict.Keys.OrderBy(key => key));
            Assert.Equal("Ford", dict["ford"].brand);
            Assert.Equal(2, dict["ford"].count);
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetSameTransports_SameBodyNearestPriceFirst(string provider)
        {
            Assert.Equal(new long[] { 4203, 4205 }, Service(provider).GetSameTransports(4201).Select(transport => transport.uid));
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetStockFilteredDTO_AppliesFilter(string provider)
        {
            var transportList = Service(provider).GetStockFilteredDTO(new FiltersDTO() { brand = "ford", maxPrice = 20000 });
            // Both filter fields apply together: only one Ford of dealer 42 costs 20000 or less.
            Assert.Equal(4203, Assert.Single(transportList).uid);
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetPaginatedStockFilteredDTO_ReturnsRequestedPage(string provider)
        {
            var response = Service(provider).GetPaginatedStockFilteredDTO(2, null, "/stock", null, _PageSize: 4);
            // Six vehicles at four a page: page 2 holds the fifth and sixth, 4205 and 4206.
            Assert.Equal(new long[] { 4205, 4206 }, response.transportList.Select(transport => transport.uid));
            Assert.Equal(2, response.pageIndex);
            Assert.Equal(2, response.pageCount);
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetStockSummary_SummarisesStock(string provider)
        {
            var summary = Service(provider).GetStockSummary();
            // With no filter, the summary covers all six vehicles of dealer 42.
            Assert.Equal(6, summary.count);
            Assert.Equal(12900, summary.minPrice);
            Assert.Equal(31900, summary.maxPrice);
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetTransport_FindsVehicleInStock(string provider)
        {
            Assert.Equal("Focus", Service(provider).GetTransport(4203).model);
        }

        [Theory, MemberData(nameof(Providers))]
        public void GetTransportSold_FindsSoldVehicle(string provider)
        {
            Assert.Equal("500", Service(provider).GetTransportSold(4290).model);
        }

        [Theory, MemberData(nameof(Providers))]
        public void ClearVehiclesCache_ReturnsTrue(string provider)
        {
            Assert.True(Service(provider).ClearVehiclesCache());
        }

        [Theory, MemberData(nameof(Providers))]
        public void ServiceError_ThrowsServiceMessageAndCachesNothing(string provider)
        {
            var cache = new MemoryCache(new MemoryCacheOptions());
            // Assert.Throws needs the exact type, so the service's error must surface as a plain
            // Exception, not a subclass, carrying the service's message.
            var exception = Assert.Throws<Exception>(() => Service(provider, cache: cache).GetTransport(9999));
            Assert.Equal("Vehicle 9999 not found", exception.Message);
            // An empty cache after the failure shows the error response was not stored, so a retry
            // cannot be answered from the cache.
            Assert.Equal(0, cache.Count);
        }

        [Fact]
        public void TwinCacheProvider_KeepsReadsUntilCleared()
        {
            var service = Service(nameof(TwinCacheProvider));
            var ford = service.GetStockFilteredDTO(new FiltersDTO() { brand = "ford" });
            // The same instance, not just equal content: the second read has to come from the
            // cache.
            Assert.Same(ford, service.GetStockFilteredDTO(new FiltersDTO() { brand = "ford" }));
            // 20000 parallel reads must all get that same instance, so concurrent hits on a cached
            // key never replace the entry.
            Parallel.For(0, 20000, i => Assert.Same(ford, service.GetStockFilteredDTO(new FiltersDTO() { brand = "ford" })));
            // A different filter is a different entry: the Fiat read returns its own vehicles,
            // 4201 and 4202.
            Assert.Equal(new long[] { 4201, 4202 }, service.GetStockFilteredDTO(new FiltersDTO() { brand = "fiat" }).Select(transport => transport.uid));
            service.ClearVehiclesCache();
            var fetched = service.GetStockFilteredDTO(new FiltersDTO() { brand = "ford" });
            // After the clear, the read goes to the service again and comes back as a new list
            // with the same vehicles.
            Assert.NotSame(ford, fetched);
            Assert.Equal(ford.Select(transport => transport.uid), fetched.Select(transport => transport.uid));
        }

        [Fact]
        public void TransportProvider_ClearVehiclesCacheV1_SendsDealerCode()
        {
            // Posts the bare dealer code 42, and the service echoes it back in its message.
            var response = new TransportProvider(_url).ClearVehiclesCache(42);
            Assert.False(response.HasError());
            // IsType needs the runtime type PostModelResponseString, so the response must be read
            // as that subtype, not only as the PostModelResponse that ITransportController
            // declares.
            Assert.Equal("Vehicles cache of dealer 42 cleared", Assert.IsType<PostModelResponseString>(response).Message);
        }
    }
}
