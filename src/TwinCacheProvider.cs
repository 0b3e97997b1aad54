/*
 * Serves dealer-scoped vehicle data from an IMemoryCache and falls back to the remote transport
 * service on a miss. Each cached method builds a key from the dealer prefix, its method name and a
 * SHA-256 of its arguments as JSON. On a miss it calls TransportProvider with the dealer code and
 * the default filters, lets CheckPostModel throw on an error response, then stores the result.
 * SetCache records every stored key in one per-dealer key list, guarded by a lock that all
 * instances share. ClearVehiclesCache walks that list to drop the dealer's entries, then asks the
 * remote service to clear its own cache.
 */
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Prometheus.Transports.Data.Interface;
using Prometheus.Transports.Data.Model;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Vehicles;
using ZalraDor.Utility.Const;
using ZalraDor.Utility.model;
using System;
using System.Security.Cryptography;
using System.Text;
using ZalraDor.Utility;
using Angelia.Mailer.Provider.Provider;
using Angelia.Mailer.Data.Model;

namespace Prometheus.Transports.Provider.Provider
{
    /// <summary>
    /// The TwinCacheProvider constructor reads these settings once and copies them into fields or
    /// uses them to build its TransportProvider. Changing an options object afterwards does not
    /// affect an existing instance.
    /// </summary>
    public class TwinCacheProviderOptions
    {
        /// <summary>
        /// Codice del concessionario
        /// </summary>
        public int codConc { get; set; }
        /// <summary>
        /// Url attuale da utilizzare per le chiamate al provider
        /// </summary>
        public string urlServerTransportProvicer { get; set; }

        /// <summary>
        /// Applica il DTO ridotto ai veicoli
        /// </summary>
        public bool defaultSmallDto { get; set; }
    }
    /// <summary>
    /// Classe per la gestione del caching dei veicoli.
    /// </summary>
    public class TwinCacheProvider : ITransportService
    {
        /// <summary>
        /// Sent as CodConc with every remote request and built into KEYCACHE, so it separates both
        /// the remote data and the cache keys of each dealer.
        /// </summary>
        private int CodConc;
        private FiltersDTO _filtersDefault;
        /// <summary>
        /// Created by the constructor from the options URL and used for every remote call. No
        /// caching happens at this level.
        /// </summary>
        private TransportProvider _transportProvider;
        private IMemoryCache _cache;
        /// <summary>
        /// Applied to a request only where a method's smallDto argument is null. The cache keys
        /// hash the argument as passed, not this resolved value.
        /// </summary>
        private readonly bool defaultSmallDto;

        /// <summary>
        /// Prefix of every hashed key built by GetHash, so each dealer's keys are distinct.
        /// </summary>
        private string KEYCACHE;
        /// <summary>
        /// Cache key of the list of keys that SetCache stored for this dealer, e.g.
        /// "AllVehicles_12_keys" when codConc is 12. ClearVehiclesCache walks this list to remove
        /// the entries.
        /// </summary>
        private string KEYCACHE_Keys;
        /// <summary>
        /// Held while a key list is read and changed, so stores and clears don't overlap.
        /// </summary>
        private static readonly object _keysLock = new object();
        /// <summary>
        /// One per thread, as an SHA256 instance is not thread-safe; GetHash replaces the thread's
        /// instance with a fresh one when hashing throws.
        /// </summary>
        private static System.Threading.ThreadLocal<SHA256> _sha256 = new System.Threading.ThreadLocal<SHA256>(SHA256.Create);

        /// <summary>
        /// options must not be null, as its members are read directly. filtersDefault is optional
        /// and is sent as FiltersDefault in every request, but it is not part of any cache key.
        /// </summary>
        public TwinCacheProvider(TwinCacheProviderOptions options, IMemoryCache memoryCache, FiltersDTO filtersDefault = null)
        {
            CodConc = options.codConc;
            _filtersDefault = filtersDefault;
            _transportProvider = new TransportProvider(options.urlServerTransportProvicer);
            defaultSmallDto = options.defaultSmallDto;
            _cache = memoryCache;
            KEYCACHE = $"AllVehicles_{CodConc}";
            KEYCACHE_Keys = KEYCACHE + "_keys";
        }

        /// <summary>
        /// The only read that is not cached, so each call goes to the remote service. An error
        /// response becomes an exception in CheckPostModel before Message is returned.
        /// </summary>
        public string FiltersParametersToString(FiltersDTO filters, bool onlyForH1Tags = false, VehiclesType? vehiclesType = null)
        {
            var postmodel = _transportProvider.FiltersParametersToString(new FiltersParametersToStringModel()
            {
                CodConc = this.CodConc,
                FiltersDefault = _filtersDefault,
                filters = filters,
                onlyForH1Tags = onlyForH1Tags,
                vehiclesType = vehiclesType
            });
            CheckPostModel(postmodel);
            return postmodel.Message;
        }
        /// <summary>
        /// Read-through pattern shared by the methods below: build the key from the arguments,
        /// return the cached value on a hit, and otherwise fetch, check, store and record the key.
        /// A failed response throws before SetCache, so errors are never cached and the next call
        /// retries the remote service.
        /// </summary>
        public System.Collections.Generic.List<Transport> GetAllVehicles(bool includeNewVehicles = true, bool includeAllAccessories = false, bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false, bool? smallDto = null)
        {
            string KEYCACHE_METHOD = GetHash(nameof(GetAllVehicles), includeNewVehicles, includeAllAccessories, filterStockWithDealerPolicies, onlyMotorCycles, smallDto);
            System.Collections.Generic.List<Transport> data = null;
            // A stored null also counts as a hit, since the generic TryGetValue returns true for a
            // null entry. A null vehicle list is therefore served from the cache like any other
            // result.
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {

                // smallDto falls back to defaultSmallDto here, but the key above hashed the raw
                // nullable value. A null argument and an explicit value equal to the default
                // therefore get separate entries holding the same content.
                var postmodel = _transportProvider.GetAllVehicles(new GetAllVehiclesModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    includeNewVehicles = includeNewVehicles,
                    includeAllAccessories = includeAllAccessories,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    onlyMotorCycles = onlyMotorCycles,
                    smallDto = smallDto ?? defaultSmallDto
                });
                CheckPostModel(postmodel);
                data = postmodel.transportList;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;

        }
        public System.Collections.Generic.Dictionary<string, MapPathInfo> GetPathSegmentsMap(bool includeNewVehicles = true, bool includeAllAccessories = false,
            bool filterStockWithDealerPolicies = false, bool onlyMotorCycles = false, VehiclesType? vehiclesType = null)
        {
            string KEYCACHE_METHOD = GetHash(nameof(GetPaginatedStockFilteredDTO),
                includeNewVehicles, includeAllAccessories, filterStockWithDealerPolicies, onlyMotorCycles, vehiclesType);
            System.Collections.Generic.Dictionary<string, MapPathInfo> data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetPathSegmentsMap(new GetPathSegmentsMapModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    includeNewVehicles = includeNewVehicles,
                    includeAllAccessories = includeAllAccessories,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    onlyMotorCycles = onlyMotorCycles,
                    vehiclesType = vehiclesType
                });
                CheckPostModel(postmodel);
                data = postmodel.dict;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }
        /// <summary>
        /// All sixteen arguments are hashed in parameter order. A new parameter has to be added
        /// both to this GetHash call and to the request model; otherwise calls that differ only in
        /// it would share one entry.
        /// </summary>
        public System.Collections.Generic.List<Transport> GetSameTransports(long sameVehicleUID, int max = 8, string onlyMacroUsageCode = "", bool sameBodyCode = false, bool sameBodyNearPrice = true, bool sameBodyAndFuel = false, bool sameBodyAndTransmission = false, bool SameBody = false, bool onlyNearPrive = false, bool randomVehicle = false, bool onlyWithPhoto = false, bool onlyMotorCycles = false, bool applyScarcicty = false, bool filterStockWithDealerPolicies = false, VehiclesType? vehiclesType = null, bool? smallDto = null)
        {
            string KEYCACHE_METHOD = GetHash(nameof(GetSameTransports),
               sameVehicleUID,
               max,
               onlyMacroUsageCode,
               sameBodyCode,
               sameBodyNearPrice,
               sameBodyAndFuel,
               sameBodyAndTransmission,
               SameBody,
               onlyNearPrive,
               randomVehicle,
               onlyWithPhoto,
               onlyMotorCycles,
               applyScarcicty,
               filterStockWithDealerPolicies,
               vehiclesType,
               smallDto);
            System.Collections.Generic.List<Transport> data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetSameTransports(new GetSameTransportsModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    sameVehicleUID = sameVehicleUID,
                    max = max,
                    onlyMacroUsageCode = onlyMacroUsageCode,
                    sameBodyCode = sameBodyCode,
                    sameBodyNearPrice = sameBodyNearPrice,
                    sameBodyAndFuel = sameBodyAndFuel,
                    sameBodyAndTransmission = sameBodyAndTransmission,
                    SameBody = SameBody,
                    onlyNearPrive = onlyNearPrive,
                    randomVehicle = randomVehicle,
                    onlyWithPhoto = onlyWithPhoto,
                    onlyMotorCycles = onlyMotorCycles,
                    applyScarcicty = applyScarcicty,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    vehiclesType = vehiclesType,
                    smallDto = smallDto ?? defaultSmallDto
                });
                CheckPostModel(postmodel);
                data = postmodel.transportList;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }
        /// <summary>
        /// filter and financialParams enter the key through their JSON form, so distinct objects
        /// with equal serialized content share an entry. Changing such an object after the call
        /// does not change the key its result was stored under.
        /// </summary>
        public System.Collections.Generic.List<Transport> GetStockFilteredDTO(FiltersDTO filter, bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false, System.Collections.Generic.List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false, bool applyScarcicty = false, VehiclesType? vehiclesType = null, OrderExtendedType orderExtra = OrderExtendedType.None, bool? smallDto = null)
        {
            string KEYCACHE_METHOD = GetHash(nameof(GetStockFilteredDTO), filter, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, includeAccessories, onlyMotorCycles, applyScarcicty, vehiclesType, orderExtra, smallDto);
            System.Collections.Generic.List<Transport> data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetStockFilteredDTO(new GetStockFilteredDTOModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    filter = filter,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    separatesVehiclesFromVic = separatesVehiclesFromVic,
                    financialParams = financialParams,
                    includeAccessories = includeAccessories,
                    onlyMotorCycles = onlyMotorCycles,
                    applyScarcicty = applyScarcicty,
                    vehiclesType = vehiclesType,
                    orderExtra = orderExtra,
                    smallDto = smallDto ?? defaultSmallDto
                });
                CheckPostModel(postmodel);
                data = postmodel.transportList;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }

        /// <summary>
        /// Caches the whole response model rather than one inner field, so one entry holds
        /// everything the remote call returned. Each combination of page, path, route values and
        /// sizes is a separate entry.
        /// </summary>
        public PostModelResponsePaginatedStockFilteredDTOModel GetPaginatedStockFilteredDTO(int? page, FiltersDTO filter,
            string path, System.Collections.Generic.Dictionary<string, string> addedRouteValues,
            bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false,
            System.Collections.Generic.List<PresetParameters> financialParams = null, bool includeAccessories = false, bool onlyMotorCycles = false,
            bool applyScarcicty = false, VehiclesType? vehiclesType = null, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10, OrderExtendedType _orderExtra = OrderExtendedType.None, bool? smallDto = null)
        {
            string KEYCACHE_METHOD = GetHash( nameof(GetPaginatedStockFilteredDTO), page, filter, path, addedRouteValues, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, includeAccessories, onlyMotorCycles, applyScarcicty, vehiclesType, pageIndexRequested, _PageSize, _PaginationSize, _orderExtra, smallDto);
            PostModelResponsePaginatedStockFilteredDTOModel data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetPaginatedStockFilteredDTO(new GetPaginatedStockFilteredDTOModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    page = page,
                    filter = filter,
                    path = path,
                    addedRouteValues = addedRouteValues,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    separatesVehiclesFromVic = separatesVehiclesFromVic,
                    financialParams = financialParams,
                    includeAccessories = includeAccessories,
                    onlyMotorCycles = onlyMotorCycles,
                    applyScarcicty = applyScarcicty,
                    vehiclesType = vehiclesType,
                    pageIndexRequested = pageIndexRequested,
                    PageSize = _PageSize,
                    PaginationSize = _PaginationSize,
                    orderExtra = _orderExtra,
                    smallDto = smallDto ?? defaultSmallDto
                });
                CheckPostModel(postmodel);
                data = postmodel;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }
        /// <summary>
        /// Takes no smallDto, so defaultSmallDto plays no part here. The key covers the ten
        /// arguments in parameter order, although the request model lists them in a different
        /// order.
        /// </summary>
        public StockSummaryDTO GetStockSummary(FiltersDTO filters = null, bool slider = false,
            bool filterStockWithDealerPolicies = false, bool separatesVehiclesFromVic = false,
            System.Collections.Generic.List<PresetParameters> financialParams = null,
            bool onlyMotorCycles = false, bool applyScarcicty = false, bool isDWSFordStock = true,
            bool includeAccessories = false, VehiclesType? vehiclesType = null)
        {
            string KEYCACHE_METHOD = GetHash(nameof(GetStockSummary), filters, slider, filterStockWithDealerPolicies, separatesVehiclesFromVic, financialParams, onlyMotorCycles, applyScarcicty, isDWSFordStock, includeAccessories, vehiclesType);
            StockSummaryDTO data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetStockSummary(new GetStockSummaryModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    filters = filters,
                    slider = slider,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    separatesVehiclesFromVic = separatesVehiclesFromVic,
                    financialParams = financialParams,
                    onlyMotorCycles = onlyMotorCycles,
                    applyScarcicty = applyScarcicty,
                    isDWSFordStock = isDWSFordStock,
                    vehiclesType = vehiclesType,
                    includeAccessories = includeAccessories
                });
                CheckPostModel(postmodel);
                data = postmodel.summary;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }
        public Transport GetTransport(long uid, bool filterStockWithDealerPolicies = false, bool isMotorCycle = false, VehiclesType? vehiclesType = null)
        {
            // For uid 5 with the other arguments at their defaults, the hashed JSON is
            // [5,false,false,null]. With codConc 12, the key is "AllVehicles_12_GetTransport_"
            // followed by the hex hash.
            string KEYCACHE_METHOD = GetHash( nameof(GetTransport)  , uid , filterStockWithDealerPolicies , isMotorCycle , vehiclesType);
            Transport data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetTransport(new GetTransportModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    uid = uid,
                    filterStockWithDealerPolicies = filterStockWithDealerPolicies,
                    isMotorCycle = isMotorCycle,
                    vehiclesType = vehiclesType
                });
                CheckPostModel(postmodel);
                data = postmodel.transport;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }

        /// <summary>
        /// Keyed by uid and vehiclesType only. It never shares an entry with GetTransport for the
        /// same uid, because the method name is part of the key.
        /// </summary>
        public Transport GetTransportSold(long uid, VehiclesType? vehiclesType = null)
        {
            string KEYCACHE_METHOD = GetHash(nameof(GetTransportSold), uid, vehiclesType);
            Transport data = null;
            if (!_cache.TryGetValue(KEYCACHE_METHOD, out data))
            {
                var postmodel = _transportProvider.GetTransportSold(new GetTransportSoldModel()
                {
                    CodConc = this.CodConc,
                    FiltersDefault = _filtersDefault,
                    uid = uid,
                    vehiclesType = vehiclesType
                });
                CheckPostModel(postmodel);
                data = postmodel.transport;
                SetCache(KEYCACHE_METHOD, data);
            }
            return data;
        }

        /// <summary>
        /// Local entries are dropped first and the remote clear follows. If the remote call reports
        /// an error, CheckPostModel throws after the local entries are already gone, so a return of
        /// true means both steps succeeded. Removing KEYCACHE itself drops any entry stored under
        /// the bare prefix.
        /// </summary>
        public bool ClearVehiclesCache()
        {
            _cache.Remove(KEYCACHE);
            // The key list may be missing if nothing was cached yet or it was evicted; then no
            // entry is removed.
            lock (_keysLock)
            {
                _cache.TryGetValue(KEYCACHE_Keys, out System.Collections.Generic.List<string> keys);
                if (keys != null)
                {
                    foreach (string key in keys)
                    {
                        _cache.Remove(key);
                    }
                }
                // The list is dropped after its entries, so the next SetCache starts a fresh list.
                // Because _keysLock is static, key recording for every dealer waits while this
                // loop runs.
                _cache.Remove(KEYCACHE_Keys);
            }

            // The V2 endpoint takes the dealer code wrapped in CodConcModel, along with the
            // default filters.
            var postmodel = _transportProvider.ClearVehiclesCacheV2(new CodConcModel()
            {
                CodConc = CodConc,
                FiltersDefault = _filtersDefault
            });
            CheckPostModel(postmodel);
            return true;
        }

        /// <summary>
        /// Shared check for every remote response. On error it throws a plain Exception carrying
        /// only the remote message, so callers cannot tell the remote exception type from the
        /// thrown one.
        /// </summary>
        private void CheckPostModel(Philoctetes.Model.PostModelResponse postmodel)
        {
            if (postmodel.HasError())
                throw new Exception(postmodel.ExceptionJson.Message);
        }

        /// <summary>
        /// A key is KEYCACHE, the method name and the SHA-256 of the arguments serialized as one
        /// JSON array, joined by underscores. Argument order matters: the same values in a
        /// different order give a different key.
        /// </summary>
        private string GetHash(string methodName, params object[] input)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(KEYCACHE);
            sb.Append("_");
            sb.Append(methodName);
            sb.Append("_");
            string json = "";
            try
            {
                json = Newtonsoft.Json.JsonConvert.SerializeObject(input);
                var hash = _sha256.Value.ComputeHash(Encoding.UTF8.GetBytes(json));
                // BitConverter.ToString writes each byte as two uppercase hex digits joined by
                // hyphens, so the 32-byte hash adds 95 characters: 64 digits and 31 hyphens. The
                // hash is appended only after serializing and hashing both succeed, so a failure
                // leaves no partial text in the builder.
                sb.Append(System.BitConverter.ToString(hash));
            }
            catch (Exception)
            {
                try
                {
                    // Retries once with a new SHA256 instance, which replaces this thread's one.
                    _sha256.Value = SHA256.Create();
                    // Serialization runs again here as well, so a failure caused by the arguments
                    // rather than by the hash instance fails a second time and reaches the mail
                    // step.
                    json = Newtonsoft.Json.JsonConvert.SerializeObject(input);
                    var hash = _sha256.Value.ComputeHash(Encoding.UTF8.GetBytes(json));
                    sb.Append(System.BitConverter.ToString(hash));
                }
                catch (Exception ex2)
                {
                    // Once the retry has also failed, the error message and stack trace are mailed
                    // through MailerProvider. This happens synchronously, inside the caller's
                    // read.
                    MailerProvider mailerProvider = new MailerProvider("https://mailer-api.example");
                    mailerProvider.SendMail(MailModel.Init(CodConc.ToString(), "TwinCacheProvider", "developers@company.example", "Errore Cryptography per il dealer " + CodConc.ToString(), ex2.Message + "<br/><br/>" + ex2.StackTrace, null, null, null, false, false));
                    // SetCache skips blank keys, so the caller still gets its data but nothing is
                    // stored. Each later call with the same failing arguments goes to the remote
                    // service again.
                    return "";
                }
                
            }

            return sb.ToString();

        }


        /// <summary>
        /// Setta nella cache la chiave e il valore contenuto, inoltre mantiene aggiornata la cache generale di tutte le chiavi attualmente
        /// inserite.
        /// </summary>
        /// <param name="key">Chiave univoca da salvare in cache</param>
        /// <param name="value">Valore dell'oggetto salvato in cache</param>
        private void SetCache(string key, object value)
        {
            // Within this class a blank key comes only from a failed GetHash. Skipping it keeps
            // such results out of both the cache and the key list.
            if (string.IsNullOrWhiteSpace(key)) return;
            // Stored with no expiration options, so the entry stays until the cache evicts it or
            // ClearVehiclesCache removes it. The value is stored before its key is recorded, and
            // outside _keysLock.
            _cache.Set(key, value);
            AddCacheKeys(key);
        }
        private void AddCacheKeys(string key)
        {
            // The list is read, changed and stored back as one object, under the lock.
            lock (_keysLock)
            {
                if (_cache.TryGetValue(KEYCACHE_Keys, out System.Collections.Generic.List<string> keys) == false)
                    keys = new System.Collections.Generic.List<string>();
                // Contains keeps each key in the list once, even when the same arguments are
                // fetched again after an eviction. The check is a linear scan, so its cost grows
                // with the number of keys recorded for the dealer.
                if (keys.Contains(key) == false)
                    keys.Add(key);
                // Writing the list back is what stores a newly created list. When the list came
                // from the cache, the same list is simply stored again.
                _cache.Set(KEYCACHE_Keys, keys);
            }
        }
    }
}
