// Stand-in for the maker's Philoctetes library, which can't be had here: only the members that
// TransportProvider and the providers call.
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace Philoctetes.abs.Provider
{
    /// <summary>
    /// Base of the HTTP providers: builds each method's url and posts request models as JSON.
    /// </summary>
    public abstract class AProvider
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly string name;
        private readonly string urlserver;

        protected AProvider(string name, string urlserver)
        {
            this.name      = name;
            this.urlserver = urlserver;
        }

        /// <summary>
        /// For example, "http://127.0.0.1:5080/Transport/GetAllVehicles".
        /// </summary>
        protected string GetAutomaticUrl(string method)
        {
            return urlserver + "/" + name + "/" + method;
        }

        /// <summary>
        /// Posts the model as JSON and returns the body as TResponse; the status code is not checked.
        /// </summary>
        protected TResponse Post<TResponse, TModel>(string url, TModel model)
        {
            using var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            using var response = _httpClient.PostAsync(url, content).GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<TResponse>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }
    }
}

namespace Philoctetes.Model
{
    /// <summary>
    /// Base of every response; ExceptionJson is null when the call succeeded.
    /// </summary>
    public class PostModelResponse
    {
        public ExceptionJsonModel ExceptionJson { get; set; }

        public bool HasError()
        {
            return ExceptionJson != null;
        }
    }

    public class ExceptionJsonModel
    {
        public string Message { get; set; }
    }
}
