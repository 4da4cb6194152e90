using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Valnovan.Monitoring.Service;

namespace Valnovan.Monitoring.Agent.Tests;

/// <summary>The stand-in service on a free port of 127.0.0.1, shared by the tests that talk to it.</summary>
public sealed class StubFixture : IAsyncLifetime
{
    private WebApplication? app;

    public HttpClient Client { get; } = new();

    public string Url { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        app = MonitoringService.Create(["--Port=0"]);
        await app.StartAsync();
        Url = app.Urls.Single();
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        if (app is not null) await app.DisposeAsync();
    }

    /// <summary>The reports the stand-in received, oldest first.</summary>
    public async Task<JsonArray> Reports() => (await Client.GetFromJsonAsync<JsonObject>($"{Url}/received"))!["reports"]!.AsArray();

    /// <summary>Waits until the stand-in holds the given number of reports.</summary>
    public async Task<JsonArray> WaitForReports(int count)
    {
        for (var start = DateTime.UtcNow; DateTime.UtcNow - start < TimeSpan.FromSeconds(60); await Task.Delay(200))
        {
            if (await Reports() is { } reports && reports.Count >= count) return reports;
        }
        throw new TimeoutException($"The stand-in did not receive {count} reports.");
    }
}

[CollectionDefinition("Stub")]
public class StubCollection : ICollectionFixture<StubFixture>;

/// <summary>Tests that read what the agent writes to the console run alone.</summary>
[CollectionDefinition("Console", DisableParallelization = true)]
public class ConsoleCollection;
