/*
 * Sends reports and logos as authenticated POST requests. Each call fetches a bearer token from
 * the token source and posts to a path under the trimmed base URL, and any non-success status
 * becomes an HttpRequestException. SendReport parses the response body as JSON and returns an
 * empty object when the body parses to null.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Net;

namespace Valnovan.Monitoring.Agent.Services.Endpoints;

/// <summary>
/// Posts reports to {url}/reports/{format} and logos to {url}/logos, each with the bearer token of
/// the token source.
/// </summary>
public class HttpEndpointClient : IEndpointClient, IDisposable
{
    private readonly HttpClient client = HttpClientExtensions.Create();

    public HttpEndpointClient(string url, ITokenSource tokens)
    {
        // Trailing slashes are trimmed, so a base ending in a slash still gives exactly one slash
        // before reports or logos.
        Url = url.TrimEnd('/');
        Tokens = tokens;
    }

    protected string Url { get; }
    protected ITokenSource Tokens { get; }

    public async ValueTask<JsonNode> SendReport(string format, JsonNode report, CancellationToken cancellationToken = default)
    {
        // The format is lowercased for the path, so Internal posts to reports/internal.
        using var response = await Send($"{Url}/reports/{format.ToLowerInvariant()}", JsonContent.Create(report, JsonTypes.Format(true).Node), cancellationToken).ConfigureAwait(false);
        // A body that parses to null, such as the JSON literal null, yields an empty object
        // instead.
        return await response.Content.ReadFromJsonAsync(JsonTypes.Parse.Node, cancellationToken).ConfigureAwait(false) ?? new JsonObject();
    }

    public async ValueTask UploadLogo(HttpContent logo, CancellationToken cancellationToken = default)
    {
        // Send has already checked the status, so the response is disposed unread.
        using var response = await Send($"{Url}/logos", logo, cancellationToken).ConfigureAwait(false);
    }

    protected virtual async ValueTask<HttpResponseMessage> Send(string url, HttpContent content, CancellationToken cancellationToken)
    {
        // A token is requested before every request, so any caching or renewal is left to the
        // token source.
        var token = await Tokens.TryGetToken(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("No token source produced a token.");

        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        // The request message is disposed when Send returns, but a successful response goes back
        // to the caller, who must dispose it.
        var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            response.Dispose();
            // The status code is also stored in the exception's StatusCode property.
            throw new HttpRequestException($"{url} refused the request: {(int)response.StatusCode} {response.ReasonPhrase}.", null, response.StatusCode);
        }
        return response;
    }

    public void Dispose() => client.Dispose();
}
