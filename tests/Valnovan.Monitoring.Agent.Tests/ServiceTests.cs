/*
 * Starts the agent's `service` command on a free local port, polls its root until it answers OK,
 * then posts to /authenticate to get the token it obtained for the given certificate subject. With
 * the subject the stub issued a certificate for, the returned token is accepted by the stub's
 * report endpoint. With an unknown subject, the token is null.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Applications;

namespace Valnovan.Monitoring.Agent.Tests;

[Collection("Stub")]
public class ServiceTests(StubFixture stub)
{
    /// <summary>Starts `service` through its command, asks it for a token, and stops it.</summary>
    private async Task<string?> Authenticate(string subject)
    {
        // Binding to port 0 lets the system choose a free port, which is read and then released
        // for the service to listen on.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        // The 60-second timeout stops the service even if a step below hangs.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        var run = Program.CreateCommand()
            .Parse(["service", "--listen-url", url, "--certificate-url", $"{stub.Url}/token", "--certificate-subject", subject])
            .InvokeAsync(cancellationToken: stop.Token);
        try
        {
            string? health = null;
            // HttpRequestException is expected until the service listens, so the loop retries
            // every 100 ms. It stops early if the command ends, and then the OK assertion fails.
            while (health is null && !run.IsCompleted)
            {
                try { health = await stub.Client.GetStringAsync(url); }
                catch (HttpRequestException) { await Task.Delay(100); }
            }
            Assert.Equal("OK", health);

            using var response = await stub.Client.PostAsync($"{url}/authenticate", null);
            response.EnsureSuccessStatusCode();
            return (string?)(await response.Content.ReadFromJsonAsync<JsonObject>())!["token"];
        }
        finally
        {
            // Always stops the service, even when an assertion above fails, and expects exit code
            // 0.
            stop.Cancel();
            Assert.Equal(0, await run);
        }
    }

    [Fact]
    public async Task ServiceAnswersWithTheTokenTheStandInIssuedForTheDeviceCertificate()
    {
        var token = await Authenticate("O=Valnovan Device");

        // The stub answers 200 only when the bearer token is one it issued.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{stub.Url}/reports/public") { Content = JsonContent.Create(new JsonObject()) };
        request.Headers.Authorization = new("Bearer", token);
        using var accepted = await stub.Client.SendAsync(request);
        Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
    }

    [Fact]
    public async Task ServiceAnswersWithANullTokenWithoutAMatchingCertificate()
    {
        Assert.Null(await Authenticate("O=Nobody Known"));
    }
}
