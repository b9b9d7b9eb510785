// Stand-in for the product's API server (not in the repository): a small ASP.NET Core program on
// 127.0.0.1. Its data lives in one JSON file (--data, default data.json beside the program); every
// answer is computed from that file per request, and what clients post is kept in it.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080 [--data file.json]
namespace ApiServer
{
    public static class ApiStandIn
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var app = builder.Build();
            var store = new DataStore(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            Routes.Map(app, store);
            return app;
        }

        public static void Main(string[] args) => Create(args).Run();
    }
}
