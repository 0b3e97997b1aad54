/*
 * Defines the request bodies posted to the transport service, one per endpoint. Each derives from
 * CodConcModel, so every request carries the dealer code and the dealer's default filters besides
 * the call's own parameters. The other properties mostly mirror the parameters of the matching
 * ITransportService method, with some differences in name and type. They are serialized by
 * Newtonsoft.Json under their own names, so a rename changes the JSON the service receives.
 */
using Zalrador.Core.Services.Financial;
using ZalraDor.Utility.Const;
using ZalraDor.Utility.model;
using System.Collections.Generic;

namespace Prometheus.Transports.Data.Model
{
    /// <summary>
    /// The dealer code and default filters that every request carries.
    /// </summary>
    public class CodConcModel
    {
        /// <summary>
        /// The dealer whose stock the request reads; it travels as the JSON field CodConc.
        /// </summary>
        public int CodConc { get; set; }
        /// <summary>
        /// Default filters sent with every request, separate from a call's own filters or filter
        /// property.
        /// </summary>
        public FiltersDTO FiltersDefault { get; set; }
    }

    public class FiltersParametersToStringModel : CodConcModel
    {
        public FiltersDTO filters { get; set; }
        public bool onlyForH1Tags { get; set; }
        public VehiclesType? vehiclesType { get; set; }
    }

    public class GetAllVehiclesModel : CodConcModel
    {
        /// <summary>
        /// Unset properties take C# defaults (false, 0, null), not ITransportService's defaults, so
        /// a model built without setting this sends false where the method's default is true.
        /// </summary>
        public bool includeNewVehicles { get; set; }
        public bool includeAllAccessories { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool onlyMotorCycles { get; set; }
        /// <summary>
        /// Unlike the nullable smallDto parameter of ITransportService, this is a plain bool, so a
        /// request can carry only true or false here.
        /// </summary>
        public bool smallDto { get; set; }
    }

    public class GetPathSegmentsMapModel : CodConcModel
    {
        public bool includeNewVehicles { get; set; }
        public bool includeAllAccessories { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool onlyMotorCycles { get; set; }
        public VehiclesType? vehiclesType { get; set; }
    }

    public class GetSameTransportsModel : CodConcModel
    {
        public long sameVehicleUID { get; set; }
        /// <summary>
        /// 0 if never set, though ITransportService defaults max to 8.
        /// </summary>
        public int max { get; set; }
        /// <summary>
        /// ITransportService defaults this to the empty string; a model left unset sends null.
        /// </summary>
        public string onlyMacroUsageCode { get; set; }
        public bool sameBodyCode { get; set; }
        public bool sameBodyNearPrice { get; set; }
        public bool sameBodyAndFuel { get; set; }
        public bool sameBodyAndTransmission { get; set; }
        public bool SameBody { get; set; }
        public bool onlyNearPrive { get; set; }
        public bool randomVehicle { get; set; }
        public bool onlyWithPhoto { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public VehiclesType? vehiclesType { get; set; }
        public bool smallDto { get; set; }
    }

    public class GetStockFilteredDTOModel : CodConcModel
    {
        public FiltersDTO filter { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool separatesVehiclesFromVic { get; set; }
        public List<PresetParameters> financialParams { get; set; }
        public bool includeAccessories { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public VehiclesType? vehiclesType { get; set; }
        public OrderExtendedType orderExtra { get; set; }
        public bool smallDto { get; set; }
    }

    public class GetPaginatedStockFilteredDTOModel : CodConcModel
    {
        /// <summary>
        /// page may be null, while pageIndexRequested always holds a number (1 by default in
        /// ITransportService); both are sent.
        /// </summary>
        public int? page { get; set; }
        public FiltersDTO filter { get; set; }
        public string path { get; set; }
        public Dictionary<string, string> addedRouteValues { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool separatesVehiclesFromVic { get; set; }
        public List<PresetParameters> financialParams { get; set; }
        public bool includeAccessories { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public VehiclesType? vehiclesType { get; set; }
        public int pageIndexRequested { get; set; }
        /// <summary>
        /// These carry the values that ITransportService names _PageSize (default 6) and
        /// _PaginationSize (default 10), without the leading underscore.
        /// </summary>
        public int PageSize { get; set; }
        public int PaginationSize { get; set; }
        public OrderExtendedType orderExtra { get; set; }
        public bool smallDto { get; set; }
    }

    public class GetStockSummaryModel : CodConcModel
    {
        public FiltersDTO filters { get; set; }
        public bool slider { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool separatesVehiclesFromVic { get; set; }
        public List<PresetParameters> financialParams { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        /// <summary>
        /// ITransportService defaults isDWSFordStock to true, so a model built by hand and left
        /// unset sends false instead.
        /// </summary>
        public bool isDWSFordStock { get; set; }
        public VehiclesType? vehiclesType { get; set; }
        public bool includeAccessories { get; set; }
    }

    public class GetTransportModel : CodConcModel
    {
        public long uid { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool isMotorCycle { get; set; }
        public VehiclesType? vehiclesType { get; set; }
    }

    public class GetTransportSoldModel : CodConcModel
    {
        /// <summary>
        /// A sold vehicle is asked for by uid and vehiclesType alone, with no dealer-policy or
        /// motorcycle flag.
        /// </summary>
        public long uid { get; set; }
        public VehiclesType? vehiclesType { get; set; }
    }
}
