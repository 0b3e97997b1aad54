/*
 * Defines the typed envelopes the transport service answers with. Each adds one payload property
 * to PostModelResponse, whose ExceptionJson marks a failed call. Payload names differ per type
 * (Message, transportList, dict, summary, transport), and each response is read by matching JSON
 * fields to these names, so a renamed property stops picking up its field.
 */
using Philoctetes.Model;
using Zalrador.Core.Services.Vehicles;
using System.Collections.Generic;

namespace Prometheus.Transports.Data.Model
{
    public class PostModelResponseString : PostModelResponse
    {
        public string Message { get; set; }
    }

    public class PostModelResponseListTransport : PostModelResponse
    {
        public List<Transport> transportList { get; set; }
    }

    public class PostModelResponseDictionarystringMapPathInfo : PostModelResponse
    {
        public Dictionary<string, MapPathInfo> dict { get; set; }
    }

    public class PostModelResponseStockSummaryDTO : PostModelResponse
    {
        public StockSummaryDTO summary { get; set; }
    }

    public class PostModelResponseTransport : PostModelResponse
    {
        public Transport transport { get; set; }
    }

    /// <summary>
    /// One page of the filtered stock, with its index and the number of pages.
    /// </summary>
    public class PostModelResponsePaginatedStockFilteredDTOModel : PostModelResponse
    {
        public List<Transport> transportList { get; set; }
        public int pageIndex { get; set; }
        public int pageCount { get; set; }
    }
}
