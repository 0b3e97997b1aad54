// Stand-in for the remote transport service, which can't be had here: each answer is computed
// from the request and the dealers' stock in stock.json; it keeps no cache of its own.
using Microsoft.AspNetCore.Mvc;
using Philoctetes.Model;
using Prometheus.Transports.Data.Interface;
using Prometheus.Transports.Data.Model;
using Zalrador.Core.Services.Vehicles;
using ZalraDor.Utility.model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransportService
{
    [ApiController]
    [Route("Transport/[action]")]
    public class TransportController : ControllerBase, ITransportController
    {
        private readonly Dictionary<int, DealerStock> _dealers;

        public TransportController(Dictionary<int, DealerStock> dealers)
        {
            _dealers = dealers;
        }

        [HttpPost]
        public PostModelResponseString FiltersParametersToString(FiltersParametersToStringModel model)
        {
            var parts = new[] { model.filters, model.FiltersDefault }.Select(filters => Describe(filters, model.onlyForH1Tags));
            return new PostModelResponseString() { Message = string.Join(", ", parts.Where(part => part != "")) };
        }

        [HttpPost]
        public PostModelResponseListTransport GetAllVehicles(GetAllVehiclesModel model)
        {
            return new PostModelResponseListTransport() { transportList = Stock(model).ToList() };
        }

        [HttpPost]
        public PostModelResponseDictionarystringMapPathInfo GetPathSegmentsMap(GetPathSegmentsMapModel model)
        {
            var dict = Stock(model).GroupBy(transport => transport.brand.ToLowerInvariant())
                                   .ToDictionary(group => group.Key, group => new MapPathInfo() { brand = group.First().brand, count = group.Count() });
            return new PostModelResponseDictionarystringMapPathInfo() { dict = dict };
        }

        /// <summary>
        /// The other vehicles in stock with the body of sameVehicleUID, nearest in price first.
        /// </summary>
        [HttpPost]
        public PostModelResponseListTransport GetSameTransports(GetSameTransportsModel model)
        {
            var same = Stock(model).FirstOrDefault(transport => transport.uid == model.sameVehicleUID);
            if (same == null)
                return new PostModelResponseListTransport() { ExceptionJson = Missing(model.sameVehicleUID) };
            var transportList = Stock(model).Where(transport => transport.body == same.body && transport.uid != same.uid)
                                            .OrderBy(transport => Math.Abs(transport.price - same.price))
                                            .Take(model.max);
            return new PostModelResponseListTransport() { transportList = transportList.ToList() };
        }

        [HttpPost]
        public PostModelResponseListTransport GetStockFilteredDTO(GetStockFilteredDTOModel model)
        {
            return new PostModelResponseListTransport() { transportList = Stock(model, model.filter).ToList() };
        }

        [HttpPost]
        public PostModelResponsePaginatedStockFilteredDTOModel GetPaginatedStockFilteredDTO(GetPaginatedStockFilteredDTOModel model)
        {
            var stock = Stock(model, model.filter).ToList();
            int pageIndex = model.page ?? model.pageIndexRequested;
            return new PostModelResponsePaginatedStockFilteredDTOModel()
            {
                transportList = stock.Skip((pageIndex - 1) * model.PageSize).Take(model.PageSize).ToList(),
                pageIndex     = pageIndex,
                pageCount     = (stock.Count + model.PageSize - 1) / model.PageSize
            };
        }

        [HttpPost]
        public PostModelResponseStockSummaryDTO GetStockSummary(GetStockSummaryModel model)
        {
            var prices = Stock(model, model.filters).Select(transport => transport.price).ToList();
            var summary = new StockSummaryDTO() { count = prices.Count, minPrice = prices.DefaultIfEmpty().Min(), maxPrice = prices.DefaultIfEmpty().Max() };
            return new PostModelResponseStockSummaryDTO() { summary = summary };
        }

        [HttpPost]
        public PostModelResponseTransport GetTransport(GetTransportModel model)
        {
            return Found(Stock(model).FirstOrDefault(transport => transport.uid == model.uid), model.uid);
        }

        [HttpPost]
        public PostModelResponseTransport GetTransportSold(GetTransportSoldModel model)
        {
            var sold = _dealers.TryGetValue(model.CodConc, out var dealer) ? dealer.sold : new List<Transport>();
            return Found(sold.FirstOrDefault(transport => transport.uid == model.uid), model.uid);
        }

        [HttpPost]
        public PostModelResponse ClearVehiclesCache([FromBody] int CodConc)
        {
            return new PostModelResponseString() { Message = $"Vehicles cache of dealer {CodConc} cleared" };
        }

        [HttpPost]
        public PostModelResponse ClearVehiclesCacheV2(CodConcModel model)
        {
            return ClearVehiclesCache(model.CodConc);
        }

        /// <summary>
        /// The dealer's stock (empty for an unknown dealer), narrowed by its default filters and
        /// the call's own.
        /// </summary>
        private IEnumerable<Transport> Stock(CodConcModel model, FiltersDTO filters = null)
        {
            var stock = _dealers.TryGetValue(model.CodConc, out var dealer) ? dealer.stock : new List<Transport>();
            return stock.Where(transport => Matches(transport, model.FiltersDefault) && Matches(transport, filters));
        }

        private static bool Matches(Transport transport, FiltersDTO filters)
        {
            return filters == null
                || (string.IsNullOrEmpty(filters.brand) || string.Equals(transport.brand, filters.brand, StringComparison.OrdinalIgnoreCase))
                && (filters.maxPrice == null || transport.price <= filters.maxPrice);
        }

        private static string Describe(FiltersDTO filters, bool onlyForH1Tags)
        {
            if (filters == null)
                return "";
            var parts = new[] { filters.brand, onlyForH1Tags || filters.maxPrice == null ? null : $"up to {filters.maxPrice}" };
            return string.Join(" ", parts.Where(part => !string.IsNullOrEmpty(part)));
        }

        private static PostModelResponseTransport Found(Transport transport, long uid)
        {
            return new PostModelResponseTransport() { transport = transport, ExceptionJson = transport == null ? Missing(uid) : null };
        }

        private static ExceptionJsonModel Missing(long uid)
        {
            return new ExceptionJsonModel() { Message = $"Vehicle {uid} not found" };
        }
    }
}
