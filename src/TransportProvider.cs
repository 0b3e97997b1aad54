/*
 * Wraps the remote transport service's operations as typed calls, used by TwinCacheProvider. Each
 * method passes its request model to the base class's Post, together with an endpoint that
 * GetAutomaticUrl builds from the operation's name. It returns the typed response as it is,
 * without checking it for errors, so any error handling falls to the caller.
 */
using Philoctetes.abs.Provider;
using Prometheus.Transports.Data.Interface;
using Prometheus.Transports.Data.Model;

namespace Prometheus.Transports.Provider.Provider
{
    public class TransportProvider : AProvider, ITransportController
    {
        /// <summary>
        /// Both constructors pass the service name "Transport" to the base class. Under C# overload
        /// resolution, a call with no arguments binds to this parameterless constructor. The other
        /// constructor is chosen only when a URL is passed.
        /// </summary>
        public TransportProvider()
            : base("Transport", "https://transport-api.example")
        {
        }

        public TransportProvider(string urlserver = "https://transport-api.example")
            : base("Transport", urlserver)
        {
        }

        /// <summary>
        /// Every method below follows one pattern: the string given to GetAutomaticUrl equals the
        /// method's own name, the request model is the body, and Post's first type argument is the
        /// response type returned. A new operation has to keep these three in step.
        /// </summary>
        public PostModelResponseString FiltersParametersToString(FiltersParametersToStringModel model)
        {
            return Post<PostModelResponseString, FiltersParametersToStringModel>(GetAutomaticUrl("FiltersParametersToString"), model);
        }
        public PostModelResponseListTransport GetAllVehicles(GetAllVehiclesModel model)
        {
            return Post<PostModelResponseListTransport, GetAllVehiclesModel>(GetAutomaticUrl("GetAllVehicles"), model);
        }
        public PostModelResponseDictionarystringMapPathInfo GetPathSegmentsMap(GetPathSegmentsMapModel model)
        {
            return Post<PostModelResponseDictionarystringMapPathInfo, GetPathSegmentsMapModel>(GetAutomaticUrl("GetPathSegmentsMap"), model);
        }
        public PostModelResponseListTransport GetSameTransports(GetSameTransportsModel model)
        {
            return Post<PostModelResponseListTransport, GetSameTransportsModel>(GetAutomaticUrl("GetSameTransports"), model);
        }
        public PostModelResponseListTransport GetStockFilteredDTO(GetStockFilteredDTOModel model)
        {
            return Post<PostModelResponseListTransport, GetStockFilteredDTOModel>(GetAutomaticUrl("GetStockFilteredDTO"), model);
        }
        public PostModelResponsePaginatedStockFilteredDTOModel GetPaginatedStockFilteredDTO(GetPaginatedStockFilteredDTOModel model)
        {
            return Post<PostModelResponsePaginatedStockFilteredDTOModel, GetPaginatedStockFilteredDTOModel>(GetAutomaticUrl("GetPaginatedStockFilteredDTO"), model);
        }
        public PostModelResponseStockSummaryDTO GetStockSummary(GetStockSummaryModel model)
        {
            return Post<PostModelResponseStockSummaryDTO, GetStockSummaryModel>(GetAutomaticUrl("GetStockSummary"), model);
        }
        public PostModelResponseTransport GetTransport(GetTransportModel model)
        {
            return Post<PostModelResponseTransport, GetTransportModel>(GetAutomaticUrl("GetTransport"), model);
        }
        public PostModelResponseTransport GetTransportSold(GetTransportSoldModel model)
        {
            return Post<PostModelResponseTransport, GetTransportSoldModel>(GetAutomaticUrl("GetTransportSold"), model);
        }
        /// <summary>
        /// Unlike the other methods, this one sends the bare dealer code as the body. It returns
        /// the response through the base type PostModelResponse rather than the
        /// PostModelResponseString it asks Post for.
        /// </summary>
        public Philoctetes.Model.PostModelResponse ClearVehiclesCache(int CodConc)
        {
            return Post<PostModelResponseString, int>(GetAutomaticUrl("ClearVehiclesCache"), CodConc);
        }
        public Philoctetes.Model.PostModelResponse ClearVehiclesCacheV2(CodConcModel model)
        {
            return Post<PostModelResponseString, CodConcModel>(GetAutomaticUrl("ClearVehiclesCacheV2"), model);
        }
    }
}
