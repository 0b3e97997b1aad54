/*
 * Declares the service-side contract, where each stock query takes one request model carrying the
 * dealer code and default filters, and answers with a PostModelResponse subtype whose
 * ExceptionJson reports a failed call.
 */
using Prometheus.Transports.Data.Model;

namespace Prometheus.Transports.Data.Interface
{
    /// <summary>
    /// The transport service's endpoints, one request model each, as TransportProvider posts them.
    /// </summary>
    public interface ITransportController
    {
        PostModelResponseString FiltersParametersToString(FiltersParametersToStringModel model);
        PostModelResponseListTransport GetAllVehicles(GetAllVehiclesModel model);
        PostModelResponseDictionarystringMapPathInfo GetPathSegmentsMap(GetPathSegmentsMapModel model);
        PostModelResponseListTransport GetSameTransports(GetSameTransportsModel model);
        PostModelResponseListTransport GetStockFilteredDTO(GetStockFilteredDTOModel model);
        PostModelResponsePaginatedStockFilteredDTOModel GetPaginatedStockFilteredDTO(GetPaginatedStockFilteredDTOModel model);
        PostModelResponseStockSummaryDTO GetStockSummary(GetStockSummaryModel model);
        PostModelResponseTransport GetTransport(GetTransportModel model);
        PostModelResponseTransport GetTransportSold(GetTransportSoldModel model);
        /// <summary>
        /// The only call that takes the bare dealer code instead of a model; ClearVehiclesCacheV2
        /// takes the same code inside a CodConcModel.
        /// </summary>
        Philoctetes.Model.PostModelResponse ClearVehiclesCache(int CodConc);
        Philoctetes.Model.PostModelResponse ClearVehiclesCacheV2(CodConcModel model);
    }
}
