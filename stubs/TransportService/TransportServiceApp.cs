// Stand-in for the remote transport service, which can't be had here: it serves the stock in
// stock.json through TransportController.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Zalrador.Core.Services.Vehicles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace TransportService
{
    /// <summary>
    /// One dealer's vehicles in stock and sold ones.
    /// </summary>
    public class DealerStock
    {
        public List<Transport> stock { get; set; }
        public List<Transport> sold { get; set; }
    }

    public static class TransportServiceApp
    {
        /// <summary>
        /// Builds the service from its command-line args (such as --urls); the caller runs it.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var dealers = JsonSerializer.Deserialize<Dictionary<int, DealerStock>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stock.json")));
            builder.Services.AddSingleton(dealers);
            builder.Services.AddControllers().AddApplicationPart(typeof(TransportServiceApp).Assembly);
            var app = builder.Build();
            app.MapControllers();
            return app;
        }
    }
}
