namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// The account broker that signs the user in, with the resource and scope bound at creation.
/// </summary>
public interface IIdentityBroker
{
    /// <summary>The account the user is signed in to the device with, or null.</summary>
    ValueTask<string?> TryGetAccount(CancellationToken cancellationToken = default);

    /// <summary>The accounts the broker knows for the client.</summary>
    ValueTask<IEnumerable<string>> GetAccounts(CancellationToken cancellationToken = default);

    /// <summary>A token without prompting; null when the user has to interact.</summary>
    ValueTask<string?> TryAcquireSilentToken(string? account, CancellationToken cancellationToken = default);

    /// <summary>A token after prompting the user.</summary>
    ValueTask<string?> AcquireInteractiveToken(string? account = null, CancellationToken cancellationToken = default);

    public static IIdentityBroker Create(string? provider, string? authority, string clientId, string? resource, string? scope)
        => new WebAccountManagerClient(provider ?? string.Empty, authority ?? string.Empty, clientId, resource ?? string.Empty, scope ?? string.Empty);
}
