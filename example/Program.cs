// Dealer 42's stock through TwinCacheProvider, against the transport service at the url given
// as the first argument.
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Prometheus.Transports.Data.Interface;
using Prometheus.Transports.Provider.Provider;
using ZalraDor.Utility.model;
using System;

// args[0] must hold the service's base url; run with no argument, this line throws
// IndexOutOfRangeException before any request is made.
var options = new TwinCacheProviderOptions() { codConc = 42, urlServerTransportProvicer = args[0] };
ITransportService service = new TwinCacheProvider(options, new MemoryCache(new MemoryCacheOptions()));
var filter = new FiltersDTO() { brand = "ford", maxPrice = 20000 };

Print("FiltersParametersToString", service.FiltersParametersToString(filter));
Print("GetAllVehicles", service.GetAllVehicles());
Print("GetPathSegmentsMap", service.GetPathSegmentsMap());
Print("GetSameTransports(4201)", service.GetSameTransports(4201));
Print("GetStockFilteredDTO", service.GetStockFilteredDTO(filter));
// Asks for page 2 at four vehicles a page, with no call filter and no added route values, so the
// page is cut from the dealer's whole stock.
Print("GetPaginatedStockFilteredDTO(page 2 of 4)", service.GetPaginatedStockFilteredDTO(2, null, "/stock", null, _PageSize: 4));
Print("GetStockSummary", service.GetStockSummary());
Print("GetTransport(4203)", service.GetTransport(4203));
Print("GetTransportSold(4290)", service.GetTransportSold(4290));
Print("ClearVehiclesCache", service.ClearVehiclesCache());
try
{
    // A uid the service does not have: the error comes back as an exception, and its message is
    // printed instead of a result.
    service.GetTransport(9999);
}
catch (Exception ex)
{
    Console.WriteLine("GetTransport(9999) failed: " + ex.Message);
}

static void Print(string call, object result)
{
    Console.WriteLine(call + ": " + JsonConvert.SerializeObject(result));
}
