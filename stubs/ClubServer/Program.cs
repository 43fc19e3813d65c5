// Small working replacement for the club's REST server, written from CloudServicePercorsi's calls:
// sign in (POST Token), token renewal (PUT Token), the member's profile (GET User), the year's
// routes (GET Paths) and finished rides (POST Paths). Users and routes come from data.json beside
// it; tokens are issued and checked here (TokenLifetimeSeconds, default one hour), and the rides
// that members send are kept and mark those routes as sent in later answers. Both the tokens and the
// rides live in the state file (StateFile, default stubs/ClubServer/state.json under the folder it
// runs in), read at start and written when they change, so the club keeps them across restarts.
using System.Collections.Concurrent;
using System.Text.Json;
using Percorsi.Models;
using Percorsi.Models.Common;
using Route = Percorsi.Models.Path;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var data = JsonSerializer.Deserialize<ClubData>(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data.json")), json);
var lifetime = app.Configuration.GetValue("TokenLifetimeSeconds", 3600);
var statePath = app.Configuration.GetValue("StateFile", "stubs/ClubServer/state.json");
var state = File.Exists(statePath) ? JsonSerializer.Deserialize<ClubState>(File.ReadAllText(statePath), json) : new ClubState();
var tokens = new ConcurrentDictionary<string, (Member Member, DateTime Expires)>(
    state.Tokens.Select(t => KeyValuePair.Create(t.Token, (data.Members.First(m => m.Username == t.Username), t.Expires))));
var rides = new ConcurrentDictionary<(string Username, int IdPath), Ride>(
    state.Rides.Select(r => KeyValuePair.Create((r.Username, r.Ride.Path.IdPath), r.Ride)));

void Save()
{
    lock (statePath)
        File.WriteAllText(statePath, JsonSerializer.Serialize(new ClubState
        {
            Tokens = tokens.Select(t => new IssuedToken { Token = t.Key, Username = t.Value.Member.Username, Expires = t.Value.Expires }).ToList(),
            Rides = rides.Select(r => new RecordedRide { Username = r.Key.Username, Ride = r.Value }).ToList()
        }, json));
}

object Issue(Member member)
{
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = (member, DateTime.UtcNow.AddSeconds(lifetime));
    Save();
    return new { Token = token, Expires = lifetime, LastUpdated = DateTime.Now };
}

Member Caller(HttpRequest request)
{
    var authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer "))
        return null;
    return tokens.TryGetValue(authorization.Substring("Bearer ".Length), out var issued) && issued.Expires > DateTime.UtcNow ? issued.Member : null;
}

app.MapPost("/api/Token", (UserLogin login) =>
    data.Members.FirstOrDefault(m => m.Username == login.Username && m.Password == login.Password) is { } member
        ? Results.Ok(Issue(member))
        : Results.Unauthorized());

// An expired token is renewed as well, as long as it was issued here.
app.MapPut("/api/Token", (TokenRefresh refresh) =>
    refresh.CurrentToken != null && tokens.TryRemove(refresh.CurrentToken, out var issued)
        ? Results.Ok(Issue(issued.Member))
        : Results.Unauthorized());

app.MapGet("/api/User", (HttpRequest request) =>
    Caller(request) is { } member ? Results.Ok(member.Profile) : Results.Unauthorized());

app.MapGet("/api/Paths", (HttpRequest request) =>
{
    if (Caller(request) is not { } member)
        return Results.Unauthorized();
    var routes = JsonSerializer.Deserialize<List<Route>>(JsonSerializer.Serialize(data.Routes, json), json);
    foreach (var route in routes)
        route.OriginalState = rides.ContainsKey((member.Username, route.IdPath)) ? UserPathStateMachineEnum.IsSent : UserPathStateMachineEnum.IsNew;
    return Results.Ok(routes);
});

app.MapPost("/api/Paths", (HttpRequest request, Ride ride) =>
{
    if (Caller(request) is not { } member)
        return Results.Unauthorized();
    if (ride.Path == null || !data.Routes.Any(r => r.IdPath == ride.Path.IdPath))
        return Results.Ok(new CommonCommunicationResult { IsError = true, Message = "Errore invio percorsi", ErrorMessage = $"Percorso {ride.Path?.IdPath} sconosciuto" });
    rides[(member.Username, ride.Path.IdPath)] = ride;
    Save();
    Console.WriteLine($"ride recorded: {member.Username}, route {ride.Path.IdPath}, {ride.UserCheckpoints?.Count ?? 0} checkpoints, {ride.BeginTime:s} - {ride.EndTime:s}");
    return Results.Ok(new CommonCommunicationResult { IsError = false, Message = "Percorso registrato", ErrorMessage = "" });
});

app.Run();

class ClubData
{
    public List<Member> Members { get; set; }
    public List<Route> Routes { get; set; }
}

class ClubState
{
    public List<IssuedToken> Tokens { get; set; } = new();
    public List<RecordedRide> Rides { get; set; } = new();
}

class IssuedToken
{
    public string Token { get; set; }
    public string Username { get; set; }
    public DateTime Expires { get; set; }
}

class RecordedRide
{
    public string Username { get; set; }
    public Ride Ride { get; set; }
}

class Member
{
    public string Username { get; set; }
    public string Password { get; set; }
    public UserProfile Profile { get; set; }
}

class Ride
{
    public Route Path { get; set; }
    public bool IsUsingQRCode { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public List<JsonElement> UserCheckpoints { get; set; }
}
