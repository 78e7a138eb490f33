// Stand-in for the EIO Board server. The real server is an ASMX web service that cannot be had
// here; this small ASP.NET Core program answers the same JSON calls that DAEIOBoard makes
// (DAServer, SyncEngine, DAIntegration) from its own SQLite file.
//
//   dotnet run --project stubs/EioBoardServer -- --urls http://127.0.0.1:5080
//
// Settings (command line or environment): --Database <file> (default EioBoardServer.db beside the
// program), --SeedFile <file> (default EioBoardServer.seed.json beside the program).
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EioBoardServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server without starting it, so that tests can start it in-process with
        /// "--urls http://127.0.0.1:0" and read the bound address from Urls after StartAsync.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            string database = builder.Configuration["Database"] ?? Path.Combine(AppContext.BaseDirectory, "EioBoardServer.db");
            string seedFile = builder.Configuration["SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "EioBoardServer.seed.json");
            ServerStore store = new ServerStore(database, seedFile);

            WebApplication app = builder.Build();

            // ASMX JSON convention: the arguments come as one JSON object, the result goes back
            // wrapped in {"d": ...}, and a failure is a 500 with {"Message", "ExceptionType"}.
            app.MapPost("/WebService/Service.asmx/{method}", (HttpContext context, string method) => HandleAsync(context, store, method));

            // Download addresses of the version rows point here; files are taken from the
            // Downloads folder beside the database.
            app.MapGet("/Downloads/{file}", (string file) =>
            {
                string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(database)), "Downloads", Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
            });

            return app;
        }

        private static async Task HandleAsync(HttpContext context, ServerStore store, string method)
        {
            JObject arguments;
            using (StreamReader reader = new StreamReader(context.Request.Body))
            {
                string text = await reader.ReadToEndAsync();
                arguments = string.IsNullOrWhiteSpace(text) ? new JObject() : ServerStore.ParseObject(text);
            }

            JObject answer;
            try
            {
                string baseAddress = context.Request.Scheme + "://" + context.Request.Host;
                answer = new JObject { ["d"] = store.Call(method, arguments, baseAddress) };
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                answer = new JObject { ["Message"] = ex.Message, ["ExceptionType"] = ex.GetType().FullName };
                context.Response.StatusCode = 500;
            }

            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(answer.ToString(Formatting.None));
        }
    }
}
