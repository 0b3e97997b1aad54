/*
 * Declares the client-side view of one dealer's stock. It has the same queries as
 * ITransportController, but with plain parameters and their defaults, and results come unwrapped
 * from their response envelopes. The dealer code and default filters are fixed when a provider is
 * built, not passed per call. The tests run both implementations against the same service and
 * expect the same answers, and the caching one must also return the same list instance for a
 * repeated read until ClearVehiclesCache.
 */
using Prometheus.Transports.Data.Model;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Vehicles;
using ZalraDor.Utility.Const;
using ZalraDor.Utility.model;
using System.Collections.Generic;

namespace Prometheus.Transports.Data.Interface
{
    /// <summary>
    /// One dealer's stock requests, as TwinProvider and TwinCacheProvider serve them.
    /// </summary>
    public interface ITransportService
    {
        /// <summary>
        /// Returns readable text of the call's filters followed by the dealer's default filters;
        /// the tests expect "ford up to 20000.0, Fiat" for brand ford and maxPrice 20000 with a
        /// default brand of Fiat.
        /// </summary>
        string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false, VehiclesType? vehiclesType = default);
        List<Transport> GetAllVehicles(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false, bool? smallDto = default);
        Dictionary<string, MapPathInfo> GetPathSegmentsMap(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false, VehiclesType? vehiclesType = default);
        /// <summary>
        /// max caps the number of vehicles returned, 8 by default; for 4201 the tests expect 4203
        /// then 4205, with 4201 itself left out.
        /// </summary>
        List<Transport> GetSameTransports(long sameVehicleUID, int max = 8, string onlyMacroUsageCode = "",
                                          bool sameBodyCode = false, bool sameBodyNearPrice = true,
                                          bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false,
                                          bool SameBody = false, bool onlyNearPrive = false,
                                          bool randomVehicle = false, bool onlyWithPhoto = false,
                                          bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false,
                                          VehiclesType? vehiclesType = default, bool? smallDto = default);
        List<Transport> GetStockFilteredDTO(FiltersDTO filter, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcicty = false, VehiclesType? vehiclesType = default, OrderExtendedType orderExtra = OrderExtendedType.Default, bool? smallDto = default);
        /// <summary>
        /// The tests expect page 2 of a six-vehicle stock at a _PageSize of 4 to hold the last two
        /// vehicles, with pageIndex 2 and pageCount (6 + 4 - 1) / 4 = 2.
        /// </summary>
        PostModelResponsePaginatedStockFilteredDTOModel GetPaginatedStockFilteredDTO(int? page, FiltersDTO filter, string path, Dictionary<string, string> addedRouteValues, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcicty = false, VehiclesType? vehiclesType = default, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10, OrderExtendedType _orderExtra = OrderExtendedType.Default, bool? smallDto = default);
        /// <summary>
        /// filters defaults to null, so a plain call summarises the dealer's whole stock: count,
        /// lowest price and highest price.
        /// </summary>
        StockSummaryDTO GetStockSummary(FiltersDTO filters = null, bool slider = false, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool onlyMotorCycles = false, bool applyScarcicty = false, bool isDWSFordStock = true, bool includeAccessories = false, VehiclesType? vehiclesType = default);
        Transport GetTransport(long uid, bool filterStockWithDealerPolicies = false, bool isMotorCycle = false, VehiclesType? vehiclesType = default);
        Transport GetTransportSold(long uid, VehiclesType? vehiclesType = default);
        /// <summary>
        /// The tests expect true from both providers, and after it the caching provider returns a
        /// new list for a read it had kept.
        /// </summary>
        bool ClearVehiclesCache();
    }
}
