/*
 * Starts a small local web server on a port the system picks, with JSON, XML and plain-text
 * endpoints. It then checks that TestToken sends the token as a bearer Authorization header and
 * re-indents JSON and XML replies with two spaces. Plain text is returned unchanged.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Tests;

public class BrokerTests
{
    [Fact]
    public async Task TestTokenIndentsJsonAndXmlRepliesAndSendsTheToken()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var app = builder.Build();
        // Echoes the Authorization header back, so the JSON reply shows the exact header TestToken
        // sent.
        app.MapGet("/json", (HttpContext c) => Results.Text($$"""{"auth":"{{c.Request.Headers.Authorization}}"}""", "application/json"));
        app.MapGet("/xml", () => Results.Text("<a><b>1</b></a>", "application/xml"));
        app.MapGet("/text", () => Results.Text("plain"));
        await app.StartAsync();
        var url = app.Urls.Single();

        // Line endings are normalized, so the comparison does not depend on the platform's
        // newline.
        Assert.Equal("{\n  \"auth\": \"Bearer abc\"\n}", (await WebAccountManagerClient.TestToken($"{url}/json", "abc")).ReplaceLineEndings("\n"));
        Assert.Equal("<a>\n  <b>1</b>\n</a>", (await WebAccountManagerClient.TestToken($"{url}/xml", "abc")).ReplaceLineEndings("\n"));
        Assert.Equal("plain", await WebAccountManagerClient.TestToken($"{url}/text", "abc"));
    }
}
