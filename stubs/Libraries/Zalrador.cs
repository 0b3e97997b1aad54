// Stand-in for the maker's Zalrador/ZalraDor libraries, which can't be had here: only the types
// that the providers use, with the fields that the stand-in transport service works on.
namespace Zalrador.Core.Services.Financial
{
    public class PresetParameters
    {
    }
}

namespace Zalrador.Core.Services.Vehicles
{
    public class Transport
    {
        public long uid { get; set; }
        public string brand { get; set; }
        public string model { get; set; }
        public string body { get; set; }
        public decimal price { get; set; }
    }

    public class MapPathInfo
    {
        public string brand { get; set; }
        public int count { get; set; }
    }

    public class StockSummaryDTO
    {
        public int count { get; set; }
        public decimal minPrice { get; set; }
        public decimal maxPrice { get; set; }
    }
}

namespace ZalraDor.Utility.Const
{
    public enum VehiclesType
    {
    }

    public enum OrderExtendedType
    {
        None,
        Default
    }
}

namespace ZalraDor.Utility.model
{
    public class FiltersDTO
    {
        public string brand { get; set; }
        public decimal? maxPrice { get; set; }
    }
}
