/*
 * The user's application token is obtained in two steps: a token from the identity broker, then an
 * exchange of that token at Url. The broker step tries a silent acquisition for the current
 * account first, then for each other known account, and without any account when none is known.
 * Only when every silent attempt yields nothing does it turn to interactive sign-in, or throw if
 * Silent is set. Both steps are protected and virtual, so either can be replaced on its own.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Net;

namespace Valnovan.Monitoring.Agent.Services;

public class BrokerTokenSource : ITokenSource
{
    protected IIdentityBroker Broker { get; }
    protected string Url { get; }
    /// <summary>
    /// When true, the user is never prompted; a failed silent acquisition throws instead.
    /// </summary>
    public bool Silent { get; }

    public BrokerTokenSource(IIdentityBroker broker, string url, bool silent)
    {
        Broker = broker;
        Url = url;
        Silent = silent;
    }

    protected virtual async ValueTask<string?> GetBrokerToken(CancellationToken cancellationToken = default)
    {
        // The first silent token wins. Because the accounts are produced lazily, GetAccounts is
        // only called when the current account's attempt returned nothing.
        await foreach (var account in EnumerateAccounts().WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            if (await Broker.TryAcquireSilentToken(account, cancellationToken).ConfigureAwait(false) is { } silentToken)
            {
                return silentToken;
            }
        }

        if (Silent)
        {
            throw new InvalidOperationException("The broker token could not be acquired.");
        }

        return await Broker.AcquireInteractiveToken(cancellationToken: cancellationToken).ConfigureAwait(false);

        async IAsyncEnumerable<string?> EnumerateAccounts()
        {
            var count = 0;

            var current = await Broker.TryGetAccount(cancellationToken).ConfigureAwait(false);
            if (current is not null)
            {
                count++;
                yield return current;
            }

            // The current account is skipped here so that it is never tried twice.
            foreach (var other in await Broker.GetAccounts(cancellationToken).ConfigureAwait(false))
            {
                if (other == current)
                {
                    continue;
                }

                count++;
                yield return other;
            }

            // With no account known, a silent attempt is still made without one.
            if (count == 0)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// The broker token is posted as the JSON property idToken and is sent as null when the broker
    /// returned none.
    /// </summary>
    protected virtual async ValueTask<string> GetApplicationToken(string? token, CancellationToken cancellationToken = default)
    {
        using var client = HttpClientExtensions.Create();

        var body = new JsonObject
        {
            ["idToken"] = token
        };

        var response = await client.PostAsJsonAsync(Url, body, JsonTypes.Format(true).Object, cancellationToken);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync(JsonTypes.Parse.Object, cancellationToken).ConfigureAwait(false) ?? [];
        // nameof(token) is "token", so the reply's "token" property is read; if it is missing or
        // null, the next line throws.
        result.TryGetPropertyValue(nameof(token), out var tokenNode);

        return (string?)tokenNode ?? throw new InvalidOperationException("The application token could not be acquired.");
    }

    public virtual async ValueTask<string?> TryGetToken(CancellationToken cancellationToken = default)
    {
        var brokerToken = await GetBrokerToken(cancellationToken).ConfigureAwait(false);
        // Whatever the broker step returns, including null from an interactive attempt, goes on to
        // the exchange.
        return await GetApplicationToken(brokerToken, cancellationToken).ConfigureAwait(false);
    }
}
