// A stand-in for the monitoring service, which cannot be had here. It issues tokens for device
// certificates, accepts reports in the Public and Internal formats and logo uploads from holders of
// its tokens, asks for the logos it still lacks, and tells what it received at GET /received.
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Server.Kestrel.Https;

namespace Valnovan.Monitoring.Service;

public static class MonitoringService
{
    public static Task Main(string[] args) => Create(args).RunAsync();

    /// <summary>
    /// The service, bound to Address:Port (127.0.0.1:5443 unless set; port 0 takes a free one),
    /// keeping its authority in the folder Data.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        var address = IPAddress.Parse(builder.Configuration["Address"] ?? "127.0.0.1");
        var port = int.Parse(builder.Configuration["Port"] ?? "5443");
        var folder = builder.Configuration["Data"] ?? Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valnovan", "Stub");
        var authority = DeviceAuthority.Open(folder, address);

        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(address, port, listen => listen.UseHttps(https =>
        {
            https.ServerCertificate = authority.Server;
            // Every connection may present a certificate; the token endpoint checks it itself.
            https.ClientCertificateMode = ClientCertificateMode.AllowCertificate;
            https.ClientCertificateValidation = (_, _, _) => true;
        })));

        var app = builder.Build();
        var received = new Received();

        app.MapPost("/token", (HttpContext context) =>
        {
            var certificate = context.Connection.ClientCertificate;
            if (certificate is null || !authority.Verify(certificate)) return Results.Unauthorized();
            return Results.Json(new JsonObject { ["token"] = authority.IssueToken(certificate) });
        });

        app.MapPost("/reports/{format}", async (string format, HttpContext context) =>
        {
            if (TryAuthorize(authority, context) is not string subject) return Results.Unauthorized();
            var body = await JsonNode.ParseAsync(context.Request.Body);
            if (body is null) return Results.BadRequest();

            var reply = format switch
            {
                "public" => new JsonObject { ["requiredIcons"] = new JsonArray([.. received.Missing(PublicLogos(body))]) },
                "internal" => new JsonObject { ["Logos"] = new JsonArray([.. received.Missing(InternalLogos(body)).Select(ToInternal)]) },
                _ => null,
            };
            if (reply is null) return Results.NotFound();

            received.Add(new JsonObject { ["format"] = format, ["subject"] = subject, ["body"] = body, ["reply"] = reply.DeepClone() });
            return Results.Json(reply);
        });

        app.MapPost("/logos", async (HttpContext context) =>
        {
            if (TryAuthorize(authority, context) is null) return Results.Unauthorized();
            var form = await context.Request.ReadFormAsync();
            var logo = new JsonObject(form.Select(f => KeyValuePair.Create(f.Key, (JsonNode?)f.Value.ToString())));
            logo["icon"] = form.Files.GetFile("icon")?.Length;
            received.Upload(logo);
            return Results.Ok();
        });

        app.MapGet("/received", () => Results.Json(received.ToJson()));

        return app;
    }

    private static string? TryAuthorize(DeviceAuthority authority, HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) ? authority.TryReadToken(header["Bearer ".Length..]) : null;
    }

    /// <summary>The logos of what a Public report adds, as the Public reply names them.</summary>
    private static IEnumerable<JsonObject> PublicLogos(JsonNode body)
    {
        var apps = body["installedApps"];
        foreach (var (path, executable) in Entries(apps?["executables"]?["added"]))
            foreach (var (program, _) in Entries(executable?["programs"]))
                yield return new() { ["type"] = "executable", ["executable"] = path, ["program"] = program };

        foreach (var (family, content) in Entries(apps?["packageManager"]?["added"]))
        {
            foreach (var (package, _) in Entries(content?["packages"]))
                yield return new() { ["type"] = "package", ["family"] = family, ["package"] = package };
            foreach (var (application, app) in Entries(content?["applications"]))
                foreach (var (package, _) in Entries(app?["packages"]))
                    yield return new() { ["type"] = "packaged_app", ["family"] = family, ["application"] = application, ["package"] = package };
        }

        foreach (var (target, register) in Entries(apps?["standalone"]?["added"]))
            foreach (var (id, _) in Entries(register))
                yield return new() { ["type"] = "installed_app", ["target"] = target, ["id"] = id };
    }

    /// <summary>The logos of what an Internal report adds or changes, in the Public reply's terms.</summary>
    private static IEnumerable<JsonObject> InternalLogos(JsonNode body)
    {
        var referential = body["Referential"];
        foreach (var (path, executable) in Entries(referential?["Execution"]?["Updates"]?["Executables"]))
            foreach (var (program, _) in Entries(executable?["Programs"]))
                yield return new() { ["type"] = "executable", ["executable"] = path, ["program"] = program };

        foreach (var (family, content) in Entries(referential?["Packaging"]?["Updates"]?["Families"]))
        {
            foreach (var (package, _) in Entries(content?["Packages"]))
                yield return new() { ["type"] = "package", ["family"] = family, ["package"] = package };
            foreach (var (application, app) in Entries(content?["Applications"]))
                foreach (var (package, _) in Entries(app?["Packages"]))
                    yield return new() { ["type"] = "packaged_app", ["family"] = family, ["application"] = application, ["package"] = package };
        }

        var installation = referential?["Installation"]?["Updates"];
        foreach (var target in new[] { "Machine64", "Machine32", "User" })
            foreach (var (id, _) in Entries(installation?[target]?["Installations"]))
                yield return new() { ["type"] = "installed_app", ["target"] = target.ToLowerInvariant(), ["id"] = id };
    }

    /// <summary>A logo request as the Internal reply writes it: the type first, then the fields.</summary>
    private static JsonObject ToInternal(JsonObject logo)
    {
        var type = (string)logo["type"]! switch
        {
            "package" => "Package",
            "packaged_app" => "Application",
            "executable" => "Execution",
            _ => "Installation",
        };
        var result = new JsonObject { ["Type"] = type };
        foreach (var (name, value) in logo.Where(f => f.Key != "type"))
            result[char.ToUpperInvariant(name[0]) + name[1..]] = name == "target" ? char.ToUpperInvariant(((string)value!)[0]) + ((string)value!)[1..] : value?.DeepClone();
        return result;
    }

    private static IEnumerable<(string Name, JsonNode? Value)> Entries(JsonNode? node)
        => node is JsonObject obj ? obj.Select(e => (e.Key, e.Value)).ToList() : [];
}

/// <summary>What the service received, and the logos it holds by key.</summary>
public sealed class Received
{
    private readonly Lock @lock = new();
    private readonly JsonArray reports = [];
    private readonly JsonArray logos = [];
    private readonly HashSet<string> known = [];

    public void Add(JsonObject report)
    {
        using (@lock.EnterScope()) reports.Add(report);
    }

    public void Upload(JsonObject logo)
    {
        using (@lock.EnterScope())
        {
            logos.Add(logo);
            known.Add(Key(logo));
        }
    }

    /// <summary>The requested logos that no upload has brought yet, once each.</summary>
    public IEnumerable<JsonObject> Missing(IEnumerable<JsonObject> requested)
    {
        using (@lock.EnterScope()) return requested.DistinctBy(Key).Where(l => !known.Contains(Key(l))).ToList();
    }

    public JsonObject ToJson()
    {
        using (@lock.EnterScope()) return new() { ["reports"] = reports.DeepClone(), ["logos"] = logos.DeepClone() };
    }

    /// <summary>The key of a logo: its type and the fields that name what it is of.</summary>
    private static string Key(JsonObject logo) => string.Join('|', new[] { "type", "executable", "program", "family", "application", "package", "target", "id" }
        .Select(f => ((string?)logo[f])?.ToLowerInvariant()));
}
