/*
 * Implements the transport service as a thin client that forwards every query to a
 * TransportProvider created from a server URL. Each public method copies its arguments into a
 * request model, adds the dealer code and default filters fixed at construction, sends it, and
 * passes the response to CheckPostModel. A response that reports an error becomes an exception;
 * otherwise the method returns one field of the response, or the whole response in the paginated
 * case. The instance's state is set once in the constructor and only read afterwards, so calls
 * need no particular order.
 */
using Prometheus.Transports.Data.Interface;
using Prometheus.Transports.Data.Model;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Vehicles;
using ZalraDor.Utility.Const;
using ZalraDor.Utility.model;
using System.Collections.Generic;

namespace Prometheus.Transports.Provider.Provider
{
    /// <summary>
    /// Every public method follows the same pattern: build a request, send it, check it, and unwrap
    /// the result. A new operation should keep the CheckPostModel call before reading any response
    /// field.
    /// </summary>
    public class TwinProvider : ITransportService
    {
        /// <summary>
        /// Dealer code copied into every request model, so all calls made through one instance
        /// target the same dealer.
        /// </summary>
        private int CodConc;
        /// <summary>
        /// Fallback for the nullable smallDto argument on the methods that accept one; it is fixed
        /// for the instance's lifetime.
        /// </summary>
        private bool defaultSmallDto;
        /// <summary>
        /// Default filters sent with every request next to any per-call filters; it may be null
        /// when the constructor's default is used.
        /// </summary>
        private FiltersDTO _filtersDefault;
        /// <summary>
        /// Created once per instance and shared by all calls.
        /// </summary>
        private TransportProvider _transportProvider;

        #region Constructor
        /// <summary>
        /// The URL is passed to TransportProvider exactly as given, including null when omitted. No
        /// request is sent here.
        /// </summary>
        public TwinProvider(int codConc, string urlServerTransportProvicer = null, FiltersDTO filtersDefault = null, bool smallDto = false)
        {
            this.CodConc            = codConc;
            this.defaultSmallDto    = smallDto;
            this._filtersDefault    = filtersDefault;
            this._transportProvider = new TransportProvider(urlServerTransportProvicer);
        }
        #endregion

        /// <summary>
        /// Returns the response's Message text. Because CheckPostModel runs first, the text is only
        /// returned when no error was reported.
        /// </summary>
        public string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false, VehiclesType? vehiclesType = default)
        {
            var responseModel = _transportProvider.FiltersParametersToString(new FiltersParametersToStringModel()
            {
                CodConc            = this.CodConc,
                FiltersDefault     = this._filtersDefault,
                filters            = filters,
                onlyForH1Tags      = onlyForH1Tags,
                vehiclesType       = vehiclesType
            });
            // Throws before Message is read if the server flagged an error.
            this.CheckPostModel(responseModel);
            return responseModel.Message;
        }

        /// <summary>
        /// A smallDto of null means "use the instance default". For example, an instance built with
        /// smallDto true sends true when this is called with null, but sends false when called with
        /// false.
        /// </summary>
        public List<Transport> GetAllVehicles(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false, bool? smallDto = default)
        {
            var responseModel = _transportProvider.GetAllVehicles(new GetAllVehiclesModel()
            {
                CodConc                     = this.CodConc,
                FiltersDefault              = this._filtersDefault,
                includeNewVehicles          = includeNewVehicles,
                includeAllAccessories       = includeAllAccessories,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                onlyMotorCycles             = onlyMotorCycles,
                smallDto                    = smallDto ?? defaultSmallDto,
            });
            // On error this throws, so the caller never receives a list from a failed response.
            this.CheckPostModel(responseModel);
            return responseModel.transportList;
        }

        /// <summary>
        /// Returns the response's dictionary keyed by string. Unlike GetAllVehicles, this request
        /// carries a vehiclesType and no smallDto flag.
        /// </summary>
        public Dictionary<string, MapPathInfo> GetPathSegmentsMap(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false, VehiclesType? vehiclesType = default)
        {
            var responseModel = _transportProvider.GetPathSegmentsMap(new GetPathSegmentsMapModel()
            {
                CodConc                       = this.CodConc,
                FiltersDefault                = this._filtersDefault,
                includeNewVehicles            = includeNewVehicles,
                includeAllAccessories         = includeAllAccessories,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                onlyMotorCycles               = onlyMotorCycles,
                vehiclesType                  = vehiclesType
            });
            this.CheckPostModel(responseModel);
            return responseModel.dict;
        }

        /// <summary>
        /// The flags and the max count (default 8) are forwarded unchanged; how they combine is
        /// decided by the receiving service. smallDto falls back to the instance default as in
        /// GetAllVehicles.
        /// </summary>
        public List<Transport> GetSameTransports(long sameVehicleUID, int max = 8, string onlyMacroUsageCode = "",
                                                 bool sameBodyCode = false, bool sameBodyNearPrice = true,
                                                 bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false,
                                                 bool SameBody = false, bool onlyNearPrive = false,
                                                 bool randomVehicle = false, bool onlyWithPhoto = false,
                                                 bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false,
                                                 VehiclesType? vehiclesType = default, bool? smallDto = default)
        {
            // The request identifies the reference vehicle by sameVehicleUID and carries every
            // comparison flag of this method.
            var responseModel = _transportProvider.GetSameTransports(new GetSameTransportsModel()
            {
                CodConc                       = this.CodConc,
                FiltersDefault                = this._filtersDefault,
                sameVehicleUID                = sameVehicleUID,
                max                           = max,
                onlyMacroUsageCode            = onlyMacroUsageCode,
                sameBodyCode                  = sameBodyCode,
                sameBodyNearPrice             = sameBodyNearPrice,
                sameBodyAndFuel               = sameBodyAndFuel,
                sameBodyAndTransmission       = sameBodyAndTransmission,
                SameBody                      = SameBody,
                onlyNearPrive                 = onlyNearPrive,
                randomVehicle                 = randomVehicle,
                onlyWithPhoto                 = onlyWithPhoto,
                onlyMotorCycles               = onlyMotorCycles,
                applyScarcicty                = applyScarcicty,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                vehiclesType                  = vehiclesType,
                smallDto                      = smallDto ?? defaultSmallDto,
            });
            this.CheckPostModel(responseModel);
            return responseModel.transportList;
        }

        /// <summary>
        /// Sends the caller's filter alongside the instance's default filters, plus optional
        /// financial presets and an ordering mode that defaults to OrderExtendedType.Default.
        /// </summary>
        public List<Transport> GetStockFilteredDTO(FiltersDTO filter, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcicty = false, VehiclesType? vehiclesType = default, OrderExtendedType orderExtra = OrderExtendedType.Default, bool? smallDto = default)
        {
            var responseModel = _transportProvider.GetStockFilteredDTO(new GetStockFilteredDTOModel()
            {
                CodConc                       = this.CodConc,
                FiltersDefault                = this._filtersDefault,
                filter                        = filter,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                separatesVehiclesFromVic      = separatesVehiclesFromVic,
                financialParams               = financialParams,
                includeAccessories            = includeAccessories,
                onlyMotorCycles               = onlyMotorCycles,
                applyScarcicty                = applyScarcicty,
                vehiclesType                  = vehiclesType,
                orderExtra                    = orderExtra,
                smallDto                      = smallDto ?? defaultSmallDto,
            });
            // The transport list is read only after the error check passes.
            this.CheckPostModel(responseModel);
            return responseModel.transportList;
        }

        /// <summary>
        /// Both the nullable page and pageIndexRequested (default 1) are forwarded. Page size
        /// defaults to 6 and pagination size to 10; the underscore-named parameters map to
        /// PageSize, PaginationSize and orderExtra. path and addedRouteValues are passed through as
        /// given.
        /// </summary>
        public PostModelResponsePaginatedStockFilteredDTOModel GetPaginatedStockFilteredDTO(int? page, FiltersDTO filter, string path, Dictionary<string, string> addedRouteValues, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcicty = false, VehiclesType? vehiclesType = default, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10, OrderExtendedType _orderExtra = OrderExtendedType.Default, bool? smallDto = default)
        {
            var responseModel = _transportProvider.GetPaginatedStockFilteredDTO(new GetPaginatedStockFilteredDTOModel()
            {
                CodConc                       = this.CodConc,
                FiltersDefault                = this._filtersDefault,
                page                          = page,
                filter                        = filter,
                path                          = path,
                addedRouteValues              = addedRouteValues,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                separatesVehiclesFromVic      = separatesVehiclesFromVic,
                financialParams               = financialParams,
                includeAccessories            = includeAccessories,
                onlyMotorCycles               = onlyMotorCycles,
                applyScarcicty                = applyScarcicty,
                vehiclesType                  = vehiclesType,
                pageIndexRequested            = pageIndexRequested,
                PageSize                      = _PageSize,
                PaginationSize                = _PaginationSize,
                orderExtra                    = _orderExtra,
                smallDto                      = smallDto ?? defaultSmallDto,
            });
            // Unlike the other methods, this returns the full response model rather than one field
            // of it, once the error check has passed.
            this.CheckPostModel(responseModel);
            return responseModel;
        }

        /// <summary>
        /// isDWSFordStock is the only flag of this method that defaults to true; the rest default
        /// to false. filters may be null, and it is sent as such next to the default filters.
        /// </summary>
        public StockSummaryDTO GetStockSummary(FiltersDTO filters = null, bool slider = false, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, List<PresetParameters> financialParams = null, bool onlyMotorCycles = false, bool applyScarcicty = false, bool isDWSFordStock = true, bool includeAccessories = false, VehiclesType? vehiclesType = default)
        {
            var responseModel = _transportProvider.GetStockSummary(new GetStockSummaryModel()
            {
                CodConc                       = this.CodConc,
                FiltersDefault                = this._filtersDefault,
                filters                       = filters,
                slider                        = slider,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                separatesVehiclesFromVic      = separatesVehiclesFromVic,
                financialParams               = financialParams,
                onlyMotorCycles               = onlyMotorCycles,
                applyScarcicty                = applyScarcicty,
                isDWSFordStock                = isDWSFordStock,
                vehiclesType                  = vehiclesType,
                includeAccessories            = includeAccessories
            });
            this.CheckPostModel(responseModel);
            // Returns only the summary part of the response.
            return responseModel.summary;
        }

        /// <summary>
        /// Fetches a single transport by uid. The dealer-policy, motorcycle and vehiclesType
        /// options are forwarded as given.
        /// </summary>
        public Transport GetTransport(long uid, bool filterStockWithDealerPolicies = false, bool isMotorCycle = false, VehiclesType? vehiclesType = default)
        {
            var responseModel = _transportProvider.GetTransport(new GetTransportModel()
            {
                CodConc                       = this.CodConc,
                FiltersDefault                = this._filtersDefault,
                uid                           = uid,
                filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                isMotorCycle                  = isMotorCycle,
                vehiclesType                  = vehiclesType                  
            });
            // A failed lookup surfaces as an exception here, not as a null return.
            this.CheckPostModel(responseModel);
            return responseModel.transport;
        }

        /// <summary>
        /// Uses its own request model that carries only the uid and vehiclesType, along with the
        /// instance's dealer code and default filters.
        /// </summary>
        public Transport GetTransportSold(long uid, VehiclesType? vehiclesType = default)
        {
            var responseModel= _transportProvider.GetTransportSold(new GetTransportSoldModel()
            {
                CodConc        = this.CodConc,
                FiltersDefault = this._filtersDefault,
                uid            = uid,
                vehiclesType   = vehiclesType                
            });
            this.CheckPostModel(responseModel);
            return responseModel.transport;
        }

        /// <summary>
        /// Sends a request made of only the dealer code and default filters to the
        /// ClearVehiclesCacheV2 endpoint.
        /// </summary>
        public bool ClearVehiclesCache()
        {
            var responseModel = _transportProvider.ClearVehiclesCacheV2(new CodConcModel()
            {
                CodConc        = this.CodConc,
                FiltersDefault = this._filtersDefault
            });
            // An error throws, so the method never returns false. Callers reach the true on the
            // next line only after a successful clear.
            this.CheckPostModel(responseModel);
            return true;
        }

        /// <summary>
        /// Shared by every public method to turn an error response into an exception.
        /// </summary>
        private void CheckPostModel(Philoctetes.Model.PostModelResponse postmodel)
        {
            // When HasError returns false the method returns normally and the caller goes on to
            // read the response.
            if (postmodel.HasError())
            {
                // Only the message from ExceptionJson is carried into the new exception, wrapped
                // in a plain System.Exception. Callers can therefore catch it only as Exception,
                // not as a more specific type.
                throw new System.Exception(postmodel.ExceptionJson.Message);
            }
        }
    }
}
