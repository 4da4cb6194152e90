/*
 * A token is handed between processes in two directions. TryGetToken posts an empty request to
 * another process at Url and returns the "token" property of its JSON reply.
 * HandleDelegationRequest is the answering side: it runs a local source and writes the result back
 * in that same shape.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Net;

using Microsoft.AspNetCore.Http;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>An ITokenSource that asks a different process for the machine's token.</summary>
public class DelegatedTokenSource : ITokenSource
{
    protected string Url { get; }

    public DelegatedTokenSource(string url)
    {
        Url = url;
    }

    public async ValueTask<string?> TryGetToken(CancellationToken cancellationToken = default)
    {
        using var client = HttpClientExtensions.Create();

        Log.Info($"Asking the machine service at {Url} for a token.");

        var response = await client.PostAsync(Url, content: null, cancellationToken);
        // A non-success status throws here, which MultiTokenSource treats as an unreachable source
        // rather than an unconfigured one.
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync(JsonTypes.Parse.Object, cancellationToken).ConfigureAwait(false) ?? [];
        result.TryGetPropertyValue("token", out var tokenNode);

        // Unlike the other sources, a missing or null token returns null instead of throwing, so
        // the caller moves on to its next source.
        return (string?)tokenNode;
    }

    /// <summary>Answers another process's request with the token the given source yields.</summary>
    public static async ValueTask HandleDelegationRequest(HttpContext context, ITokenSource source)
    {
        // RequestAborted is passed on, so a client that gives up cancels the lookup. Exceptions
        // from the source are not caught here.
        var token = await source.TryGetToken(context.RequestAborted).ConfigureAwait(false);
        Log.Info($"Delegation request answered {(token is null ? "without a token" : "with a token")}.");

        // JsonValue.Create yields no node for a null token, so the reply becomes {"token":null}.
        await context.Response.WriteAsJsonAsync(new JsonObject
        {
            [nameof(token)] = JsonValue.Create(token)
        }, JsonTypes.Format(false).Object, cancellationToken: context.RequestAborted).ConfigureAwait(false);
    }
}
