// Stand-in for the roadside traffic sensor, a device that is not rebuilt here: a minimal API on
// localhost with the port, paths and client id/secret that the adapter's src/appsettings.json names.
// It issues tokens for the client credentials and answers the traffic data with the JSON file named
// on its command line, read anew on each request.
using System.Collections.Concurrent;

var dataFile = Path.GetFullPath(args[0]);
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
var sensor = builder.Configuration.GetSection("TrafficSensor");
var tokenUrl = new Uri(sensor["TokenUrl"]);
var dataPath = new Uri(sensor["BaseUrl"]).AbsolutePath.TrimEnd('/') + "/" + sensor["TrafficDataPath"].TrimStart('/');
builder.WebHost.UseUrls(tokenUrl.GetLeftPart(UriPartial.Authority));

var app = builder.Build();
var issuedTokens = new ConcurrentDictionary<string, bool>();

app.MapPost(tokenUrl.AbsolutePath, async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["client_id"] != sensor["ClientId"] || form["client_secret"] != sensor["ClientSecret"])
    {
        return Results.Unauthorized();
    }

    var token = Guid.NewGuid().ToString("N");
    issuedTokens[token] = true;
    return Results.Json(new Dictionary<string, string> { ["access_token"] = token });
});

app.MapGet(dataPath, (HttpRequest request) =>
{
    var authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ") || !issuedTokens.ContainsKey(authorization["Bearer ".Length..]))
    {
        return Results.Unauthorized();
    }

    return Results.Text(File.ReadAllText(dataFile), "application/json");
});

app.Run();
