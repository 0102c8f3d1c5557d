// Stand-in for the PeldeTix cloud service and the Memfault chunks server: the endpoints the app's cloud manager, remote sync providers and Memfault uploader call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CloudServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
var dataDir = Environment.GetEnvironmentVariable("CLOUDSERVER_DATA");
if (string.IsNullOrEmpty(dataDir))
{
    dataDir = Path.Combine(Directory.GetCurrentDirectory(), "cloudserver-data");
}
var store = new CloudStore(Path.Combine(Path.GetFullPath(dataDir), "store.json"));
var app = builder.Build();

// The client joins a base URL ending in "/api/" with paths that may start with "/": accept "//", and "/api" in front or not.
app.Use(async (ctx, next) =>
{
    var path = Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/");
    if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
    {
        path = path.Substring(4);
    }
    ctx.Request.Path = path;
    await next();
});
app.UseRouting();

// "Authorization: Bearer token:<email>" as issued by the sign-in stand-in; the user is the e-mail.
static string UserOf(HttpContext ctx)
{
    var header = ctx.Request.Headers.Authorization.ToString();
    const string prefix = "Bearer token:";
    if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
    {
        return null;
    }
    var email = header.Substring(prefix.Length).Trim().ToLowerInvariant();
    return email.Length > 0 && email.Contains('@') ? email : null;
}

static IResult Send(Reply reply) =>
    Results.Content(JsonConvert.SerializeObject(reply.Body, CloudStore.Json), "application/json", null, reply.Status);

static async Task<JObject> ReadBody(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    var text = await reader.ReadToEndAsync();
    if (string.IsNullOrWhiteSpace(text))
    {
        return new JObject();
    }
    return JsonConvert.DeserializeObject<JToken>(text, CloudStore.Json) as JObject;
}

// Runs a handler for a signed-in user: 401 without a valid token, 400 for a body that is not a JSON object.
static async Task<IResult> Authed(HttpContext ctx, Func<string, JObject, Reply> handler, bool readBody = false)
{
    var user = UserOf(ctx);
    if (user == null)
    {
        ctx.Response.Headers.WWWAuthenticate = "Bearer";
        return Send(Reply.Fail(401, "missing or invalid access token"));
    }
    JObject body = null;
    if (readBody)
    {
        try
        {
            body = await ReadBody(ctx.Request);
        }
        catch (JsonException e)
        {
            return Send(Reply.Fail(400, e.Message));
        }
        if (body == null)
        {
            return Send(Reply.Fail(400, "body must be a JSON object"));
        }
    }
    return Send(handler(user, body));
}

// Route handlers taking only HttpContext must go in as Delegate, or their IResult is dropped.
static Delegate H(Func<HttpContext, Task<IResult>> handler) => handler;

static string Str(JObject o, string name) => (string)o?.GetValue(name, StringComparison.OrdinalIgnoreCase);

static long? AthleteQuery(HttpContext ctx) => long.TryParse(ctx.Request.Query["athleteId"], out var id) ? id : null;

// Account of the signed-in user (DefaultVO2CloudManager): read, create (idempotent).
app.MapGet("/users/me", H(c => Authed(c, (u, _) => store.GetAccount(u))));
app.MapPost("/users/me", H(c => Authed(c, (u, b) => store.CreateAccount(u, Str(b, "Name")), true)));

// Agreements: the current text of a type (TermsOfUse / Privacy) and accepting one by id.
app.MapGet("/agreements/{type}", (HttpContext c, string type) => Authed(c, (u, _) => store.GetAgreement(type)));
app.MapPost("/agreements/accept", H(c => Authed(c, (u, b) => store.AcceptAgreement(u, Str(b, "Id"), Str(b, "Type")), true)));

// Sync state and access rights (RemoteEntityAccessProvider); "0" means no organization / athlete.
app.MapGet("/access/syncstate/{org:long}/{athlete:long}", (HttpContext c, long org, long athlete) => Authed(c, (u, _) => store.SyncState(u, org, athlete)));

// Entity sync (Remote*EntityProvider): GET .../sync/{since} returns what changed after that version; POST .../sync applies a batch.
app.MapGet("/organizations/sync/{since:long}", (HttpContext c, long since) => Authed(c, (u, _) => store.Changed(u, Kind.Organization, 0, null, since)));
app.MapPost("/organizations/sync", H(c => Authed(c, (u, b) => store.Update(u, Kind.Organization, 0, b), true)));
var kinds = new Dictionary<string, Kind> { ["athletes"] = Kind.Athlete, ["athleteSessions"] = Kind.Session, ["measurement"] = Kind.SessionData };
foreach (var (segment, kind) in kinds)
{
    app.MapGet($"/organizations/{{org:long}}/{segment}/sync/{{since:long}}", (HttpContext c, long org, long since) =>
        Authed(c, (u, _) => store.Changed(u, kind, org, AthleteQuery(c), since)));
    app.MapPost($"/organizations/{{org:long}}/{segment}/sync", (HttpContext c, long org) =>
        Authed(c, (u, b) => store.Update(u, kind, org, b), true));
}

// Memfault chunks (Memfault.PostChunkAsync / BatchPostChunks): one octet-stream chunk or a multipart/mixed batch per device serial.
app.MapPost("/v0/chunks/{serial}", async (HttpContext c, string serial) =>
{
    var key = c.Request.Headers["Memfault-Project-Key"].ToString();
    if (string.IsNullOrEmpty(key))
    {
        return Send(Reply.Fail(401, "Memfault-Project-Key header missing"));
    }
    var chunks = new List<byte[]>();
    var type = c.Request.ContentType ?? "";
    if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
    {
        var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(type).Boundary).Value;
        var reader = new MultipartReader(boundary, c.Request.Body);
        for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
        {
            using var ms = new MemoryStream();
            await section.Body.CopyToAsync(ms);
            chunks.Add(ms.ToArray());
        }
    }
    else
    {
        using var ms = new MemoryStream();
        await c.Request.Body.CopyToAsync(ms);
        chunks.Add(ms.ToArray());
    }
    if (chunks.Count == 0 || chunks.TrueForAll(x => x.Length == 0))
    {
        return Send(Reply.Fail(400, "empty chunk"));
    }
    return Send(store.AddChunks(serial, key, chunks));
});
app.MapGet("/v0/chunks/{serial}", (string serial) => Send(store.GetChunks(serial)));

app.MapFallback((HttpContext c) => Send(Reply.Fail(404, "no endpoint " + c.Request.Method + " " + c.Request.Path)));

app.Run();
