/*
 * Runs the agent's `report` command against the shared stub server and checks the reports it posts
 * in both formats. The first report after clearing the kept state is full, later ones carry only
 * changes plus activity, and a refused report keeps its activity and the previous snapshot for the
 * next one. Fake endpoint and resolver classes then drive the public-format handler directly to
 * check logo uploads, and to check that a reference from another agent version makes the next
 * report full.
 */
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.IO;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Reflection;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Tests;

/// <summary>
/// Tests in the "Stub" collection share one StubFixture and do not run in parallel with each other,
/// so the report counts read from the stub are not disturbed by other tests.
/// </summary>
[Collection("Stub")]
public class ReportingTests(StubFixture stub)
{
    /// <summary>The executable of this test process, as the agent names it.</summary>
    private static readonly string Host = PathExtensions.Normalize(PathExtensions.TryResolve(Environment.ProcessPath!)!);

    /// <summary>Forgets what earlier runs of `report` kept.</summary>
    private static void ClearState()
    {
        // Deletes the agent's kept reporting state under the persistence root, so the next run has
        // no previous snapshot and sends everything.
        var folder = Path.Join(PersistenceManager.Root, "Reporting");
        if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
    }

    /// <summary>Runs `report` through its command until the stand-in holds the given number of reports.</summary>
    private async Task<JsonArray> Report(string format, int reports, string? path = null, string minutes = "0.05")
    {
        using var stop = new CancellationTokenSource();
        // An interval of 0.05 minutes is 3 seconds between reports, and --workers makes worker
        // activity part of the reports.
        var run = Applications.Program.CreateCommand().Parse([
            "report", "--url", $"{stub.Url}{path}", "--format", format, "--interval-minutes", minutes, "--workers",
            "--client-id", "test", "--certificate-url", $"{stub.Url}/token",
            "--delegation-url", $"{stub.Url}/delegation", "--token-url", $"{stub.Url}/exchange",
        ]).InvokeAsync(cancellationToken: stop.Token);

        // The stub's report count is cumulative, so callers pass the earlier count plus how many
        // new reports they want. For another path, the test only waits 5 seconds and reads
        // whatever the stub holds.
        var received = path is null ? await stub.WaitForReports(reports) : await Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ => stub.Reports()).Unwrap();
        stop.Cancel();
        // Cancelling the token stops the command, which is expected to exit with code 0.
        Assert.Equal(0, await run);
        return received;
    }

    /// <summary>
    /// The public format lists added executables under installedApps. The internal format lists
    /// changed executables under the Referential execution updates.
    /// </summary>
    private static IEnumerable<string> Executables(JsonNode report) => (string)report["format"]! == "public"
        ? report["body"]!["installedApps"]!["executables"]!["added"]!.AsObject().Select(e => e.Key)
        : report["body"]!["Referential"]!["Execution"]!["Updates"]!["Executables"]!.AsObject().Select(e => e.Key);

    private static JsonNode? Activity(JsonNode report, string group) => (string)report["format"]! == "public"
        ? report["body"]!["activities"]![group]
        : report["body"]!["Activities"]!["Summaries"]![group];

    [Theory]
    [InlineData("Public")]
    [InlineData("Internal")]
    public async Task ReportsReachTheStandInWithTheDeviceTokenAndThenOnlyWhatChanged(string format)
    {
        ClearState();
        var before = (await stub.Reports()).Count;

        // Waits for two reports beyond those already held by the stub.
        var reports = await Report(format, before + 2);

        var (first, second) = (reports[before]!, reports[before + 1]!);
        Assert.Equal(format.ToLowerInvariant(), (string?)first["format"]);
        Assert.Equal("O=Valnovan Device", (string?)first["subject"]);
        // The first report lists the test process's executable, the second no longer does because
        // nothing about it changed, but the second still carries that executable's activity.
        Assert.Contains(Host, Executables(first));
        Assert.DoesNotContain(Host, Executables(second));
        Assert.NotNull(Activity(second, Host));
    }

    [Fact]
    public async Task ARefusedReportKeepsItsActivityAndThePreviousSnapshotForTheNext()
    {
        ClearState();
        var before = (await stub.Reports()).Count;
        await Report("Public", before + 1);
        var refused = DateTimeOffset.UtcNow;

        // The stand-in answers 404 to reports below another path; each retry keeps what came before.
        Assert.Equal(before + 1, (await Report("Public", 0, "/elsewhere", minutes: "0.02")).Count);

        // The next accepted report still omits the host executable, so the kept snapshot was not
        // replaced by the refused runs. Its worker activity starts no later than 2.5 s after the
        // refusals began, so the activity gathered while reports were refused was carried into it.
        var next = (await Report("Public", before + 2))[before + 1]!;
        Assert.DoesNotContain(Host, Executables(next));
        Assert.True(DateTimeOffset.Parse((string)Activity(next, Host)!["aggregates"]!["worker"]!["earliest"]!) < refused.AddSeconds(2.5));
    }

    /// <summary>
    /// Records every report sent and answers each with the same fixed JSON reply. For each upload
    /// it keeps the value of the "executable" form field.
    /// </summary>
    private sealed class Endpoint(string reply) : IEndpointClient
    {
        public List<JsonNode> Reports { get; } = [];
        public List<string> Uploads { get; } = [];

        public ValueTask<JsonNode> SendReport(string format, JsonNode report, CancellationToken cancellationToken = default)
        {
            Reports.Add(report);
            return ValueTask.FromResult(JsonNode.Parse(reply)!);
        }

        public async ValueTask UploadLogo(HttpContent logo, CancellationToken cancellationToken = default)
        {
            var form = (MultipartFormDataContent)logo;
            // The field name in the Content-Disposition header may be quoted, so the quotes are
            // trimmed before comparing.
            Uploads.Add(await form.First(c => c.Headers.ContentDisposition!.Name!.Trim('"') == "executable").ReadAsStringAsync(cancellationToken));
        }
    }

    /// <summary>Finds the logo of one executable only.</summary>
    private sealed class Resolver : ILogoResolver
    {
        public ValueTask<HttpContent?> TryGetExecutionLogo(string executable, string program, uint size, CancellationToken cancellationToken = default)
            => ValueTask.FromResult<HttpContent?>(executable == "/found" ? new ByteArrayContent([1]) { Headers = { ContentType = new MediaTypeHeaderValue("image/png") } } : null);

        public ValueTask<HttpContent?> TryGetPackageLogo(string family, string package, uint size, CancellationToken cancellationToken = default) => default;
        public ValueTask<HttpContent?> TryGetApplicationLogo(string family, string application, string package, uint size, CancellationToken cancellationToken = default) => default;
        public ValueTask<HttpContent?> TryGetInstallationLogo(InstallationTarget target, string id, uint size, CancellationToken cancellationToken = default) => default;
    }

    /// <summary>
    /// One executable, /found, with a single program of size 1, used as both the reference and the
    /// next state.
    /// </summary>
    private static readonly ReferentialReport Snapshot = new()
    {
        Execution = new() { Executables = new Dictionary<string, Executable> { ["/found"] = new() { Programs = new Dictionary<string, Model.Program> { ["1"] = new Model.Program { Size = 1 } }.AsRecord() } }.AsRecord() },
    };

    [Fact]
    public async Task HandlerUploadsTheLogosItsResolverFindsAndSkipsTheOthers()
    {
        // The reply asks for logos of /missing and /found. The resolver returns content only for
        // /found, so only that one is uploaded.
        var endpoint = new Endpoint("""{"requiredIcons": [{"type": "executable", "executable": "/missing", "program": "1"}, {"type": "executable", "executable": "/found", "program": "1"}]}""");
        var handler = PublicFormat.Create(endpoint, new Resolver(), new ReportingSettings { Url = stub.Url }, ProcessInformation.Current);

        await handler.Report(Snapshot, Snapshot, new ActivityState());

        Assert.Equal(["/found"], endpoint.Uploads);
    }

    [Fact]
    public async Task AReferenceOfAnotherAgentVersionMakesTheReportFull()
    {
        var endpoint = new Endpoint("{}");
        // The handler starts with a reference whose version differs from the running agent. The
        // first report therefore lists /found as added even though the snapshot and the reference
        // are identical.
        var handler = PublicFormat.Create(endpoint, new Resolver(), new ReportingSettings { Url = stub.Url }, ProcessInformation.Current with { Version = "0.0.1" });

        await handler.Report(Snapshot, Snapshot, new ActivityState());
        await handler.Report(Snapshot, Snapshot, new ActivityState());

        Assert.Equal(["/found"], endpoint.Reports[0]["installedApps"]!["executables"]!["added"]!.AsObject().Select(e => e.Key));
        Assert.Empty(endpoint.Reports[1]["installedApps"]!["executables"]!["added"]!.AsObject());
        // After reporting, the handler's reference is the current process information, so the
        // second report holds no additions.
        Assert.Equal(ProcessInformation.Current, handler.Reference);
    }
}
