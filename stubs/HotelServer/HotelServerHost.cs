// Stand-in for the hotel property-management server (which can't be had): answers the client's
// protocol from in-memory state. This file builds the web host: POST /mobile/{endpoint} reads
// the XML body (posted as text/plain), runs the endpoint's handler under the state's lock and
// writes <response><success>..</success>data..</response>.
using System.Text;
using System.Xml.Linq;

namespace HotelServer;

public static class HotelServerHost
{
    /// <summary>Builds the server with a fresh state from hotel-seed.xml (beside the assembly),
    /// starts it listening on url (e.g. "http://127.0.0.1:0" for a free port; the real address is
    /// then in app.Urls) and returns the started app.</summary>
    public static async Task<WebApplication> StartAsync(string url)
    {
        var state = HotelState.Load(Path.Combine(AppContext.BaseDirectory, HotelState.SeedFileName));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(HotelServerHost).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);

        var app = builder.Build();
        app.MapPost("/mobile/{endpoint}", async (string endpoint, HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var body = await reader.ReadToEndAsync();
            return Results.Content(Answer(state, endpoint, body), "text/xml; charset=utf-8");
        });
        await app.StartAsync();
        return app;
    }

    /// <summary>The reply document for one request body.</summary>
    static string Answer(HotelState state, string endpoint, string body)
    {
        List<XElement> data = null;
        if (Endpoints.All.TryGetValue(endpoint, out var handler))
        {
            Request request = null;
            try
            {
                var root = XDocument.Parse(body).Root;
                request = new Request { Root = root, Property = root.Element("property") };
            }
            catch (System.Xml.XmlException)
            {
            }
            if (request != null)
                lock (state.Lock)
                    if (!Endpoints.NeedsCode(endpoint) || state.IsCode(request.Attr("hotel_id")))
                        data = handler(state, request);
        }
        var response = new XElement("response", new XElement("success", data == null ? "false" : "true"));
        if (data != null) response.Add(data);
        return response.ToString(SaveOptions.DisableFormatting);
    }
}
